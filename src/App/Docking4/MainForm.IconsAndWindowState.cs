/*
 * Handles the main form's menu icons, one-time button images and labels, and the placement and
 * sizing of the window. RenderIcon turns a source bitmap into a light-gray 24x24 icon, and
 * RefreshIcons applies that to each cached slot once, guarded by isLoaded. Placement starts from a
 * working area that GetWorkingArea computes once through FindContainingScreen and caches in
 * bounds. ToggleMaximize and ApplyWindowState hide the form with opacity 0 before resizing it, and
 * ToggleMaximize then queues InitializeViews through ScheduleUpdate. UpdateVisualState clears
 * isDeferred and brings opacity back to 1.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Settings;
using Common;
using Hosting;

namespace App.Docking4 {
    public partial class MainForm : Form, IDockHost {
        /// <summary>
        /// RefreshLayoutControls runs on every call, but the icon pass runs only on the first call.
        /// After that isLoaded stays true, and any cached slot that is null is skipped.
        /// </summary>
        private void RefreshIcons() {
            RefreshLayoutControls();
            if (isLoaded) {
                return;
            }
            isLoaded = true;
            if (cachedSlot93 != null) {
                SetImage(cachedSlot93, RenderIcon((Bitmap)GetSlot93Image()));
            }
            if (cachedSlot113 != null) {
                SetImage(cachedSlot113, RenderIcon((Bitmap)GetSlot113Image()));
            }
            if (cachedSlot90 != null) {
                SetImage(cachedSlot90, RenderIcon((Bitmap)GetSlot90Image()));
            }
            if (blockLabel != null) {
                SetImage(blockLabel, RenderIcon((Bitmap)GetBlockImage()));
            }
            if (cachedSlot114 != null) {
                SetImage(cachedSlot114, RenderIcon((Bitmap)GetSlot114Image()));
            }
            if (cachedSlot91 != null) {
                SetImage(cachedSlot91, RenderIcon((Bitmap)GetSlot91Image()));
            }
            if (cachedSlot92 != null) {
                SetImage(cachedSlot92, RenderIcon((Bitmap)GetSlot92Image()));
            }
            if (cachedSlot116 != null) {
                SetImage(cachedSlot116, RenderIcon((Bitmap)GetSlot116Image()));
            }
            if (cachedSlot111 != null) {
                SetImage(cachedSlot111, RenderIcon((Bitmap)GetSlot111Image()));
            }
        }

        /// <summary>
        /// Returns null for a null source. Otherwise the caller owns the returned 24x24 bitmap, and
        /// the full-size tinted copy is disposed in the outer finally.
        /// </summary>
        private Bitmap RenderIcon(Bitmap e) {
            if (e == null) {
                return null;
            }
            Bitmap result = new Bitmap(24, 24, PixelFormat.Format32bppArgb);
            Color color = ColorFromRgb(218, 218, 218);
            Bitmap tinted = new Bitmap(GetImageWidth(e), GetImageHeight(e), PixelFormat.Format32bppArgb);
            try {
                for (int i = 0; i < GetImageHeight(e); i++) {
                    for (int j = 0; j < GetImageWidth(e); j++) {
                        Color pixel = GetPixelColor(e, j, i);
                        // Pixels with zero alpha are left as they are in the new bitmap, which
                        // starts fully transparent. Every other pixel keeps its alpha but takes
                        // the gray color, so (10,20,30,128) becomes (218,218,218,128).
                        if (pixel.A != 0) {
                            SetPixelColor(tinted, j, i, ColorWithAlpha(pixel.A, color));
                        }
                    }
                }
                Graphics graphics = (Graphics)CreateGraphicsFromImage(result);
                try {
                    // Anti-aliasing, bicubic sampling and a half-pixel offset smooth the image as
                    // it is scaled down into the small target square.
                    SetSmoothingMode(graphics, SmoothingMode.AntiAlias);
                    SetInterpolationMode(graphics, InterpolationMode.HighQualityBicubic);
                    SetPixelOffsetMode(graphics, PixelOffsetMode.Half);
                    ClearGraphics(graphics, GetClearColor());
                    int offset = 2;
                    // The tinted image is scaled into a 19x19 square at (2,2). A 32x32 source
                    // therefore fills columns and rows 2 to 20, leaving a 2-pixel margin on the
                    // left and top and a 3-pixel margin on the right and bottom.
                    Rectangle destRect = new Rectangle(offset, offset, 19, 19);
                    DrawImageRect(graphics, tinted, destRect, new Rectangle(0, 0, GetImageWidth(tinted), GetImageHeight(tinted)), GraphicsUnit.Pixel);
                } finally {
                    if (graphics != null) {
                        DisposeObject(graphics);
                    }
                }
            } finally {
                if (tinted != null) {
                    DisposeObject(tinted);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs once: isInitialized blocks any later call, and slots that are null are skipped.
        /// </summary>
        private void InitializeButtons() {
            if (isInitialized) {
                return;
            }
            isInitialized = true;
            if (cachedSlot34 != null) {
                SetImage(cachedSlot34, GetIcon(IconKind.Application));
            }
            if (authorLabel != null) {
                SetImage(authorLabel, GetAuthorImage());
            }
        }

        private void SetLabels() {
            // Both menu items share the same base display text, and each is combined with a
            // different looked-up string.
            string text = (string)ToDisplayString(GetBaseText());
            SetMenuItemChecked(cachedSlot54, CombineText(text, LookupString(6676)));
            SetMenuItemChecked(cachedSlot55, CombineText(text, LookupString(6644)));
        }

        /// <summary>
        /// The order matters: the state is first stored in WindowSettings.State, then applied and
        /// saved, then label texts are reloaded, and only then is the OK confirmation shown.
        /// </summary>
        private void ApplyStateAndNotify(string value) {
            string text = (string)ToDisplayString(value);
            ((WindowSettings)Binder).State = text;
            ApplyStateValue(text);
            SaveStateValue(text);
            LoadLabelTexts();
            MessageDialogs.ShowMessage(Translate(LookupString(200842)), Translate(LookupString(200890)), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
        }

        /// <summary>
        /// Despite its name, this returns a path: the executable's directory combined with a
        /// looked-up name.
        /// </summary>
        private string ReadLabelText() {
            return (string)CombinePath(GetDirectoryName(GetExecutablePath()), LookupString(200934));
        }

        /// <summary>
        /// Joins the decimal R, G and B values with the looked-up separator between each pair, so
        /// (255,128,0) becomes "255", separator, "128", separator, "0".
        /// </summary>
        private static string FormatColor(Color color) {
            return (string)ConcatStrings(new string[5] {
                color.R.ToString(),
                (string)LookupString(7648),
                color.G.ToString(),
                (string)LookupString(7648),
                color.B.ToString()
            });
        }

        /// <summary>
        /// Returns a point 20000 pixels left of and above the virtual screen's top-left corner. A
        /// virtual screen starting at (-1920,0) gives (-21920,-20000), so any window smaller than
        /// 20000 pixels placed there lies off every monitor.
        /// </summary>
        private static Point GetOffscreenLocation() {
            Rectangle rectangle = GetVirtualScreenBounds();
            return new Point(rectangle.Left - 20000, rectangle.Top - 20000);
        }

        /// <summary>
        /// Once the result has a positive size it is cached in bounds, and later calls return it
        /// without checking the screens again.
        /// </summary>
        private Rectangle GetWorkingArea() {
            if (bounds.Width > 0 && bounds.Height > 0) {
                return bounds;
            }
            Rectangle rectangle = new Rectangle(defaultLocation, defaultSize);
            Screen screen = FindContainingScreen(rectangle);
            bounds = GetScreenWorkingArea(screen);
            return bounds;
        }

        /// <summary>
        /// Screens are checked in this order: first one whose device name equals the saved Title,
        /// ignoring case; then one whose working area exactly equals the saved Bounds; then the
        /// screen holding e if e has a positive size; otherwise the primary screen.
        /// </summary>
        private Screen FindContainingScreen(Rectangle e) {
            if (!IsNullOrEmptyText(((WindowSettings)Binder).Title)) {
                Screen[] screens = (Screen[])GetAllScreens();
                for (int i = 0; i < screens.Length; i++) {
                    Screen screen = screens[i];
                    if (TextEquals(GetDeviceName(screen), ((WindowSettings)Binder).Title, StringComparison.OrdinalIgnoreCase)) {
                        return screen;
                    }
                }
            }
            if (((WindowSettings)Binder).Bounds.Width > 0 && ((WindowSettings)Binder).Bounds.Height > 0) {
                Screen[] candidates = (Screen[])GetAllScreens();
                for (int j = 0; j < candidates.Length; j++) {
                    Screen candidate = candidates[j];
                    Rectangle area = GetScreenWorkingArea(candidate);
                    if (area.Equals(((WindowSettings)Binder).Bounds)) {
                        return candidate;
                    }
                }
            }
            if (e.Width > 0 && e.Height > 0) {
                return (Screen)GetScreenFromRectangle(e);
            }
            return (Screen)GetPrimaryScreen();
        }

        private Rectangle ComputeCenteredBounds() {
            Rectangle area = GetWorkingArea();
            Size size = defaultSize;
            // A default size under 300x200 is replaced by 800x600, and either dimension is then
            // cut to fit the area. For example, 250x400 becomes 800x600 and stays that size in a
            // 1280x720 area.
            if (size.Width < 300 || size.Height < 200) {
                size = new Size(800, 600);
            }
            size.Width = MinOf(size.Width, area.Width);
            size.Height = MinOf(size.Height, area.Height);
            Rectangle rectangle = new Rectangle(defaultLocation, size);
            int marginX = MinOf(160, size.Width);
            int marginY = MinOf(80, size.Height);
            // The window is recentered unless at least marginX by marginY of it overlaps the area.
            // With area (0,0,1280,720), size 800x600 and location (-1000,50), Right is -200, which
            // is less than 160, so the new location is (240,60).
            if (rectangle.Right < area.Left + marginX || rectangle.Left > area.Right - marginX || rectangle.Bottom < area.Top + marginY || rectangle.Top > area.Bottom - marginY) {
                rectangle.Location = new Point(area.Left + MaxOf(0, (area.Width - size.Width) / 2), area.Top + MaxOf(0, (area.Height - size.Height) / 2));
            }
            return rectangle;
        }

        /// <summary>
        /// Does nothing while redraw is disallowed or a toggle is pending. Both branches hide the
        /// form and remove its border at the start location; the size is the inflated screen bounds
        /// when isClientSizeChanged is set, otherwise defaultSize.
        /// </summary>
        private void ApplyWindowState() {
            if (!AllowRedraw) {
                return;
            }
            if (isPending) {
                return;
            }
            Point location = GetStartLocation();
            if (isClientSizeChanged) {
                Rectangle area = GetWorkingArea();
                Screen screen = (Screen)GetScreenFromRectangle(area);
                Rectangle inflated = ComputeInflatedBounds(screen);
                SetOpacity(this, 0.0);
                SetFormWindowState(this, FormWindowState.Normal);
                SetBorderStyle(this, FormBorderStyle.None);
                TrySetBounds(new Rectangle(location, inflated.Size));
            } else {
                SetOpacity(this, 0.0);
                SetFormWindowState(this, FormWindowState.Normal);
                SetBorderStyle(this, FormBorderStyle.None);
                TrySetBounds(new Rectangle(location, defaultSize));
            }
            WriteLog((string)LookupString(200986));
        }

        /// <summary>
        /// isPending is set here, which blocks re-entry and ApplyWindowState. The form is made
        /// invisible with opacity 0 before any resizing, so the in-between bounds are not seen.
        /// </summary>
        private void ToggleMaximize() {
            if (!AllowRedraw) {
                return;
            }
            if (isPending) {
                return;
            }
            if (IsFormDisposed(this)) {
                return;
            }
            isPending = true;
            WriteLog((string)LookupString(201042));
            WriteLog(LookupString(201098));
            SetOpacity(this, 0.0);
            SuspendFormLayout(this);
            try {
                Rectangle area = GetWorkingArea();
                Screen screen = (Screen)GetScreenFromRectangle(area);
                Rectangle inflated = ComputeInflatedBounds(screen);
                SetFormBounds(this, inflated);
                if (isClientSizeChanged) {
                    SetBorderStyle(this, FormBorderStyle.None);
                    // The centered rectangle is stored and applied while the form is still Normal,
                    // before it is maximized. SetWindowPos then forces the inflated rectangle
                    // directly.
                    previousBounds = ComputeCenteredBounds();
                    TrySetBounds(previousBounds);
                    SetFormWindowState(this, FormWindowState.Maximized);
                    SetWindowPos(GetWindowHandle(this), IntPtr.Zero, inflated.X, inflated.Y, inflated.Width, inflated.Height, 548u);
                    ActivateHandle();
                    SetButtonImage(RightControl, AlternateState);
                    UpdateFullScreenButton();
                } else {
                    Rectangle centered = ComputeCenteredBounds();
                    SetFormWindowState(this, FormWindowState.Normal);
                    SetBorderStyle(this, FormBorderStyle.None);
                    TrySetBounds(centered);
                    previousBounds = centered;
                    SetButtonImage(RightControl, ActivateTag);
                    UpdateFullScreenButton();
                }
            } finally {
                // The finally block resumes layout even if a sizing call throws.
                ResumeFormLayout(this);
            }
            ShowForm(this, true);
            WriteLog((string)LookupString(201174));
            WriteLog(LookupString(201226));
            ScheduleUpdate();
        }

        /// <summary>
        /// isDeferred allows only one queued InitializeViews at a time, and a disposed form queues
        /// nothing. BeginInvoke runs the action later on the form's thread.
        /// </summary>
        private void ScheduleUpdate() {
            if (isDeferred) {
                return;
            }
            if (IsFormDisposed(this)) {
                return;
            }
            isDeferred = true;
            BeginInvokeAction(this, new Action(InitializeViews));
        }

        private void UpdateVisualState() {
            if (IsFormDisposed(this)) {
                return;
            }
            // Clearing isDeferred lets a later ScheduleUpdate queue work again; opacity is
            // restored before layout and the visibility check.
            isDeferred = false;
            SetOpacity(this, 1.0);
            UpdateLayout();
            WriteLog((string)LookupString(201312));
            WriteLog(LookupString(201358));
            EnsureVisible();
        }

        /// <summary>
        /// Acts only when isClosing is set and the form is not disposed, not minimized, visible and
        /// not transparent. When any check fails, isClosing stays set, so a later call can still
        /// run ApplyWindowState3.
        /// </summary>
        private void EnsureVisible() {
            if (!isClosing) {
                return;
            }
            if (IsFormDisposed(this)) {
                return;
            }
            if (IsFormMinimized(this)) {
                return;
            }
            if (!IsFormVisible(this)) {
                return;
            }
            if (GetFormOpacity(this) <= 0.0) {
                return;
            }
            isClosing = false;
            ApplyWindowState3();
        }
    }
}
