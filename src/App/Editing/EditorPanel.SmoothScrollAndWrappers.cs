/*
 * Drives the panel's momentum scrolling and footer tracking, and supplies static helpers that cast
 * and forward calls. BeginScroll stores a direction in RowCount and starts the timer held in
 * SplitterControl. Each OnScrollTick speeds AnimationSpeed up while IsHighlighted is set and lets
 * it decay otherwise, passes a signed step to scrollHost, and calls RefreshScroll. RefreshScroll
 * works out whether the view is within 2 pixels of its bottom, updates ScrollControl and
 * FooterControl, asks RequestScroll for a layout pass and a queued scroll position, and then
 * repaints through SyncScrollBars. The static helpers take object arguments and cast them to the
 * WinForms or app type they act on, so a wrong type throws InvalidCastException.
 */
using System;
using CurveControls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Licensing;
using App.Sidebar;
using App.Theming;
using Contracts;
using Diagnostics2;
using Globalization2;
using Items;
using Localization;
using Resources2;
using Ui.Fonts;

namespace App.Editing
{
    public partial class EditorPanel : UserControl, ILayoutHost
    {
        /// <summary>
        /// Recomputes the scroll state after any scroll step or the end of a scroll, and keeps the
        /// footer, the scroll flag and the final position in step with it.
        /// </summary>
        private void RefreshScroll()
        {
            // IsDragging is part of this guard, so a call that arrives while another one is still
            // running returns at once.
            if (isSuspended || IsControlDisposed(this) || !IsVisible(this) || FooterControl == null || scrollHost == null || IsDragging)
            {
                return;
            }

            try
            {
                // Set for the whole body and cleared in finally, so the flag is reset even when
                // the early return after TryMxUpdate is taken or something throws.
                IsDragging = true;
                Point position = GetScrollOffset(scrollHost);
                // The Y value is negated so that a view scrolled down gives a positive distance
                // from the top.
                int offset = -position.Y;
                // Example: display height 1000 and client height 400 give maxOffset 600. Content
                // shorter than the client would give a negative value, which is clamped to 0.
                int maxOffset = MaxOf(0, GetDisplayRectangle(scrollHost).Height - GetControlClientSize(scrollHost).Height);
                bool ready = IsMxReady(FooterControl);
                // There is a 2-pixel tolerance. With maxOffset 600, an offset of 597 counts as
                // scrolled away and 598 does not. When nothing overflows (maxOffset 0) the view
                // never counts as scrolled away.
                bool scrolledAway = maxOffset > 0 && offset < maxOffset - 2;
                if (ScrollControl != null)
                {
                    SetBfFlag(ScrollControl, scrolledAway);
                }

                // If the footer update fails, nothing is reset or scrolled on this pass.
                if (!TryMxUpdate(FooterControl, scrolledAway, ItemSpacing))
                {
                    return;
                }

                // At the bottom, or with no overflow, any running momentum is stopped and the
                // footer is updated again.
                if (!scrolledAway)
                {
                    ResetScrollState();
                }

                // When the footer is ready and the view is at the bottom, int.MaxValue is
                // requested instead of the current offset. Otherwise the current offset is
                // requested again.
                RequestScroll(ready && !scrolledAway ? int.MaxValue : offset);
                SyncScrollBars();
            }
            finally
            {
                IsDragging = false;
            }
        }

        /// <summary>
        /// Lays out the panel and then scrollHost, stores the target on scrollHost, and queues
        /// ApplyScrollRequest so that it runs later on the UI thread.
        /// </summary>
        private void RequestScroll(int targetY)
        {
            // The request is built before the guard. When the guard fails, nothing is laid out or
            // queued.
            LayoutDelegates request = new LayoutDelegates();
            request.LayoutOwner = this;
            request.requestedScrollY = targetY;

            if (isSuspended || IsControlDisposed(this) || !IsVisible(this))
            {
                return;
            }

            PerformControlLayout(this);
            PerformControlLayoutAgain(scrollHost);
            SetLayoutHostValue(scrollHost, request.requestedScrollY);
            // BeginInvoke needs a window handle, so without one only the layout and the stored
            // value take effect.
            if (HandleExists(this))
            {
                BeginInvokeDelegate(this, new MethodInvoker(request.ApplyScrollRequest));
            }
        }

        /// <summary>
        /// Stops momentum: clears the flag, zeroes the speed and stops the timer, so the next tick
        /// cannot move the view.
        /// </summary>
        private void ResetScrollState()
        {
            IsHighlighted = false;
            AnimationSpeed = 0d;
            if (SplitterControl != null)
            {
                StopTimer(SplitterControl);
            }

            if (FooterControl != null)
            {
                RunMxUpdate(FooterControl);
            }
        }

