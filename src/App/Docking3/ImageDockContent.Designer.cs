namespace App.Docking3
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using App.Docking4;
    using WeifenLuo.WinFormsUI.Docking;

    public partial class ImageDockContent : DockContent, IDockContentListImageProvider
	{
		public void ExchangeLeadItem(ChangeHandler e)
		{
			ChangeHandler current = OnClosing3;
			ChangeHandler expected;
			do
			{
				expected = current;
				ChangeHandler combined = (ChangeHandler)Delegate.Combine(expected, e);
				current = Interlocked.CompareExchange(ref OnClosing3, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		public void ExchangeTrailItem(ChangeHandler e)
		{
			ChangeHandler current = CurrentPane;
			ChangeHandler expected;
			do
			{
				expected = current;
				ChangeHandler remaining = (ChangeHandler)Delegate.Remove(expected, e);
				current = Interlocked.CompareExchange(ref CurrentPane, remaining, expected);
			}
			while ((object)current != (object)expected);
		}

		public void ExchangeTrailItemLoop(ChangeHandler e)
		{
			ChangeHandler current = CurrentPane;
			ChangeHandler expected;
			do
			{
				expected = current;
				ChangeHandler combined = (ChangeHandler)Delegate.Combine(expected, e);
				current = Interlocked.CompareExchange(ref CurrentPane, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			IncrementVersion();
			ApplyPendingImage(false);
			ReleaseStamp(cacheStamp);
			ReleaseStamp(cacheStamp);
			isDirty = false;
			if (fixedSize && PreviewBrush != null && IsAlive(PreviewBrush))
			{
				if (Metrics.Mode == 1)
				{
					Shutdown();
				}
				Pause(60);
			}
			base.OnClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IncrementVersion();
				WriteTrace((string)LookupString(182060));
				DetachSource();
				if (ownedFont != null)
				{
					((System.Windows.Forms.Timer)ownedFont).Stop();
					((IDisposable)ownedFont).Dispose();
					ownedFont = null;
				}
				if (PreviewPalette != null)
				{
					ClearTasks();
				}
				if (components != null)
				{
					((IDisposable)components).Dispose();
					components = null;
				}
				ClearCachedImageLocked();
				ReleaseResources();
				ResetView();
				ClearState();
				if (SourceImage != null)
				{
					((IDisposable)SourceImage).Dispose();
				}
				if (Bitmap != null)
				{
					((IDisposable)Bitmap).Dispose();
				}
				if (ownedBitmap != null)
				{
					((IDisposable)ownedBitmap).Dispose();
				}
				if (cachedBitmap2 != null)
				{
					((IDisposable)cachedBitmap2).Dispose();
				}
				if (hoverImage != null)
				{
					((IDisposable)hoverImage).Dispose();
				}
				if (normalImage != null)
				{
					((IDisposable)normalImage).Dispose();
				}
				if (activeImage != null)
				{
					((IDisposable)activeImage).Dispose();
				}
				if (disabledImage != null)
				{
					((IDisposable)disabledImage).Dispose();
				}
				if (FrameTimer != null)
				{
					System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)FrameTimer;
					timer.Stop();
					timer.Tick -= new EventHandler(OnTimerTick);
					timer.Dispose();
				}
				Shutdown();
				cachedBrush = null;
				RecycleFrames();
				ClearBitmaps();
				if (dockHost != null)
				{
					dockHost = null;
				}
				ReleaseTool(ActiveTool);
				ReleaseTool(PreviewMask);
				WriteTrace((string)LookupString(182104));
			}
			base.Dispose(disposing);
		}

		private void InitializeMenu()
		{
			components = new Container();
			ContextMenuStrip menu = new ContextMenuStrip((IContainer)components);
			contextMenu = menu;
			ToolStripMenuItem copy = new ToolStripMenuItem();
			copyItem = copy;
			ToolStripMenuItem binding = new ToolStripMenuItem();
			curveBinding = binding;
			ToolStripMenuItem listener = new ToolStripMenuItem();
			curveListener = listener;
			ToolStripMenuItem subscriber = new ToolStripMenuItem();
			curveSubscriber = subscriber;
			ToolStripMenuItem observer = new ToolStripMenuItem();
			curveObserver = observer;
			ToolStripSeparator helper = new ToolStripSeparator();
			curveHelper = helper;
			ToolStripMenuItem filter = new ToolStripMenuItem();
			curveFilter = filter;
			ToolStripMenuItem close = new ToolStripMenuItem();
			closeItem = close;
			ToolStripMenuItem marker = new ToolStripMenuItem();
			curveMarker = marker;
			ToolStripSeparator label = new ToolStripSeparator();
			curveLabel = label;
			ToolStripMenuItem note = new ToolStripMenuItem();
			curveNote = note;
			ToolStripMenuItem tag = new ToolStripMenuItem();
			curveTag = tag;
			menu.SuspendLayout();
			SuspendLayout();

			menu.ImageScalingSize = new Size(24, 24);
			menu.Items.AddRange(new ToolStripItem[] { binding, listener, copy, subscriber, observer, helper, filter, close, marker, label, note, tag });
			menu.Name = (string)LookupString(182146);
			menu.Size = new Size(188, 180);
			menu.Opening += new CancelEventHandler(HandleClosing);

			copy.Image = (Image)CopyItemImage();
			copy.Name = (string)LookupString(182208);
			copy.ShortcutKeys = Keys.C | Keys.Shift | Keys.Control;
			copy.Size = new Size(155, 22);
			copy.Text = (string)LookupString(182254);
			copy.Click += new EventHandler(ApplyCrop);

			binding.Name = (string)LookupString(182292);
			binding.ShortcutKeys = Keys.D | Keys.Control;
			binding.Size = new Size(155, 22);
			binding.Text = (string)LookupString(182346);
			binding.Click += new EventHandler(HandlePreviewRefresh);

			listener.Name = (string)LookupString(182380);
			listener.ShortcutKeys = Keys.D | Keys.Shift | Keys.Control;
			listener.Size = new Size(155, 22);
			listener.Text = (string)LookupString(182440);
			listener.Click += new EventHandler(HandleSelectionReset);

			subscriber.Image = (Image)GetIcon(MainForm.IconKind.Refresh);
			subscriber.Name = (string)LookupString(182484);
			subscriber.ShortcutKeys = Keys.R | Keys.Shift | Keys.Control;
			subscriber.Size = new Size(155, 22);
			subscriber.Text = (string)LookupString(182546);
			subscriber.Click += new EventHandler(HandleUpdateRequest);

			observer.Image = (Image)AttachItemImage();
			observer.Name = (string)LookupString(182576);
			observer.Size = new Size(187, 22);
			observer.Text = (string)LookupString(4504);
			observer.Click += new EventHandler(HandleAttach);

			helper.Name = (string)LookupString(182630);
			helper.Size = new Size(184, 6);

			filter.Name = (string)LookupString(182684);
			filter.Size = new Size(187, 22);
			filter.Text = (string)LookupString(182750);
			filter.Click += new EventHandler(HandleSettingsChanged);

			close.Name = (string)LookupString(182792);
			close.Size = new Size(187, 22);
			close.Text = (string)LookupString(182860);
			close.Click += new EventHandler(HandleStateChanged);

			marker.Name = (string)LookupString(182904);
			marker.Image = (Image)DefaultResource;
			marker.Size = new Size(187, 22);
			marker.Text = (string)LookupString(182974);
			marker.Click += new EventHandler(HandleDetach);

			label.Name = (string)LookupString(183022);
			label.Size = new Size(184, 6);

			note.Enabled = false;
			note.Name = (string)LookupString(183088);
			note.Size = new Size(187, 22);
			note.Text = (string)LookupString(183160);

			tag.Enabled = false;
			tag.Name = (string)LookupString(183176);
			tag.Size = new Size(187, 22);
			tag.Text = (string)LookupString(183250);

			AllowDrop = true;
			AutoScaleDimensions = new SizeF(6F, 14F);
			BackColor = (Color)PanelBackColor();
			ClientSize = new Size(474, 459);
			ContextMenuStrip = menu;
			ControlBox = false;
			DoubleBuffered = true;
			Font = new Font((string)LookupString(183268), 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			KeyPreview = true;
			Name = (string)LookupString(183280);
			TabPageContextMenuStrip = menu;
			Text = (string)LookupString(183300);
			FormClosed += new FormClosedEventHandler(HandleFormClosed);
			Scroll += new ScrollEventHandler(HandleScroll);
			DragDrop += new DragEventHandler(HandleDragDrop);
			DragEnter += new DragEventHandler(HandleDragEnter);
			KeyDown += new KeyEventHandler(HandleKeyDown);
			MouseDown += new MouseEventHandler(ProcessMouseMove);
			MouseDoubleClick += new MouseEventHandler(HandleMouseDown);
			MouseMove += new MouseEventHandler(ProcessMouseEvent);
			Activated += new EventHandler(HandleActivated);
			DockStateChanged += new EventHandler(RefreshDocumentStates);
			MouseWheel += new MouseEventHandler(HandleMouseWheel);
			MouseUp += new MouseEventHandler(ProcessMouseRelease);
			ParentChanged += new EventHandler(OnOwnerChanged);
			menu.ResumeLayout(false);
			ResumeLayout(false);
		}

		public void BindControl(Control e)
		{
			ControlErrorHandler handler = new ControlErrorHandler();
			handler.control = e;
			AttachErrorHandler(handler.control, new EventHandler(handler.ShowError));
		}

		private void UpdateScrollBars()
		{
			if (!IsDisposed && IsHandleCreated)
			{
				try
				{
					ShowScrollBar(Handle, 3, 0);
				}
				catch (DllNotFoundException)
				{
				}
				catch (EntryPointNotFoundException)
				{
				}
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			ReportStage((string)LookupString(183680));
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			ReportStage((string)LookupString(183712));
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			ReportStage((string)LookupString(183746));
		}

		internal void RaiseActivated() => OnActivated(EventArgs.Empty);

		public void BeginSuspend()
		{
			failureCount++;
		}

		public bool EndSuspend()
		{
			if (failureCount > 0)
			{
				failureCount--;
			}
			if (verboseLogging && IsEngaged())
			{
				WriteDebug((string)LookupString(183768) + failureCount.ToString() + (string)LookupString(181062) + DescribeCaller());
			}
			if (failureCount != 0)
			{
				return false;
			}
			if (!faulted)
			{
				return false;
			}
			faulted = false;
			return true;
		}

		public void AttachHandlers()
		{
			BindControl(this);
		}
	}
}
