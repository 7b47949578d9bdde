/*
 * A dockable panel that shows either a property grid or a statistics view in the same area,
 * switching which one is visible and in front. SetModel and SelectItem send a non-null descriptor
 * to the statistics view and null to an empty grid. ApplyImage puts a wrapper for a 24-bit RGB
 * bitmap into the grid. The Write and Flush methods pass summary and detail lines to the
 * statistics view only while it is visible, so they do nothing while the grid is shown. HashCode
 * holds the hash of the last bitmap applied, so applying the same bitmap again does not rebuild
 * the grid.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.ComponentModel;
using App.Rendering;
using App.Ui2;
using ControlTheming;
using Localization;
using Reporting;
using Ui.Fonts;

namespace PropertyGridDocking
{
    public partial class PropertyGridPanel : DockContent
    {
        private PropertyGrid PropertyInspector;
        StatisticsView pixview;
        System.ComponentModel.Container components = null;
        /// <summary>
        /// Hash of the last bitmap passed to ApplyImage, reset to zero when ApplyImage gets null.
        /// </summary>
        int HashCode;

        public PropertyGridPanel()
        {
            PrepareWindow(this);
            ThemeApplier.ThemeFormWindow(this);
            // Creates PropertyInspector, so it must run before the font is set on the grid below.
            InitializeComponent();
            this.Text = Localize("WINDOWTITLE");
            ThemeApplier.WrapAsThemedForm(this);
            this.Font = AppFonts.CreateRegularFont();
            this.PropertyInspector.Font = AppFonts.CreateRegularFont();
            // Runs after InitializeComponent, so the hidden statistics view is added after the
            // grid and placed in front of it.
            InitStatisticsView();
        }

        private static void PrepareWindow(object form)
        {
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }

        private static string Localize(object key)
        {
            return (string)CultureSettings.ResolveCultureName(key);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitStatisticsView()
        {
            pixview = new StatisticsView();
            pixview.Visible = false;
            this.Controls.Add(pixview);
            pixview.BringToFront();
        }

        private void ShowPropertyGrid()
        {
            if (pixview != null)
                pixview.Visible = false;
            this.PropertyInspector.Visible = true;
            this.PropertyInspector.BringToFront();
        }

        private void ShowStatistics(ImageDescriptor e)
        {
            // Recreates the statistics view if it is missing, so PopulateInfo below always has a
            // target.
            if (pixview == null)
                InitStatisticsView();
            this.PropertyInspector.Visible = false;
            pixview.Visible = true;
            pixview.PopulateInfo(e);
            pixview.BringToFront();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyGridPanel));
            this.PropertyInspector = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();                  
            // 
            // PropertyInspector
            // 
            this.PropertyInspector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PropertyInspector.HelpVisible = false;
            this.PropertyInspector.LineColor = SystemColors.ScrollBar;
            this.PropertyInspector.Location = new System.Drawing.Point(0, 0);
            this.PropertyInspector.Name = "PropertyInspector";
            this.PropertyInspector.Size = new System.Drawing.Size(325, 274);
            this.PropertyInspector.TabIndex = 0;
            this.PropertyInspector.ToolbarVisible = false;
            // 
            // PropertyGridPanel
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(325, 274);
            this.Controls.Add(this.PropertyInspector);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            this.Font = AppFonts.CreateRegularFont();
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("helpform.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(331, 302);
            this.Name = "UsbImage";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
            this.ShowInTaskbar = false;
            this.Text = "Properties";
            this.ResumeLayout(false);

        }
        public void SetModel(ColorPanel e)
        {
            if (e == null)
            {
                this.PropertyInspector.SelectedObject = null;
                this.ShowPropertyGrid();
                return;
            }
            // The cast throws InvalidCastException when Model is not an ImageDescriptor; a null
            // Model goes to SelectItem's empty-grid branch.
            this.SelectItem((ImageDescriptor)e.Model);
        }
        public void SelectItem(ImageDescriptor e)
        {
            if (e == null)
            {
                this.PropertyInspector.SelectedObject = null;
                this.ShowPropertyGrid();
                return;
            }
            this.ShowStatistics(e);
        }
        public void WriteRecord(string szName, int nFlag, long nSize, double nPercent)
        {
            if (pixview == null)
                return;
            // Records are dropped while the grid is showing, so these calls are harmless whichever
            // view is active.
            if (!this.pixview.Visible)
                return;
            this.pixview.SetSummaryText(szName, nFlag, nSize, nPercent);
        }
        public void FlushRecords()
        {
            if (pixview == null)
                return;
            if (!this.pixview.Visible)
                return;
            this.pixview.ClearSummary();
        }
        public void WriteExtendedRecord(string szName, int nFlag, int nCount, long nSize, double nPercent)
        {
            if (pixview == null)
                return;
            if (!this.pixview.Visible)
                return;
            this.pixview.SetDetailText(szName, nFlag, nCount, nSize, nPercent);
        }

        public void ApplyImage(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                HashCode = 0;
                PropertyInspector.SelectedObject = null;
                ShowPropertyGrid();
                return;
            }
            if (HashCode == bitmap.GetHashCode())
                return;
            // The hash is stored before the format check, so repeating the same non-24-bit bitmap
            // also returns at the hash test without touching the grid.
            HashCode = bitmap.GetHashCode();
            if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                PropertyInspector.SelectedObject = null;
                ShowPropertyGrid();
                return;
            }
            // Captures the mouse and shows a wait cursor while the wrapper is built and every grid
            // item is expanded, then restores both.
            this.Capture = true;
            this.Cursor = Cursors.WaitCursor;
            ShowPropertyGrid();
            ImageHandle proxy = new ImageHandle(bitmap);
            PropertyInspector.SelectedObject = proxy;
            PropertyInspector.ExpandAllGridItems();
            this.Cursor = Cursors.Arrow;
            this.Capture = false;
        }
    }
}
