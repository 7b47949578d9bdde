/*
 * Plays frames from a sampling source on a Windows Forms timer and reports each result through
 * three subscriber lists. The constructor stores the source and wires the timer's Tick to
 * OnTimerTick, which calls AdvanceToTime with the current Stopwatch time in milliseconds.
 * AdvanceToTime reads a frame at that time, raises the frame-changed, frame-loaded or error event
 * according to the returned status, and stops the timer on Ended, Failed and Stopped. SeekToTime
 * positions the source and may start the timer, while the step and show-frame methods stop
 * playback first and then read one frame.
 */
using Animation;
using App.Content;
using App.Media2;
using App.Packaging;
using App.Reporting2;
using Diagnostics2;
using Errors;
using hg;
using Notifications;
using Playback;
using Resources2;
using System;
using System.Diagnostics;
using System.Threading;
using Timer = System.Windows.Forms.Timer;

namespace Rendering2
{
	public sealed partial class AnimationPlayer : IDisposable
	{
		/// <summary>
		/// Uses a 10 ms interval; Initialize runs here again after the chained constructor has
		/// already run it.
		/// </summary>
		public AnimationPlayer(StackSampler e) : this(e, 10)
		{
			Initialize();
		}

		/// <summary>
		/// Initialize and RegisterInstance run before the null check, so a null source still
		/// reaches both before ArgumentNullException is thrown. The interval is clamped to at least
		/// 1, so 0 or -5 becomes 1.
		/// </summary>
		public AnimationPlayer(StackSampler e, int h)
		{
			Initialize();
			RegisterInstance(this);
			if (e == null)
			{
				throw new ArgumentNullException((string)GetResourceString(261406));
			}
			this.source = e;
			this.timer = new Timer();
			SetTimerInterval(this.timer, MaxOf(1, h));
			// Dispose detaches this handler by building an equal delegate for the same method and
			// instance, which Tick removal matches.
			AttachTimerTick(this.timer, new EventHandler(this.OnTimerTick));
		}