        /// <summary>
        /// Invalidates the panel, the footer, scrollHost and the panel's area in its parent first,
        /// then forces synchronous painting with Update.
        /// </summary>
        private void SyncScrollBars()
        {
            if (IsControlDisposed(this) || scrollHost == null || HasBeenDisposed(scrollHost))
            {
                return;
            }

            if (FooterControl != null && !HasBeenDisposed(FooterControl))
            {
                InvalidateControl(this, true);
                RepaintAll(FooterControl);
            }

            RepaintControl(scrollHost, true);
            if (GetParentControl(this) != null)
            {
                // The panel's bounds are in the parent's coordinates, which is the space
                // InvalidateRegion on the parent uses.
                InvalidateRegion(GetParentControl(this), GetControlBounds(this), true);
            }

            // Update is called only after the invalidations above, so it has pending regions to
            // paint at once instead of waiting for later paint messages.
            if (HandleExists(this))
            {
                UpdateControl(this);
            }

            if (IsHandleAllocated(scrollHost))
            {
                UpdateControlAgain(scrollHost);
            }
        }

        /// <summary>
        /// A negative delta scrolls toward the top and anything else, zero included, toward the
        /// bottom.
        /// </summary>
        private void BeginScroll(int delta)
        {
            RowCount = delta < 0 ? -1 : 1;
            // RowCount keeps its new direction even when there is no room and nothing starts.
            if (!HasScrollRoom())
            {
                return;
            }

            IsHighlighted = true;
            // Caps any speed left from earlier at 10. For example, 30 becomes 10, while 4 stays 4
            // and 0 stays 0, which makes the first step 0.
            AnimationSpeed = MinDouble(10d, AnimationSpeed);
            StartTimer(SplitterControl);
            SetLayoutHostInt(scrollHost, RowCount * (int)RoundValue(AnimationSpeed));
            RefreshScroll();
        }

        /// <summary>
        /// Only clears the flag. The timer keeps running, so later ticks decay the speed until
        /// OnScrollTick stops it.
        /// </summary>
        private void StopSmoothing()
        {
            IsHighlighted = false;
        }

        /// <summary>
        /// Timer handler. With the WinForms Timer it runs on the UI thread, so it shares state with
        /// the scroll methods without locking.
        /// </summary>
        private void OnScrollTick(object sender, EventArgs args)
        {
            // A hidden, disposed or suspended panel drops all momentum and stops the timer.
            if (isSuspended || IsControlDisposed(this) || !IsVisible(this))
            {
                AnimationSpeed = 0d;
                StopTimer(SplitterControl);
                return;
            }

            if (IsHighlighted)
            {
                // Adds 1.8 each tick up to 52. From 0 the cap is reached after 29 ticks.
                AnimationSpeed = MinDouble(52d, AnimationSpeed + 1.8);
            }
            else
            {
                // Decays by 14% each tick. From 10 it takes 17 ticks to fall below the 0.8
                // threshold.
                AnimationSpeed *= 0.86;
            }

            // Moves only while the speed is at least 0.8 and HasScrollRoom still allows this
            // direction.
            if (AnimationSpeed >= 0.8 && HasScrollRoom())
            {
                SetLayoutHostInt(scrollHost, RowCount * (int)RoundValue(AnimationSpeed));
                RefreshScroll();
                return;
            }

            // Once stopped, a last RefreshScroll settles the footer state and the final position.
            AnimationSpeed = 0d;
            StopTimer(SplitterControl);
            RefreshScroll();
        }

        /// <summary>
        /// For a positive direction there is room only when the footer reports ready. For a
        /// negative direction there is room while the view is scrolled below the top.
        /// </summary>
        private bool HasScrollRoom()
        {
            if (RowCount < 0)
            {
                // AutoScrollPosition.Y is zero or negative, so negating it gives the distance
                // already scrolled down.
                return scrollHost != null && -((ScrollableControl)scrollHost).AutoScrollPosition.Y > 0;
            }

            // A RowCount of zero has no direction and reports no room.
            return RowCount > 0 && IsMxReady(FooterControl);
        }

        private void OnControlLoad(object sender, EventArgs args)
        {
            ScheduleLayout();
        }

        private void OnControlAdded(object sender, ControlEventArgs args)
        {
            ScheduleLayout();
        }

        private void OnLayoutChanged(object sender, EventArgs args)
        {
            // A layout change expands every section and a content change collapses them all.
            ExpandAll();
        }

        private void OnContentChanged(object sender, EventArgs args)
        {
            CollapseAll();
        }

        /// <summary>
        /// Checks that scrollHost is not disposed as well as the usual guards, then calls the
        /// parameterless RequestScroll.
        /// </summary>
        private void ProcessPendingScroll()
        {
            if (isSuspended || IsControlDisposed(this) || HasBeenDisposed(scrollHost) || !IsVisible(this))
            {
                return;
            }

            RequestScroll();
        }

