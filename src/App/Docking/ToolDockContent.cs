/*
 * Defines a dockable tool window that can dock only to the left or right edge, starts docked left,
 * and hides instead of closing. Both constructors run the same steps: bootstrapper calls, window
 * theming, building a single panel that fills the client area, then wrapping the form as themed.
 * Its name, title and font face come from numeric resource lookups.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Docking4;
using ControlTheming;
using Diagnostics2;
using Resources2;
using ScrollablePanels;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking
{
    public partial class ToolDockContent : DockContent
    {
        private IContainer components;
        /// <summary>
        /// Holds the panel built in InitializeComponent, typed as object, so callers must cast it.
        /// </summary>
        public object Body;

        public ToolDockContent()
        {
            Bootstrapper.agzk();
            cxm(this);
            ThemeApplier.ThemeFormWindow(this);
            InitializeComponent();
            ThemeApplier.WrapAsThemedForm(this);
        }

        public ToolDockContent(MainForm mainForm)
        {
            Bootstrapper.agzk();
            cxm(this);
            ThemeApplier.ThemeFormWindow(this);
            InitializeComponent();
            ThemeApplier.WrapAsThemedForm(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        internal static void cxm(object form)
        {
            Bootstrapper.EnsureInitialized();
        }

        /// <summary>
        /// Returns the lookup result as object, which InitializeComponent casts to string.
        /// </summary>
        internal static object GetResourceString(int id)
        {
            return ResourceStrings.agwv(id);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            FlickerFreePanel body = new FlickerFreePanel();
            Body = body;
            this.SuspendLayout();
            // 
            // Body
            // 
            body.AutoScroll = false;
            body.Dock = DockStyle.Fill;
            body.Location = new Point(0, 0);
            body.Name = (string)GetResourceString(117262);
            body.Size = new Size(593, 675);
            body.TabIndex = 0;
            // 
            // ToolDockContent
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(593, 675);
            this.Controls.Add(body);
            this.DockAreas = DockAreas.DockLeft | DockAreas.DockRight;
            this.Font = new Font((string)GetResourceString(117278), 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            this.FormBorderStyle = FormBorderStyle.None;
            this.HideOnClose = true;
            this.Name = (string)GetResourceString(117286);
            this.ShowHint = DockState.DockLeft;
            this.Text = (string)GetResourceString(117312);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
