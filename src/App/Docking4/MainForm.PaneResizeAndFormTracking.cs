/*
 * Tracks resizes of controls in the dock panel and remembers the last screen bounds of an expanded
 * control. When a later resize reports bounds that BoundsMatch accepts, it may snap the active
 * pane and then repaints the old and new area. The isMaximizing2 flag is set before BeginUpdate is
 * posted, and while it is set the resize handler and RunGuardedLayout return early. Float windows
 * of floating contents are kept in childForms with three handlers that are removed again on
 * release. The form also switches between a normal and a maximized borderless layout, and both
 * paths always run FlushComposition.
 */
#pragma warning disable SA1402

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Docking3;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4 {
  public partial class MainForm : Form, Hosting.IDockHost {
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleParentResize(object? sender, EventArgs e) {
      // While isMaximizing2 is set, resize events are dropped completely, including the
      // TrackControl call below.
      if (isMaximizing2) {
        return;
      }
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return;
      }
      // Tracking happens before the content check, so the sender is registered even when the hover
      // state is then reset.
      TrackControl(sender as Control);
      if (!ContainsMatchingContent()) {
        isMaximizing = false;
        hoverBounds = Rectangle.Empty;
        return;
      }
      Control? control = sender as Control;
      // A control counts as expanded only when it is visible and wider and taller than 1 pixel, so
      // a 1x1 control is treated as collapsed.
      bool expanded = control is not null
        && IsControlVisible(control)
        && GetControlWidth(control) > 1
        && GetControlHeight(control) > 1;
      if (!expanded) {
        // A collapse only matters after an expanded size was recorded. While an auto-hide content
        // is active, the stored state is left untouched.
        if (!isMaximizing || GetActiveAutoHideContent(dockPanel) is not null) {
          return;
        }
        isMaximizing = false;
        hoverBounds = Rectangle.Empty;
        RunGuardedLayout();
        return;
      }
      // The first expanded event, or one with changed bounds, only records the bounds and sets
      // isMaximizing. Nothing is drawn until a later event brings matching bounds.
      Rectangle bounds = ToScreenBounds(control, GetClientBounds(control));
      if (!isMaximizing || !BoundsMatch(hoverBounds, bounds)) {
        hoverBounds = bounds;
        isMaximizing = true;
        return;
      }
      // Example: the panel's left edge is at screen x 100. A previous left of 120 and a current
      // left of 110 are both at most 132, so the pane is set to 120 and the outline is drawn
      // without invalidating children.
      bool snapped = CanSnapToLeft(hoverBounds, bounds);
      if (snapped) {
        ApplyPaneSize(120);
      }
      DrawDragOutline(control, hoverBounds, bounds, !snapped);
      hoverBounds = bounds;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool HasSmallerArea(Rectangle original, Rectangle candidate) {
      if (original.IsEmpty || candidate.IsEmpty) {
        return false;
      }
      long originalArea = (long) original.Width * original.Height;
      long candidateArea = (long) candidate.Width * candidate.Height;
      if (candidateArea <= 0) {
        return false;
      }
      return candidateArea < originalArea;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanSnapToLeft(Rectangle previous, Rectangle current) {
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return false;
      }
      if (previous.IsEmpty || current.IsEmpty) {
        return false;
      }
      Rectangle panelBounds = ToScreenBounds(dockPanel, GetClientBounds(dockPanel));
      // Both rectangles must start no more than 32 pixels right of the panel's left edge in screen
      // coordinates. Any position left of the edge also passes.
      if (previous.Left > panelBounds.Left + 32) {
        return false;
      }
      return current.Left <= panelBounds.Left + 32;
    }

    /// <summary>
    /// Resizes the pane of the active content of <see cref="dockPanel"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyPaneSize(int size) {
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return;
      }
      // Only an active ImageDockContent is resized; any other content type is skipped without
      // notice.
      ImageDockContent? content = GetActiveContent(dockPanel) as ImageDockContent;
      if ((object?) content is null || IsObjectDisposed(content)) {
        return;
      }
      ResizePane(content, size);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DrawDragOutline(Control? control, Rectangle oldBounds, Rectangle newBounds, bool invalidateChildren) {
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return;
      }
      if (control is not null && !IsObjectDisposed(control)) {
        InvalidateControl(control, true);
      }
      // If only one rectangle is empty, only the other is repainted. Otherwise the combined area
      // of both is used.
      if (oldBounds.IsEmpty && newBounds.IsEmpty) {
        return;
      }
      Rectangle area;
      if (oldBounds.IsEmpty) {
        area = newBounds;
      } else if (newBounds.IsEmpty) {
        area = oldBounds;
      } else {
        area = CombineBounds(oldBounds, newBounds);
      }
      // Inflating by 4 on every side adds 8 to each dimension. For example, a 100x50 area at
      // (10,10) becomes 108x58 at (6,6).
      area.Inflate(4, 4);
      // The area is converted to panel client coordinates and clipped to the client bounds. An
      // area lying fully outside the panel invalidates nothing.
      Rectangle region = ToClientBounds(dockPanel, area);
      region.Intersect(GetClientBounds(dockPanel));
      if (!region.IsEmpty) {
        InvalidateRegion(dockPanel, region, invalidateChildren);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RunGuardedLayout() {
      if (isMaximizing2) {
        return;
      }
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return;
      }
      if (!HasHandle(this) || IsShuttingDown(this)) {
        return;
      }
      // The flag is set before posting, so a second call made before BeginUpdate runs returns
      // early. If posting throws, the flag is cleared so later calls are not blocked.
      isMaximizing2 = true;
      try {
        PostAction(this, BeginUpdate);
      } catch {
        isMaximizing2 = false;
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TryDeactivatePane() {
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return false;
      }
      ImageDockContent? content = GetActiveContent(dockPanel) as ImageDockContent;
      if ((object?) content is null || IsObjectDisposed(content)) {
        return false;
      }
      content.HideWithEffect(false);
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsDockStateLocked() {
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return false;
      }
      if (GetActiveAutoHideContent(dockPanel) is not null) {
        return true;
      }
      if (IsNamedControlDocked((string) LookupString(197100))) {
        return true;
      }
      return IsNamedControlDocked((string) LookupString(197216));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsNamedControlDocked(string name) {
      Control? control = FindPropertyControl(name);
      if (control is null || IsObjectDisposed(control)) {
        return false;
      }
      return IsControlVisible(control) && GetControlWidth(control) > 1 && GetControlHeight(control) > 1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Control? FindPropertyControl(string name) {
      if (dockPanel is null || IsObjectDisposed(dockPanel)) {
        return null;
      }
      // The lookup includes non-public properties. A missing property makes the method return null
      // instead of throwing.
      PropertyInfo property = dockPanel.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (PropertyEquals(property, null)) {
        return null;
      }
      return GetPropertyValue(property, dockPanel, null) as Control;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void HandleContentDeactivated(object? sender, EventArgs e) => RegisterDockContent(sender as DockContent);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnContentDisposed(object? sender, EventArgs e) {
      DockContent? content = sender as DockContent;
      if (content is null) {
        return;
      }
      // Both handlers are detached before the content is removed, so the disposed content keeps no
      // delegates pointing to this form.
      DetachContentHandler(content, HandleContentDeactivated);
      DetachReleaseHandler(content, OnContentDisposed);
      dockedContents.Remove(content);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RegisterDockContent(DockContent? content) {
      if (content is null) {
        return;
      }
      // Only floating contents are tracked, because only their pane leads to a float window.
      if (GetDockState(content) != DockState.Float) {
        return;
      }
      if (GetContentPane(content) is not null) {
        TrackFormHandlers((Form) GetFloatWindow(GetContentPane(content)));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TrackFormHandlers(Form? form) {
      if (form is null || IsObjectDisposed(form)) {
        return;
      }
      // Handlers are attached only when Add reports the form as new, so registering it again does
      // not attach them twice. The native frame is still refreshed on every call once a handle
      // exists.
      if (childForms.Add(form)) {
        AttachActivatedHandler(form, OnFormActivated);
        // OnFormClosed serves as the deactivate handler and OnFormClosing as the release handler.
        // The release handler removes all three handlers and the form from childForms.
        AttachDeactivateHandler(form, OnFormClosed);
        AttachReleaseHandler(form, OnFormClosing);
      }
      if (HasHandle(form)) {
        RefreshNativeFrame(GetHandle(form));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnFormActivated(object? sender, EventArgs e) {
      Form? form = sender as Form;
      if (form is null || !HasHandle(form)) {
        return;
      }
      RefreshNativeFrame(GetHandle(form));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnFormClosed(object? sender, EventArgs e) {
      Form? form = sender as Form;
      if (form is null || !HasHandle(form)) {
        return;
      }
      RefreshNativeFrame(GetHandle(form));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnFormClosing(object? sender, EventArgs e) {
      Form? form = sender as Form;
      if (form is null) {
        return;
      }
      DetachActivatedHandler(form, OnFormActivated);
      DetachDeactivateHandler(form, OnFormClosed);
      DetachReleaseHandler(form, OnFormClosing);
      childForms.Remove(form);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyNormalLayout() {
      // The start bounds are computed before layout begins. laidOut makes sure EndLayout runs only
      // if LayoutContents succeeded. FlushComposition sits in an inner finally, so it runs even if
      // EndLayout throws.
      Rectangle bounds = ComputeStartBounds();
      bool overlayUpdated = TryUpdateOverlay(bounds);
      bool laidOut = false;
      try {
        LayoutContents();
        laidOut = true;
        // The maximized bounds are reset to the primary screen before the borderless normal state
        // is applied.
        SetMaximizedBounds(this, GetScreenBounds(GetPrimaryScreen()));
        bool restored = false;
        if (GetWindowState(this) != FormWindowState.Normal) {
          // Restored bounds are tried only when the window is not in the normal state. If that
          // fails, or the window was already normal, non-empty start bounds are applied directly.
          restored = ApplyRestoredBounds(bounds);
        }
        SetBorderStyle(FormBorderStyle.None);
        if (!restored && !bounds.IsEmpty) {
          TrySetBounds(bounds);
        }
        SetControlVisible(cachedSlot94, false);
        SetButtonImage(RightControl, ActivateTag);
        UpdateFullScreenButton();
        UpdateWindowRegion();
      } finally {
        try {
          if (laidOut) {
            EndLayout();
          }
        } finally {
          FlushComposition(overlayUpdated);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyMaximizedLayout() {
      // The target bounds are those of the screen that contains the form, not the primary screen.
      Rectangle bounds = GetScreenBounds(ScreenFromControl(this));
      bool overlayUpdated = TryUpdateOverlay(bounds);
      bool laidOut = false;
      try {
        LayoutContents();
        laidOut = true;
        if (GetWindowState(this) == FormWindowState.Normal) {
          // The window bounds are saved only while the window is in the normal state, so
          // maximizing again does not overwrite them with maximized bounds.
          previousBounds = GetWindowBounds();
        }
        SetMaximizedBounds(this, bounds);
        ApplyBorderStyle(FormBorderStyle.None, false);
        if (GetWindowState(this) != FormWindowState.Maximized)
          SetFormWindowState(this, FormWindowState.Maximized);
        SetControlVisible(cachedSlot94, false);
        SetButtonImage(RightControl, AlternateState);
        UpdateFullScreenButton();
        UpdateWindowRegion();
      } finally {
        try {
          if (laidOut) {
            EndLayout();
          }
        } finally {
          FlushComposition(overlayUpdated);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Padding GetBorderPadding() {
      // A frame metric of zero or below falls back to the frame border size. A negative padded
      // border is treated as 0.
      int frameWidth = GetSystemMetrics(32);
      int frameHeight = GetSystemMetrics(33);
      int paddedBorder = GetSystemMetrics(92);
      if (frameWidth <= 0) {
        frameWidth = GetFrameBorderSize().Width;
      }
      if (frameHeight <= 0) {
        frameHeight = GetFrameBorderSize().Height;
      }
      if (paddedBorder < 0) {
        paddedBorder = 0;
      }
      // Example: a frame width of 4 and a padded border of 4 give 8 pixels on the left and right.
      // Top and bottom are computed the same way from the frame height.
      int horizontal = MaxOf(0, frameWidth + paddedBorder);
      int vertical = MaxOf(0, frameHeight + paddedBorder);
      return new Padding(horizontal, vertical, horizontal, vertical);
    }
  }
}
