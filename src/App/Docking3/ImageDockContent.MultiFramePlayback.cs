/*
 * Drives multi-frame playback in a docked image view: it loads a raw image buffer, decodes frames
 * into bitmaps, steps between pages, and stops or restarts frame delivery. The methods share
 * ItemCount and CurrentIndex as a one-based frame position, the IsClosing and IsInteractive flags,
 * the activeCount counter and the isBufferDirty flag. Shutdown and LoadDocument increment
 * activeCount, reset gridLock, clear callbackPending and disable FrameTimer before recycling
 * frames. Stop does the reverse: it prepares frames, clears both flags and sets gridLock.
 * RefreshThumbnail takes one queued bitmap under frameLock when the timer is off.
 */
using System;
using System.Drawing;
using System.Threading;
using App.Docking4;
using App.Exporting;
using App.Packaging;
using App.Reporting2;
using Rendering2;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking3
{
	public partial class ImageDockContent : DockContent, IDockContentListImageProvider
	{
		/// <summary>
		/// Returns true at once when Label2's loaded image is raw. Otherwise it resolves a sampler,
		/// attaches a new AnimationPlayer and clears isFrozen. Only a resolver failure fills the
		/// error text.
		/// </summary>
		private bool TryGetContent(out string e)
		{
			e = null;
			if (this.Label2 != null && this.GetLoadedImage(this.Label2) != null && this.GetKind(this.GetLoadedImage(this.Label2)) == hp.ImageKind.Raw)
			{
				return true;
			}
			StackSampler sampler;
			if (!ResultResolver.TryResolveWithState(this.Metrics, this, out sampler, out e))
			{
				return false;
			}
			AnimationPlayer player = new AnimationPlayer(sampler, 5);
			this.Attach(player);
			this.isFrozen = false;
			return true;
		}

		/// <summary>
		/// Reuses the cached array only when its length matches exactly. For example, asking for
		/// 1024 bytes after 2048 allocates a new array.
		/// </summary>
		private byte[] EnsureBuffer(int e)
		{
			if (this.buffer == null || ((Array)this.buffer).Length != e)
			{
				this.buffer = new byte[e];
			}
			return (byte[])this.buffer;
		}

		internal bool TryLoadImage(ImageBuffer e, out string h)
		{
			h = null;
			// Rejects a null buffer, a non-raw kind or missing data, and returns a looked-up
			// message.
			if (e == null || this.GetImageKind(e) != hp.ImageKind.Raw || GetImageData(e) == null)
			{
				h = (string)this.GetText(185252);
				return false;
			}
			// Turns the buffer's frame number into a one-based index, with 1 passed to MaxOf as
			// the lower bound.
			int num = this.MaxOf(1, this.GetFrameNumber(e) + 1);
			this.ItemCount = num;
			this.CurrentIndex = num;
			this.ReleaseResources();
			// The cheaper pixel apply runs first. Full decoding, with the frame-shown
			// notification, runs only if that fails.
			if (!this.TryApplyPixels((byte[])GetImageData(e), num) && !this.TryDecodeImage((byte[])GetImageData(e), num, true))
			{
				h = (string)this.GetText(185310);
				return false;
			}
			this.AttachDocument();
			return true;
		}

		private void Initialize()
		{
			// isBufferDirty makes the recycle and drain run once, until Stop clears the flag.
			if (this.isBufferDirty)
			{
				return;
			}
			this.RecycleFrames();
			this.DrainBuffers();
			this.isBufferDirty = true;
		}

		private bool TryDecodeImage(byte[] e, int h, bool i)
		{
			if (e == null || e.Length == 0)
			{
				return false;
			}
			// Decoding needs both non-empty data and a state snapshot from the host.
			if (this.dockHost2 == null || this.GetStateSnapshot(this.dockHost2) == null)
			{
				return false;
			}
			this.ResetView(false);
			Bitmap bitmap = this.GetBitmap2();
			// A negative result means encoding failed. The freshly taken bitmap is handed back, so
			// the displayed image stays unchanged.
			if (this.EncodeBitmapBytes(this.GetStateSnapshot(this.dockHost2), e, this.Metrics, bitmap) < 0)
			{
				this.ReturnBitmap(bitmap);
				return false;
			}
			this.ReleaseResources();
			Bitmap previous = (Bitmap)this.SourceImage;
			Image = bitmap;
			// The old image is returned only when it is a different object, so the bitmap now on
			// screen is never handed back.
			if (previous != bitmap)
			{
				this.ReturnBitmap(previous);
			}
			this.CurrentIndex = h;
			this.RequestRepaint(this);
			if (i)
			{
				this.NotifyFrameShown(this);
			}
			// The status line holds the frame index, the image size or a placeholder when there is
			// no image, and the formatted scale.
			this.ShowStatus(this.ConcatAll(new string[]
			{
				(string)this.GetText(185364),
				h.ToString(),
				(string)this.GetText(184570),
				(string)((this.SourceImage == null) ? this.GetText(180264) : this.Concat3(this.GetWidthOf(this.SourceImage).ToString(), this.GetText(115682), this.GetHeightOf(this.SourceImage).ToString())),
				(string)this.GetText(125530),
				this.Scale.ToString((string)this.GetText(125546))
			}));
			return true;
		}

		private void AttachDocument()
		{
			if (this.dockHost2 != null)
			{
				// If the host does not hold this document, it returns before UpdateFrameState. A
				// null host still reaches UpdateFrameState.
				if (!this.ContainsDocument(this.dockHost2, this))
				{
					return;
				}
				if (((MainForm)this.dockHost2).PublicSlot130 != null)
				{
					this.SetDocumentActive(this.dockHost2, this, true);
				}
			}
			this.UpdateFrameState();
		}

		private void Shutdown()
		{
			Interlocked.Increment(ref this.activeCount);
			// A positive cellCount overrides both indices; zero or a negative value leaves them
			// unchanged.
			int num = Volatile.Read(ref this.cellCount);
			if (num > 0)
			{
				this.CurrentIndex = num;
				this.ItemCount = num;
			}
			this.IsInteractive = true;
			this.IsClosing = true;
			this.ResetEvent(this.gridLock);
			Interlocked.Exchange(ref this.callbackPending, 0);
			this.EndTimerResolution();
			if (this.FrameTimer != null)
			{
				this.SetTimerEnabled(this.FrameTimer, false);
			}
			this.RecycleFrames();
			this.DrainBuffers();
			this.isBufferDirty = true;
		}

		private bool ShowPage(int e)
		{
			string text;
			if (!this.TryGetContent(out text))
			{
				return false;
			}
			// Saved so that a missing page or an exception restores the position from before the
			// step.
			int i = this.ItemCount;
			bool result;
			try
			{
				if (!this.IsClosing)
				{
					this.Shutdown();
				}
				if (this.dockHost2 != null && ((MainForm)this.dockHost2).CachedSlot85 != null)
				{
					this.ApplyResource(((MainForm)this.dockHost2).CachedSlot85, this.GetDefaultResource());
				}
				// A non-negative e steps forward and a negative e steps back, wrapping at the
				// ends. With FrameLimit 10, stepping forward from 10 gives 11, which wraps to 1.
				// Stepping back from 1 gives 0, which wraps to 10.
				int index = this.ItemCount + ((e >= 0) ? 1 : -1);
				if (index > this.FrameLimit)
				{
					index = 1;
				}
				else if (index < 1)
				{
					index = this.FrameLimit;
				}
				// HasFlagAt is zero-based, so page 3 is checked at 2.
				if (this.HasFlagAt(this.Label2, this.MaxOf(0, index - 1)))
				{
					this.ShowStatus(this.Concat2(this.GetText(185114), index.ToString()));
					result = true;
				}
				else
				{
					this.ItemCount = i;
					this.CurrentIndex = i;
					this.ShowStatus(this.Concat4(this.GetText(185034), index.ToString(), this.GetText(125474), this.GetCurrentValue(this.Label2) ?? string.Empty));
					result = false;
				}
			}
			catch (Exception ex)
			{
				this.ItemCount = i;
				this.CurrentIndex = i;
				this.ShowStatus(this.Concat4(this.GetText(185182), this.GetMemberName(this.GetExceptionType(ex)), this.GetText(123126), this.GetErrorText(ex)));
				result = false;
			}
			return result;
		}

		public void RefreshThumbnail()
		{
			// Only pulls a frame when the timer exists but is stopped.
			if (this.FrameTimer == null || this.IsTimerEnabled(this.FrameTimer))
			{
				return;
			}
			Bitmap bitmap2 = null;
			object obj = this.frameLock;
			bool flag = false;
			try
			{
				Monitor.Enter(obj, ref flag);
				if (this.FrameSource != null && this.GetQueueCount(this.FrameSource) > 0)
				{
					ImageDockContent.BitmapItem item = this.DequeueItem(this.FrameSource) as ImageDockContent.BitmapItem;
					if (item != null)
					{
						bitmap2 = (Bitmap)item.Value;
						this.CurrentIndex = item.Position;
					}
					// Wakes any threads waiting on frameLock after the queue shrinks.
					this.PulseAllMonitor(this.frameLock);
				}
			}
			finally
			{
				if (flag)
				{
					this.ExitLock(obj);
				}
			}
			if (bitmap2 == null)
			{
				return;
			}
			// The swap happens outside the lock, and the previous bitmap is returned unless it is
			// the same object.
			Bitmap bitmap = (Bitmap)this.SourceImage;
			this.ReleaseResources();
			this.SourceImage = bitmap2;
			if (bitmap != bitmap2)
			{
				this.ReturnBitmap(bitmap);
			}
			this.RequestRepaint(this);
		}

		public void LoadDocument()
		{
			Interlocked.Increment(ref this.activeCount);
			this.IsInteractive = true;
			this.IsClosing = true;
			this.ResetEvent(this.gridLock);
			Interlocked.Exchange(ref this.callbackPending, 0);
			this.EndTimerResolution();
			if (this.FrameTimer != null)
			{
				this.SetTimerEnabled(this.FrameTimer, false);
			}
			bool flag = false;
			// The pane is closed only when it exists and is unlocked. The result decides the later
			// refresh and the document's visibility.
			if (this.dockHost2 != null && this.GetPane(this.dockHost2) != null && !this.IsPaneLocked(this.GetPane(this.dockHost2)))
			{
				flag = this.TryClosePane(this.GetPane(this.dockHost2), this, false);
			}
			this.ResetView(true);
			this.RecycleFrames();
			this.DrainBuffers();
			this.isBufferDirty = true;
			// If the pane was not closed, it is refreshed instead.
			if (!flag && this.dockHost2 != null && this.GetPane(this.dockHost2) != null && !this.IsPaneLocked(this.GetPane(this.dockHost2)))
			{
				this.RefreshPane(this.GetPane(this.dockHost2));
			}
			if (this.dockHost2 != null)
			{
				this.SetDocumentVisibility(this.dockHost2, this, !flag);
				this.CompleteLoad(this.dockHost2, this);
			}
		}

		public bool IsActive2()
		{
			// True only when a timer exists and the view is not interactive.
			return this.FrameTimer != null && !this.IsInteractive;
		}

		public bool IsRunning()
		{
			return this.backBuffer != null && this.IsAlive(this.backBuffer);
		}

		private void StartWorker(Thread e, int h)
		{
			// Skips threads that are null or already finished.
			if (e == null || !this.IsAlive(e))
			{
				return;
			}
			// Joining the current thread would only wait out the timeout, so it returns instead.
			if (this.GetCurrentThread() == (object)e)
			{
				return;
			}
			try
			{
				// Waits at most h for the thread. Any exception from the join is discarded.
				this.JoinThread(e, h);
			}
			catch
			{
			}
		}

		private void ClearTasks()
		{
			object obj = this.sourceLock;
			bool flag = false;
			try
			{
				// Under sourceLock it releases the palette state and closes and disposes the
				// stream. Both fields are set to null, so a second call does nothing.
				Monitor.Enter(obj, ref flag);
				if (this.paletteState != null)
				{
					this.ReleaseState(this.paletteState);
					this.paletteState = null;
				}
				if (this.PreviewPalette != null)
				{
					this.CloseStream(this.PreviewPalette);
					this.DisposeStream(this.PreviewPalette);
					this.PreviewPalette = null;
				}
			}
			finally
			{
				if (flag)
				{
					this.ExitLock(obj);
				}
			}
		}

		private void Stop()
		{
			Interlocked.Increment(ref this.activeCount);
			this.ResetCache();
			if (this.dockHost2 != null)
			{
				this.RemoveDocument(this.dockHost2, this);
			}
			// Clearing isBufferDirty lets the next Initialize or Shutdown recycle and drain again.
			this.isBufferDirty = false;
			this.RecycleFrames();
			this.DrainBuffers();
			this.SelectFrame(this.CurrentIndex);
			this.PrepareFrames();
			// When redraw-suspended pixel application does not succeed, UpdateDocumentState(true)
			// runs below.
			bool flag = this.TrySuspendRedraw();
			this.IsInteractive = false;
			this.IsClosing = false;
			this.BeginTimerResolution();
			this.SetEvent(this.gridLock);
			if (!flag)
			{
				this.UpdateDocumentState(true);
			}
		}

		private bool TrySuspendRedraw()
		{
			byte[] e;
			int h;
			// Needs a connected Source2 and available pixels, otherwise it returns false without
			// touching the window.
			if (this.Source2 == null || !this.IsConnected(this.Source2))
			{
				return false;
			}
			if (!this.TryGetPixels(out e, out h))
			{
				return false;
			}
			bool redrawSuspended = false;
			try
			{
				if (this.IsShownOnScreen(this))
				{
					// Message 11 is the Win32 WM_SETREDRAW. A zero wParam stops painting while the
					// document state and pixels change.
					ImageDockContent.SendMessage(this.GetWindowHandle(this), 11, IntPtr.Zero, IntPtr.Zero);
					redrawSuspended = true;
				}
				this.UpdateDocumentState(false);
				return this.TryApplyPixels(e, h);
			}
			finally
			{
				// Painting is re-enabled only if it was switched off here. A repaint is requested
				// in every case.
				if (redrawSuspended)
				{
					ImageDockContent.SendMessage(this.GetWindowHandle(this), 11, new IntPtr(1), IntPtr.Zero);
				}
				this.RequestRepaint(this);
			}
		}
	}
}