        /// <summary>
        /// These instance wrappers give the static helpers below a way to reach the base
        /// UserControl behaviour of a given EditorPanel.
        /// </summary>
        private CreateParams GetBaseCreateParams()
        {
            return base.CreateParams;
        }

        private void CallBaseMouseDown(MouseEventArgs args)
        {
            base.OnMouseDown(args);
        }

        private void CallBaseHandleCreated(EventArgs args)
        {
            base.OnHandleCreated(args);
        }

        private void CallBaseVisibleChanged(EventArgs args)
        {
            base.OnVisibleChanged(args);
        }

        private void CallBaseSizeChanged(EventArgs args)
        {
            base.OnSizeChanged(args);
        }

        private void CallBaseHandleDestroyed(EventArgs args)
        {
            base.OnHandleDestroyed(args);
        }

        /// <summary>
        /// The helpers below take object parameters and cast them directly, so a null control
        /// throws when a member is used and a wrong type throws InvalidCastException.
        /// </summary>
        internal static object WrapObject(object value)
        {
            return CultureSettings.ResolveCultureName(value);
        }

        internal static bool CheckSupport()
        {
            return LicenseChecks.CheckLicense();
        }

        internal static object GetResource(int id)
        {
            return ResourceStrings.agwv(id);
        }

        internal static object CastValue(object value)
        {
            return ToText(value);
        }

        internal static object CombineHandlers(object first, object second)
        {
            // Delegate.Combine returns the other argument when one of them is null, so combining
            // into an empty handler field works.
            return Delegate.Combine((Delegate)first, (Delegate)second);
        }

        internal static object RemoveHandler(object source, object value)
        {
            // Delegate.Remove returns null once the last handler is removed, and returns the
            // source unchanged when the value is not found.
            return Delegate.Remove((Delegate)source, (Delegate)value);
        }

        internal static bool ReadReadyState(object helper)
        {
            return ((ConversionHelper)helper).HasSelection;
        }

        /// <summary>
        /// A null handler throws NullReferenceException, so callers pass a non-null delegate.
        /// </summary>
        internal static void RaiseEvent(object handler, object sender, object args)
        {
            ((EventHandler)handler).Invoke(sender, (EventArgs)args);
        }

        internal static void ResetCache()
        {
            Bootstrapper.agzk();
        }

        internal static void SetControlStyle(object control, ControlStyles styles, bool value)
        {
            ((EditorPanel)control).SetStyle(styles, value);
        }

        internal static void SetBackColor(object control, Color color)
        {
            ((Control)control).BackColor = color;
        }

        internal static void SetForeColor(object control, Color color)
        {
            ((Control)control).ForeColor = color;
        }

        internal static object GetSharedValue()
        {
            return AppFonts.CreateRegularFont();
        }

        internal static void SetFont(object control, object font)
        {
            ((Control)control).Font = (Font)font;
        }

        internal static void SetTabStop(object control, bool value)
        {
            ((Control)control).TabStop = value;
        }

        internal static void SetMinimumSize(object control, Size size)
        {
            ((Control)control).MinimumSize = size;
        }

        internal static void SetWidth(object control, int width)
        {
            ((Control)control).Width = width;
        }

        /// <summary>
        /// The Timer resolves to the WinForms Timer, whose Interval is in milliseconds and must be
        /// greater than zero.
        /// </summary>
        internal static void SetTimerInterval(object timer, int interval)
        {
            ((Timer)timer).Interval = interval;
        }

        internal static void AddTimerTick(object timer, object handler)
        {
            ((Timer)timer).Tick += (EventHandler)handler;
        }

        internal static void SetDock(object control, DockStyle dock)
        {
            ((Control)control).Dock = dock;
        }

        internal static void SetFlowDirection(object panel, FlowDirection direction)
        {
            ((FlowLayoutPanel)panel).FlowDirection = direction;
        }

        internal static void SetWrapContents(object panel, bool value)
        {
            ((FlowLayoutPanel)panel).WrapContents = value;
        }

        internal static void SetAutoScroll(object control, bool value)
        {
            ((ScrollableControl)control).AutoScroll = value;
        }

        internal static void SetPadding(object control, Padding padding)
        {
            ((Control)control).Padding = padding;
        }

        internal static void AddResizeHandler(object control, object handler)
        {
            ((Control)control).Resize += (EventHandler)handler;
        }

        internal static void AddControlAddedHandler(object control, object handler)
        {
            ((Control)control).ControlAdded += (ControlEventHandler)handler;
        }

        internal static void AddMouseDownHandler(object control, object handler)
        {
            ((Control)control).MouseDown += (MouseEventHandler)handler;
        }

        internal static void AddMouseDoubleClickHandler(object control, object handler)
        {
            ((Control)control).MouseDoubleClick += (MouseEventHandler)handler;
        }

