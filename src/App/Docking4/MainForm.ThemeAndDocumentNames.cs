/*
 * Creates and names image documents in the dock panel, lets the user pick an open image, saves
 * window and panel state into the settings, and applies toolstrip themes and dark window frames.
 * New documents go through CreateDocument, which names the document, calls SaveDocument, shows the
 * document with AddPage as its callback and then adds it to the recent list. Cloned documents get
 * a free name from ResolveDocumentName, which tests each candidate name with
 * ContainsDocumentNamed. Settings are read and written through Binder cast to WindowSettings.
 * SaveLayoutState fills Binder from the live panels and the window, then persists the settings and
 * the dock layout.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Common2;
using Hosting;
using ImageFilters2;
using App.Docking3;
using App.Docking5;
using SelectionDialogs;
using Settings;

namespace App.Docking4
{
    /// <summary>
    /// Summary description for MainForm.
    /// </summary>
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Restyles three tool strips through the extender held in cachedSlot28, with the same
        /// version and theme for each, and only then reapplies the color scheme and the control
        /// colors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyVisualStudioTheme(VisualStudioToolStripExtender.VsVersion version, ThemeBase theme)
        {
            ((VisualStudioToolStripExtender)this.cachedSlot28).SetStyle((ToolStrip)this.ContentPanel, version, theme);
            ((VisualStudioToolStripExtender)this.cachedSlot28).SetStyle((ToolStrip)this.BottomToolStrip, version, theme);
            ((VisualStudioToolStripExtender)this.cachedSlot28).SetStyle((ToolStrip)this.ContentHost, version, theme);
            this.ApplyColorScheme();
            this.ApplyColorsToControls();
        }

        /// <summary>
        /// Reads the setting from Binder on every call, so a change made to the settings shows up
        /// on the next read.
        /// </summary>
        public bool CreateNewDocumentOnChange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ((WindowSettings)this.Binder).CreateNewDocumentOnChange;
            }
        }

        public bool RememberOnChange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ((WindowSettings)this.Binder).RememberOnChange;
            }
        }

        /// <summary>
        /// Advances pendingIndex before building the name, so the first call made with the counter
        /// at 0 names the document with the prefix string followed by 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NewDocument(Bitmap image)
        {
            ++this.pendingIndex;
            return this.CreateDocument(image, GetString(209394) + this.pendingIndex.ToString());
        }

        /// <summary>
        /// Unlike NewDocument, this path does not touch pendingIndex; the name comes from
        /// ResolveDocumentName, which finds a name no open document already uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NewClonedDocument(Bitmap image, string name)
        {
            return this.CreateDocument(image, this.ResolveDocumentName(name));
        }

        /// <summary>
        /// Returns true on every path that completes. When the name is null or empty, it falls back
        /// to the prefix string plus the current pendingIndex, without advancing the counter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreateDocument(Bitmap image, string name)
        {
            ImageDockContent document = new ImageDockContent(image, (IDockHost)this, this);
            this.SetDocumentName(document, string.IsNullOrEmpty(name) ? GetString(209394) + this.pendingIndex.ToString() : name);
            this.SaveDocument();
            // AddPage is handed over as a callback to run with the new document, not called here
            // directly.
            this.ShowDocumentWithCallback(document, new Action<ImageDockContent>(this.AddPage));
            // Like a document opened from a file, the new one joins the recent list the layouts use.
            this.ToggleItemSelection(document);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ResolveDocumentName(string name)
        {
            // A null or empty name is replaced by a default string, and the base is normalized
            // before any suffix is added.
            string baseName = string.IsNullOrEmpty(name) ? GetString(183300) : name;
            baseName = this.NormalizeDocumentName(baseName);
            // Tries the base plus the suffix string first, then that text plus 2, plus 3, and so
            // on, and returns the first candidate that no open document uses as its caption.
            for (int i = 1; i < int.MaxValue; i++)
            {
                string candidate = baseName + GetString(209410) + (i == 1 ? string.Empty : i.ToString());
                if (!this.ContainsDocumentNamed(candidate))
                    return candidate;
            }
            // This point is reached only if the loop finds no free candidate; the unnumbered
            // candidate is then returned even though a document already uses it.
            return baseName + GetString(209410);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ParseDocumentName(object value)
        {
            // A null value, or one whose text is empty, yields the default name.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return GetString(183300);
            // If the case-insensitive pattern does not match, or its first group is empty, the
            // whole text is returned unchanged, so this method never returns null.
            Match match = Regex.Match(value.ToString(), GetString(209426), RegexOptions.IgnoreCase);
            if (!match.Success)
                return value.ToString();
            string result = match.Groups[1].Value;
            if (string.IsNullOrEmpty(result))
                return value.ToString();
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ContainsDocumentNamed(string name)
        {
            // An empty entry never counts as taken, and neither does any name when the dock panel
            // is missing.
            if (IsEmptyEntry(name))
                return false;
            if (this.dockPanel == null)
                return false;
            foreach (IDockContent content in ((DockPanel)this.dockPanel).Documents)
            {
                ImageDockContent document = content as ImageDockContent;
                if (document == null)
                    continue;
                // Only image documents are checked, and captions are compared ordinally with case
                // ignored, so a name that differs only in case counts as a clash.
                if (string.Equals(GetCaptionText(document), name, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bitmap GetImage(object exclude, string caption, Size size, PixelFormat format)
        {
            // names and images are filled in step with each other, so the index selected in the
            // picker is also the position of the image in the images list.
            ArrayList names = new ArrayList();
            ArrayList images = new ArrayList();
            foreach (IDockContent item in ((DockPanel)this.dockPanel).Documents)
            {
                DockContent content = (DockContent)item;
                // Leaves out the caller's own document, any content that is not an image document,
                // and images whose pixel format differs from the one requested.
                if ((object)content == exclude)
                    continue;
                if (!(content is ImageDockContent))
                    continue;
                Bitmap image = this.GetContentImage((ImageDockContent)content);
                if (image.PixelFormat != format)
                    continue;
                // A width of -1 turns off the size filter entirely, whatever the height is;
                // otherwise both dimensions must match, so a 640x480 image is dropped for a Size
                // of 640x400.
                if (size.Width != -1 && (image.Width != size.Width || image.Height != size.Height))
                    continue;
                names.Add(GetCaptionText(content));
                images.Add(image);
            }
            ItemPickerForm picker = new ItemPickerForm();
            this.SetPickerTitle(picker, caption);
            this.SetPickerItems(picker, names);
            // Returns null when the dialog is not confirmed with OK or when nothing is selected.
            if (picker.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return (Bitmap)null;
            if (GetSelectedIndex(picker) == -1)
                return (Bitmap)null;
            return (Bitmap)images[GetSelectedIndex(picker)];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveLayoutState(object sender, CancelEventArgs e)
        {
            bool coversScreen;
            Rectangle bounds;
            Screen screen;
            FilterPanel.DecodeRequest filterState;
            AnimatedImagePanel.DeviceState deviceState;

            // Clears the old layout state first. Each panel below is read only if it exists and
            // has not been disposed.
            this.ClearLayoutState();
            if (this.activeSession != null && !IsObjectDisposed(this.activeSession))
            {
                this.CommitSession(this.activeSession);
                // When hasSavedState is set, the filter state taken from the active session is
                // passed by ref to CopyCoreState with pendingPart before it is stored.
                filterState = ImageCodec.CopyState(((FilterPanel)this.activeSession).State, true);
                if (this.hasSavedState)
                    WindowSettings.CopyCoreState(this.pendingPart, ref filterState);
                ((WindowSettings)this.Binder).FilterState = filterState;
            }
            if (this.currentRecord != null && !IsObjectDisposed(this.currentRecord))
            {
                this.CommitRecord(this.currentRecord);
                // The device state works the same way: when isBusy is set, it goes through
                // CopyExtendedState with fallbackField before it is stored.
                deviceState = ((AnimatedImagePanel)this.currentRecord).Device;
                if (this.isBusy)
                    WindowSettings.CopyExtendedState(this.fallbackField, ref deviceState);
                ((WindowSettings)this.Binder).PanelState = deviceState;
            }

            // If the window covers the screen or resizing is allowed, the computed start bounds
            // are saved instead of the current window bounds.
            coversScreen = this.allowResize || this.IsCoveringScreen();
            bounds = coversScreen ? this.ComputeStartBounds() : this.GetWindowBounds();
            // Below a 300x200 minimum, for example 250x400, the default location and size are used
            // instead; if those are also too small, the bounds of the form itself are used.
            if (bounds.Width < 300 || bounds.Height < 200)
                bounds = new Rectangle(this.defaultLocation, this.defaultSize);
            if (bounds.Width < 300 || bounds.Height < 200)
                bounds = this.GetFormBounds(this);
            // previousBounds is updated only for normal-sized windows, so a full-screen save does
            // not overwrite it.
            if (!coversScreen)
                this.previousBounds = bounds;
            // The screen is chosen from the bounds being saved, and its device name and working
            // area are stored along with them.
            screen = Screen.FromRectangle(bounds);

            ((WindowSettings)this.Binder).Location = bounds.Location;
            ((WindowSettings)this.Binder).WindowSize = bounds.Size;
            ((WindowSettings)this.Binder).IsEnabled = coversScreen;
            ((WindowSettings)this.Binder).Title = GetDeviceName(screen);
            ((WindowSettings)this.Binder).Bounds = GetScreenWorkingArea(screen);

            if (this.pendingContent != null && !IsObjectDisposed(this.pendingContent))
            {
                ((WindowSettings)this.Binder).MaxRetries = this.ReadMaxRetries(this.pendingContent);
                ((WindowSettings)this.Binder).BaseDelay = this.ReadBaseDelay(this.pendingContent);
                ((WindowSettings)this.Binder).SecondaryDelay = this.ReadSecondaryDelay(this.pendingContent);
                ((WindowSettings)this.Binder).TertiaryDelay = this.ReadTertiaryDelay(this.pendingContent);
                ((WindowSettings)this.Binder).AspectRatio = this.ReadAspectRatio(this.pendingContent);
                ((WindowSettings)this.Binder).IsEnhanced = this.ReadIsEnhanced(this.pendingContent);
                ((WindowSettings)this.Binder).CaptionText = this.ReadCaptionText(this.pendingContent);
                ((WindowSettings)this.Binder).LabelText = ReadLabelText(this.pendingContent);
                ((WindowSettings)this.Binder).HeaderText = this.ReadHeaderText(this.pendingContent);
            }
            // The preview pane's two states are the ones restored into it at start (SetCaptionFormat).
            if (this.activeContent != null && !IsObjectDisposed(this.activeContent))
            {
                ((WindowSettings)this.Binder).FooterText = this.ReadFooterText(this.activeContent);
                ((WindowSettings)this.Binder).PrefixText = this.ReadPrefixText(this.activeContent);
            }
            // These two calls run last so that everything above has already been written into
            // Binder when the settings are saved; the dock layout is saved after the settings.
            this.SaveSettings(this.Binder, CachedText);
            this.SaveDockLayout(this.dockPanel, CachedHint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool UseImmersiveDarkMode(IntPtr handle, bool enabled)
        {
            int value = enabled ? 1 : 0;
            // Passes a 4-byte int of 1 or 0 to DWM; an HRESULT of zero or more means success, so
            // any failure code returns false.
            return MainForm.DwmSetWindowAttribute(handle, DwmAttribute.UseImmersiveDarkMode, ref value, 4) >= 0;
        }
    }
}
