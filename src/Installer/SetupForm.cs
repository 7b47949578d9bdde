/*
 * Builds a small fixed-size dialog with a progress bar, a status label and two buttons, taking its
 * control names and texts from a resource string table by numeric id. The constructor runs the
 * start-up step, themes the window, builds the controls and then sets culture-resolved title and
 * button texts. The launch button starts a process from HelpTarget and closes the dialog, while
 * cancel only closes it.
 */
using ControlTheming;
using Diagnostics2;
using Localization;
using Resources2;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Installer
{
    public partial class SetupForm : Form
    {
        public object HelpTarget;
        private IContainer components;
        public object progressBar;
        public object statusLabel;
        public object launchButton;
        public object cancelButton;

        public SetupForm()
        {
            Bootstrapper.Run();
            PrepareForm(this);
            ThemeApplier.ThemeFormWindow(this);
            InitializeComponent();
            ThemeApplier.WrapAsThemedForm(this);
            // This runs last because launchButton and cancelButton stay null until
            // InitializeComponent assigns them, and its texts replace the captions set there.
            ApplyLocalizedTexts();
        }

        // The instance hook run before the window is styled: the start-up step must have run.
        private static void PrepareForm(Form form)
        {
            Bootstrapper.EnsureInitialized();
        }

        private static string ToText(object value)
        {
            return (string)CultureSettings.ResolveCultureName(value);
        }

        private static string LoadResourceString(int id)
        {
            return (string)ResourceStrings.GetString(id);
        }

        private void ApplyLocalizedTexts()
        {
            Text = ToText(LoadResourceString(117992));
            ((Control)launchButton).Text = ToText(LoadResourceString(118028));
            ((Control)cancelButton).Text = ToText(LoadResourceString(118064));
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            Close();
            Dispose();
        }

        private void OnLaunchClick(object sender, EventArgs e)
        {
            // HelpTarget must hold a string by now, since the cast throws on any other type.
            Process.Start((string)HelpTarget);
            Close();
            Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ProgressBar bar = new ProgressBar();
            progressBar = bar;
            Label label = new Label();
            statusLabel = label;
            Button launch = new Button();
            launchButton = launch;
            Button cancel = new Button();
            cancelButton = cancel;
            SuspendLayout();
            bar.Location = new Point(12, 12);
            bar.Name = LoadResourceString(118090);
            bar.Size = new Size(260, 36);
            bar.TabIndex = 0;
            label.AutoSize = true;
            label.Font = new Font(LoadResourceString(117278), 12f, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            label.Location = new Point(118, 54);
            label.Name = LoadResourceString(7672);
            label.Size = new Size(0, 16);
            label.TabIndex = 1;
            launch.Location = new Point(45, 77);
            launch.Name = LoadResourceString(7822);
            launch.Size = new Size(90, 28);
            launch.TabIndex = 2;
            launch.Text = LoadResourceString(118118);
            launch.UseVisualStyleBackColor = true;
            launch.Click += new EventHandler(OnLaunchClick);
            cancel.Location = new Point(150, 77);
            cancel.Name = LoadResourceString(7848);
            cancel.Size = new Size(91, 28);
            cancel.TabIndex = 3;
            cancel.Text = LoadResourceString(4310);
            cancel.UseVisualStyleBackColor = true;
            cancel.Click += new EventHandler(OnCancelClick);
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            ClientSize = new Size(284, 115);
            Controls.Add(cancel);
            Controls.Add(launch);
            Controls.Add(label);
            Controls.Add(bar);
            Font = new Font(LoadResourceString(117278), 9f, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = LoadResourceString(118144);
            Text = LoadResourceString(118170);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