        internal static object GetControls(object control)
        {
            return ((Control)control).Controls;
        }

        internal static void AddControl(object collection, object control)
        {
            ((Control.ControlCollection)collection).Add((Control)control);
        }

        internal static void SetHeight(object control, int height)
        {
            ((Control)control).Height = height;
        }

        internal static void SetMargin(object control, Padding margin)
        {
            ((Control)control).Margin = margin;
        }

        internal static void SetTabStopEnabled(object control, bool value)
        {
            ((Control)control).TabStop = value;
        }

        internal static object GetChildControls(object control)
        {
            return ((Control)control).Controls;
        }

        internal static void RaiseMouseDown(object control, object args)
        {
            ((EditorPanel)control).CallBaseMouseDown((MouseEventArgs)args);
        }

        internal static MouseButtons GetButton(object args)
        {
            return ((MouseEventArgs)args).Button;
        }

        internal static void SetShowImageMargin(object menu, bool value)
        {
            ((ToolStripDropDownMenu)menu).ShowImageMargin = value;
        }

        internal static void BindItem(object binding, object scheme)
        {
            ((ContextBinding)binding).SetColors((ColorScheme)scheme);
        }

        internal static void SetRenderer(object strip, object renderer)
        {
            ((ToolStrip)strip).Renderer = (ToolStripRenderer)renderer;
        }

        internal static void AddClickHandler(object item, object handler)
        {
            ((ToolStripItem)item).Click += (EventHandler)handler;
        }

        internal static object GetItems(object strip)
        {
            return ((ToolStrip)strip).Items;
        }

        /// <summary>
        /// Returns the index at which the item was added.
        /// </summary>
        internal static int AddItem(object items, object item)
        {
            return ((ToolStripItemCollection)items).Add((ToolStripItem)item);
        }

        internal static bool IsNullOrEmptyText(object text)
        {
            // A null argument gives true, and a non-string argument throws on the cast.
            return string.IsNullOrEmpty((string)text);
        }

        internal static object ResolveValue(object first, object second)
        {
            return CultureHelper.SelectByLocale(first, second);
        }

        internal static void AddOpeningHandler(object dropDown, object handler)
        {
            ((ToolStripDropDown)dropDown).Opening += (CancelEventHandler)handler;
        }

        internal static void AssignContextMenu(object view, object menu)
        {
            ((CollapsibleSectionView)view).ApplyContextMenu((ContextMenuStrip)menu);
        }

        internal static bool ReadCanFocus(object control)
        {
            return ((Control)control).CanFocus;
        }

        internal static bool TryFocus(object control)
        {
            return ((Control)control).Focus();
        }

        internal static object GetParentControl(object control)
        {
            return ((Control)control).Parent;
        }

        internal static bool ReadCanFocusState(object control)
        {
            return ((Control)control).CanFocus;
        }

        internal static bool TryFocusControl(object control)
        {
            return ((Control)control).Focus();
        }

        /// <summary>
        /// CreateParams is a reference type, so SetExStyle changes the object this returns, and the
        /// change holds until that object is returned from the panel's CreateParams.
        /// </summary>
        internal static object GetCreateParams(object control)
        {
            return ((EditorPanel)control).GetBaseCreateParams();
        }

        internal static int GetExStyle(object createParams)
        {
            return ((CreateParams)createParams).ExStyle;
        }

        internal static void SetExStyle(object createParams, int style)
        {
            ((CreateParams)createParams).ExStyle = style;
        }

        internal static void RaiseHandleCreated(object control, object args)
        {
            ((EditorPanel)control).CallBaseHandleCreated((EventArgs)args);
        }

        internal static void RaiseVisibleChanged(object control, object args)
        {
            ((EditorPanel)control).CallBaseVisibleChanged((EventArgs)args);
        }

        internal static bool IsVisible(object control)
        {
            return ((Control)control).Visible;
        }

        internal static void RaiseSizeChanged(object control, object args)
        {
            ((EditorPanel)control).CallBaseSizeChanged((EventArgs)args);
        }

        internal static void RaiseHandleDestroyed(object control, object args)
        {
            ((EditorPanel)control).CallBaseHandleDestroyed((EventArgs)args);
        }

        /// <summary>
        /// Stopping an already stopped timer has no effect, so the scroll code stops it on every
        /// exit path without checking first.
        /// </summary>
        internal static void StopTimer(object timer)
        {
            ((Timer)timer).Stop();
        }

        internal static void RemoveTimerTick(object timer, object handler)
        {
            ((Timer)timer).Tick -= (EventHandler)handler;
        }

        /// <summary>
        /// Disposing a timer also stops it.
        /// </summary>
        internal static void DisposeComponent(object component)
        {
            ((Component)component).Dispose();
        }
    }
}