		/// <summary>
		/// Adds a handler without a lock: it combines the handler with a snapshot of the list and
		/// swaps the result in with CompareExchange only if the field still holds that snapshot,
		/// retrying when another thread changed it in between.
		/// </summary>
		public void AddFrameChangedHandler(EventHandler<ValueChangedEventArgs> e)
		{
			EventHandler<ValueChangedEventArgs> eventHandler = this.frameChanged;
			EventHandler<ValueChangedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs>>(ref this.frameChanged, (EventHandler<ValueChangedEventArgs>)Delegate.Combine(eventHandler2, e), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same retry loop with Delegate.Remove; removing a handler that is not subscribed leaves
		/// the list unchanged.
		/// </summary>
		public void RemoveFrameChangedHandler(EventHandler<ValueChangedEventArgs> e)
		{
			EventHandler<ValueChangedEventArgs> eventHandler = this.frameChanged;
			EventHandler<ValueChangedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs>>(ref this.frameChanged, (EventHandler<ValueChangedEventArgs>)Delegate.Remove(eventHandler2, e), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Handlers here receive the frame that AdvanceToTime passes on the Ended status.
		/// </summary>
		public void AddFrameLoadedHandler(EventHandler<ValueChangedEventArgs> e)
		{
			EventHandler<ValueChangedEventArgs> eventHandler = this.frameLoaded;
			EventHandler<ValueChangedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs>>(ref this.frameLoaded, (EventHandler<ValueChangedEventArgs>)Delegate.Combine(eventHandler2, e), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveFrameLoadedHandler(EventHandler<ValueChangedEventArgs> e)
		{
			EventHandler<ValueChangedEventArgs> eventHandler = this.frameLoaded;
			EventHandler<ValueChangedEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs>>(ref this.frameLoaded, (EventHandler<ValueChangedEventArgs>)Delegate.Remove(eventHandler2, e), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		/// <summary>
		/// Handlers here receive the source's message when a read fails in AdvanceToTime or in the
		/// step and show-frame methods.
		/// </summary>
		public void AddErrorRaisedHandler(EventHandler<ErrorEventArgs> e)
		{
			EventHandler<ErrorEventArgs> eventHandler = this.errorRaised;
			EventHandler<ErrorEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<ErrorEventArgs>>(ref this.errorRaised, (EventHandler<ErrorEventArgs>)Delegate.Combine(eventHandler2, e), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveErrorRaisedHandler(EventHandler<ErrorEventArgs> e)
		{
			EventHandler<ErrorEventArgs> eventHandler = this.errorRaised;
			EventHandler<ErrorEventArgs> eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				eventHandler = Interlocked.CompareExchange<EventHandler<ErrorEventArgs>>(ref this.errorRaised, (EventHandler<ErrorEventArgs>)Delegate.Remove(eventHandler2, e), eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public bool IsRunning()
		{
			return IsTimerEnabled(this.timer);
		}

		public int GetInterval()
		{
			return GetTimerInterval(this.timer);
		}

		public void SetInterval(int e)
		{
			SetTimerInterval(this.timer, MaxOf(1, e));
		}

		/// <summary>
		/// Holds the text from the most recent read; SeekToTime resets it to null, and every read
		/// replaces it, even with null.
		/// </summary>
		public string GetLastMessage()
		{
			return this.lastMessage;
		}

		private void SetLastMessage(string e)
		{
			this.lastMessage = e;
		}

		public AnimationClip GetSequence()
		{
			return (AnimationClip)FetchSequence(this.source);
		}

		public ResourceInfo GetSourceInfo()
		{
			return (ResourceInfo)FetchSourceInfo(this.source);
		}

		public OptionSet GetSourceSettings()
		{
			return (OptionSet)FetchSourceSettings(this.source);
		}

		public void SeekToNow()
		{
			this.SeekToTime(GetNowMs());
		}

		/// <summary>
		/// If a clip exists and FramePlayer.IsAtLastFrame accepts its repeat flag, reversed flag,
		/// start index and frame count, the frame walker is sent back to frame 0 before the source
		/// moves to the given time. The timer starts only when the source's IsAtEnd returns true
		/// afterwards.
		/// </summary>
		public void SeekToTime(long e)
		{
			this.EnsureNotDisposed();
			this.SetLastMessage(null);
			AnimationClip clip = (AnimationClip)FetchSequence(this.source);
			if (clip != null && CanSeekFrame(IsRepeating(clip), IsAtEnd(clip), GetCurrentIndex(clip), GetFrameCount(clip)))
			{
				DrawFrame(GetTarget(this.source), 0);
			}
			SetSourceTime(this.source, e);
			if (IsSourceReady(this.source))
			{
				StartTimer(this.timer);
			}
		}

		/// <summary>
		/// Unlike most public methods, it returns silently after disposal instead of throwing. It
		/// stops the timer and then calls Stop on the source.
		/// </summary>
		public void StopPlayback()
		{
			if (this.disposed)
			{
				return;
			}
			StopTimer(this.timer);
			ResetSource(this.source);
		}

		/// <summary>
		/// Passes the flag to the frame walker's SetRepeat.
		/// </summary>
		public void SetFlipped(bool e)
		{
			this.EnsureNotDisposed();
			ApplyFlipped(GetTarget(this.source), e);
		}

		/// <summary>
		/// The message is stored before any event fires, so handlers can read it through
		/// GetLastMessage. Statuses not named in the switch raise no event and leave the timer
		/// running.
		/// </summary>
		public FrameStatus AdvanceToTime(long e)
		{
			this.EnsureNotDisposed();
			ImageBuffer frame;
			string text;
			FrameStatus status = ((StackSampler)this.source).ReadAt(e, out frame, out text);
			this.SetLastMessage(text);
			switch (status)
			{
			case FrameStatus.Advanced:
				this.OnFrameChanged(frame);
				break;
			case FrameStatus.Ended:
				StopTimer(this.timer);
				this.OnFrameLoaded(frame);
				break;
			case FrameStatus.Failed:
				StopTimer(this.timer);
				this.OnErrorRaised(text);
				break;
			case FrameStatus.Stopped:
				StopTimer(this.timer);
				break;
			}
			return status;
		}

		/// <summary>
		/// Stops timed playback first so a later tick cannot replace the stepped frame. Success
		/// raises frame-changed, and failure raises the error event with the source's message.
		/// </summary>
		public bool TryNextFrame()
		{
			this.StopPlayback();
			ImageBuffer frame;
			string text;
			bool flag = ((StackSampler)this.source).TryReadNext(out frame, out text);
			this.SetLastMessage(text);
			if (flag)
			{
				this.OnFrameChanged(frame);
			}
			else
			{
				this.OnErrorRaised(text);
			}
			return flag;
		}

		public bool TryPreviousFrame()
		{
			this.StopPlayback();
			ImageBuffer frame;
			string text;
			bool flag = ((StackSampler)this.source).TryReadPrevious(out frame, out text);
			this.SetLastMessage(text);
			if (flag)
			{
				this.OnFrameChanged(frame);
			}
			else
			{
				this.OnErrorRaised(text);
			}
			return flag;
		}

		public bool TryShowFirstFrame()
		{
			return this.ShowFrameCore(0);
		}

		/// <summary>
		/// The index is the frame count minus one, floored at 0: 5 frames give index 4, and an
		/// empty clip or no clip gives 0.
		/// </summary>
		public bool TryShowLastFrame()
		{
			int num = (this.GetSequence() != null) ? GetFrameCount(this.GetSequence()) : 0;
			return this.ShowFrameCore(MaxOf(0, num - 1));
		}

		public bool TryShowFrame(int e)
		{
			return this.ShowFrameCore(e);
		}

		/// <summary>
		/// Internal entry to the same read-and-dispatch path the timer uses.
		/// </summary>
		internal FrameStatus SeekInternal(long e)
		{
			return this.AdvanceToTime(e);
		}

		/// <summary>
		/// Shared by the show-frame methods; the index goes to TryReadRecord unchecked, so any
		/// range check happens in the source.
		/// </summary>
		private bool ShowFrameCore(int e)
		{
			this.StopPlayback();
			ImageBuffer frame;
			string text;
			bool flag = ((StackSampler)this.source).TryReadRecord(e, out frame, out text);
			this.SetLastMessage(text);
			if (flag)
			{
				this.OnFrameChanged(frame);
			}
			else
			{
				this.OnErrorRaised(text);
			}
			return flag;
		}

		/// <summary>
		/// The flag is set before teardown, so a second call returns at once. The timer is stopped
		/// and unhooked before it is disposed, and then the source is disposed.
		/// </summary>
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
			StopTimer(this.timer);
			DetachTimerTick(this.timer, new EventHandler(this.OnTimerTick));
			DisposeTimer(this.timer);
			DisposeSource(this.source);
		}

		/// <summary>
		/// Passes the elapsed time at the moment of the tick, not a count of elapsed intervals.
		/// </summary>
		private void OnTimerTick(object e, EventArgs h)
		{
			this.AdvanceToTime(AnimationPlayer.GetNowMs());
		}

		/// <summary>
		/// Copies the field to a local before the null check, so a concurrent removal cannot leave
		/// null between the check and the call.
		/// </summary>
		private void OnFrameChanged(ImageBuffer e)
		{
			EventHandler<ValueChangedEventArgs> eventHandler = this.frameChanged;
			if (eventHandler != null)
			{
				eventHandler(this, new ValueChangedEventArgs(e));
			}
		}

		private void OnFrameLoaded(ImageBuffer e)
		{
			EventHandler<ValueChangedEventArgs> eventHandler = this.frameLoaded;
			if (eventHandler != null)
			{
				eventHandler(this, new ValueChangedEventArgs(e));
			}
		}

		private void OnErrorRaised(string e)
		{
			EventHandler<ErrorEventArgs> eventHandler = this.errorRaised;
			if (eventHandler != null)
			{
				eventHandler(this, new ErrorEventArgs(e));
			}
		}

		private void EnsureNotDisposed()
		{
			if (this.disposed)
			{
				throw new ObjectDisposedException((string)GetResourceString(261424));
			}
		}

		/// <summary>
		/// Multiplies before dividing to keep the sub-second part: with a frequency of 10,000,000
		/// and 25,000,000 ticks, the result is 2,500, where dividing first would give 2,000.
		/// </summary>
		private static long GetElapsedMilliseconds()
		{
			return AnimationPlayer.GetStopwatchTicks() * 1000L / Stopwatch.Frequency;
		}

		internal static void Initialize()
		{
			Bootstrapper.EnsureInitialized();
		}

		internal static object GetResourceString(int e)
		{
			return ResourceStrings.GetString(e);
		}

		internal static int MaxOf(int e, int h)
		{
			return Math.Max(e, h);
		}

		/// <summary>
		/// These helpers cast the object-typed fields to their concrete types; a value of any other
		/// type throws InvalidCastException.
		/// </summary>
		internal static void SetTimerInterval(object e, int h)
		{
			((Timer)e).Interval = h;
		}

		internal static void AttachTimerTick(object e, object h)
		{
			((Timer)e).Tick += (EventHandler)h;
		}

		internal static bool IsTimerEnabled(object e)
		{
			return ((Timer)e).Enabled;
		}

		internal static int GetTimerInterval(object e)
		{
			return ((Timer)e).Interval;
		}

		internal static object FetchSequence(object e)
		{
			return ((StackSampler)e).CreateProfile();
		}

		internal static object FetchSourceInfo(object e)
		{
			return ((StackSampler)e).CreateTreeView();
		}

		internal static object FetchSourceSettings(object e)
		{
			return ((StackSampler)e).CreateFlatView();
		}

		internal static long GetNowMs()
		{
			return AnimationPlayer.GetElapsedMilliseconds();
		}

		internal static bool IsRepeating(object e)
		{
			return ((AnimationClip)e).Repeat;
		}

		internal static bool IsAtEnd(object e)
		{
			return ((AnimationClip)e).IsReversed();
		}

		internal static int GetCurrentIndex(object e)
		{
			return ((AnimationClip)e).GetStartIndex();
		}

		internal static int GetFrameCount(object e)
		{
			return ((AnimationClip)e).FrameCount;
		}

		internal static bool CanSeekFrame(bool e, bool h, int i, int j)
		{
			return FramePlayer.IsAtLastFrame(e, h, i, j);
		}

		internal static object GetTarget(object e)
		{
			return ((StackSampler)e).GetFrameWalker();
		}

		internal static bool DrawFrame(object e, int h)
		{
			return ((FramePlayer)e).SeekFrame(h);
		}

		internal static void SetSourceTime(object e, long h)
		{
			((StackSampler)e).AdvanceTo(h);
		}

		/// <summary>
		/// Returns the source's IsAtEnd result; SeekToTime starts the timer only when it is true.
		/// </summary>
		internal static bool IsSourceReady(object e)
		{
			return ((StackSampler)e).IsAtEnd();
		}

		internal static void StartTimer(object e)
		{
			((Timer)e).Start();
		}

		internal static void StopTimer(object e)
		{
			((Timer)e).Stop();
		}

		internal static void ResetSource(object e)
		{
			((StackSampler)e).Stop();
		}

		internal static void ApplyFlipped(object e, bool h)
		{
			((FramePlayer)e).SetRepeat(h);
		}

		internal static void DetachTimerTick(object e, object h)
		{
			((Timer)e).Tick -= (EventHandler)h;
		}

		internal static void DisposeTimer(object e)
		{
			((Timer)e).Dispose();
		}

		internal static void DisposeSource(object e)
		{
			((StackSampler)e).Dispose();
		}

		internal static long GetStopwatchTicks()
		{
			return Stopwatch.GetTimestamp();
		}

		/// <summary>
		/// The constructor's StackSampler, never null after construction and disposed together with
		/// this player.
		/// </summary>
		private readonly object source;

		private readonly object timer;

		/// <summary>
		/// Set only by Dispose and never cleared.
		/// </summary>
		private bool disposed;

		private EventHandler<ValueChangedEventArgs> frameChanged;

		private EventHandler<ValueChangedEventArgs> frameLoaded;

		private EventHandler<ErrorEventArgs> errorRaised;

		private string lastMessage;

		/// <summary>Instance hook; nothing implements it.</summary>
		static partial void RegisterInstance(AnimationPlayer instance);
	}
}
