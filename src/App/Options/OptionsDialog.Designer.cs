using System;

namespace App.Options
{
    public partial class OptionsDialog : System.Windows.Forms.Form
    {
        private object components;
        public object OptionOne;
        private object optionsGroup;
        public object OptionTwo;
        public object OptionThree;
        private object okButton;
        public object InfoLabel;

        public OptionsDialog()
        {
            PrepareAssets();
            AttachWindow(this);
            ReleaseObject(this);
            InitializeComponent();
            AcquireObject(this);
            ApplyLocalizedText();
        }

        private static string Localize(object value)
        {
            return (string)LookupValue(value);
        }

        private void ApplyLocalizedText()
        {
            SetControlText(this, ToDisplayText(LoadResource(119980)));
            SetControlText(this.optionsGroup, ToDisplayText(LoadResource(120024)));
            SetControlText(this.OptionTwo, ToDisplayText(LoadResource(120064)));
            SetControlText(this.okButton, ToDisplayText(LoadResource(7600)));
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OptionOne = new System.Windows.Forms.RadioButton();
            this.optionsGroup = new System.Windows.Forms.GroupBox();
            this.OptionTwo = new System.Windows.Forms.RadioButton();
            this.OptionThree = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.InfoLabel = new System.Windows.Forms.Label();
            SuspendControlLayout(this.optionsGroup);
            SuspendFormLayout(this);
            // 
            // OptionOne
            // 
            SetAutoSize(this.OptionOne, true);
            SetChecked(this.OptionOne, true);
            SetLocation(this.OptionOne, new System.Drawing.Point(20, 20));
            SetControlName(this.OptionOne, LoadResource(120104));
            SetSize(this.OptionOne, new System.Drawing.Size(35, 16));
            SetTabIndex(this.OptionOne, 0);
            SetRadioTabStop(this.OptionOne, true);
            SetControlText(this.OptionOne, LoadResource(120132));
            SetUseVisualStyleBackColor(this.OptionOne, true);
            // 
            // optionsGroup
            // 
            AddControl(GetControlCollection(this.optionsGroup), this.OptionTwo);
            AddControl(GetControlCollection(this.optionsGroup), this.OptionThree);
            AddControl(GetControlCollection(this.optionsGroup), this.OptionOne);
            SetLocation(this.optionsGroup, new System.Drawing.Point(22, 50));
            SetControlName(this.optionsGroup, LoadResource(120140));
            SetSize(this.optionsGroup, new System.Drawing.Size(182, 100));
            SetTabIndex(this.optionsGroup, 1);
            SetGroupTabStop(this.optionsGroup, false);
            SetControlText(this.optionsGroup, LoadResource(120162));
            // 
            // OptionTwo
            // 
            SetAutoSize(this.OptionTwo, true);
            SetLocation(this.OptionTwo, new System.Drawing.Point(20, 68));
            SetControlName(this.OptionTwo, LoadResource(120206));
            SetSize(this.OptionTwo, new System.Drawing.Size(83, 16));
            SetTabIndex(this.OptionTwo, 2);
            SetControlText(this.OptionTwo, LoadResource(120234));
            SetUseVisualStyleBackColor(this.OptionTwo, true);
            // 
            // OptionThree
            // 
            SetAutoSize(this.OptionThree, true);
            SetLocation(this.OptionThree, new System.Drawing.Point(20, 44));
            SetControlName(this.OptionThree, LoadResource(120258));
            SetSize(this.OptionThree, new System.Drawing.Size(41, 16));
            SetTabIndex(this.OptionThree, 1);
            SetControlText(this.OptionThree, LoadResource(120286));
            SetUseVisualStyleBackColor(this.OptionThree, true);
            // 
            // okButton
            // 
            SetDialogResult(this.okButton, System.Windows.Forms.DialogResult.OK);
            SetLocation(this.okButton, new System.Drawing.Point(76, 156));
            SetControlName(this.okButton, LoadResource(7822));
            SetSize(this.okButton, new System.Drawing.Size(75, 23));
            SetTabIndex(this.okButton, 2);
            SetControlText(this.okButton, LoadResource(7840));
            SetUseVisualStyleBackColor(this.okButton, true);
            // 
            // InfoLabel
            // 
            SetAutoSize(this.InfoLabel, true);
            SetLocation(this.InfoLabel, new System.Drawing.Point(29, 18));
            SetControlName(this.InfoLabel, LoadResource(7672));
            SetSize(this.InfoLabel, new System.Drawing.Size(41, 12));
            SetTabIndex(this.InfoLabel, 3);
            SetControlText(this.InfoLabel, LoadResource(7672));
            // 
            // OptionsDialog
            // 
            SetAutoScaleDimensions(this, new System.Drawing.SizeF(6f, 12f));
            SetAutoScaleMode(this, System.Windows.Forms.AutoScaleMode.Font);
            SetClientSize(this, new System.Drawing.Size(233, 191));
            AddControl(GetFormControls(this), this.InfoLabel);
            AddControl(GetFormControls(this), this.okButton);
            AddControl(GetFormControls(this), this.optionsGroup);
            SetFormName(this, LoadResource(120296));
            SetControlText(this, LoadResource(120320));
            ResumeControlLayout(this.optionsGroup, false);
            PerformControlLayout(this.optionsGroup);
            ResumeFormLayout(this, false);
            PerformFormLayout(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                DisposeObject(this.components);
            }
            base.Dispose(disposing);
        }

        internal static object LookupValue(object value)
        {
            return global::Localization.CultureSettings.ResolveCultureName(value);
        }

        internal static void PrepareAssets()
        {
            global::Diagnostics2.Bootstrapper.agzk();
        }

        internal static void ReleaseObject(object form)
        {
            global::ControlTheming.ThemeApplier.ThemeFormWindow(form);
        }

        internal static object AcquireObject(object form)
        {
            return global::ControlTheming.ThemeApplier.WrapAsThemedForm(form);
        }

        internal static object LoadResource(int id)
        {
            return global::Resources2.ResourceStrings.agwv(id);
        }

        internal static object ToDisplayText(object value)
        {
            return Localize(value);
        }

        internal static void SetControlText(object control, object text)
        {
            ((System.Windows.Forms.Control)control).Text = (string)text;
        }

        internal static void DisposeObject(object value)
        {
            ((System.IDisposable)value).Dispose();
        }

        internal static void SuspendControlLayout(object control)
        {
            ((System.Windows.Forms.Control)control).SuspendLayout();
        }

        internal static void SuspendFormLayout(object form)
        {
            ((System.Windows.Forms.Control)form).SuspendLayout();
        }

        internal static void SetAutoSize(object control, bool value)
        {
            ((System.Windows.Forms.Control)control).AutoSize = value;
        }

        internal static void SetChecked(object radio, bool value)
        {
            ((System.Windows.Forms.RadioButton)radio).Checked = value;
        }

        internal static void SetLocation(object control, System.Drawing.Point location)
        {
            ((System.Windows.Forms.Control)control).Location = location;
        }

        internal static void SetControlName(object control, object name)
        {
            ((System.Windows.Forms.Control)control).Name = (string)name;
        }

        internal static void SetSize(object control, System.Drawing.Size size)
        {
            ((System.Windows.Forms.Control)control).Size = size;
        }

        internal static void SetTabIndex(object control, int index)
        {
            ((System.Windows.Forms.Control)control).TabIndex = index;
        }

        internal static void SetRadioTabStop(object radio, bool value)
        {
            ((System.Windows.Forms.RadioButton)radio).TabStop = value;
        }

        internal static void SetUseVisualStyleBackColor(object button, bool value)
        {
            ((System.Windows.Forms.ButtonBase)button).UseVisualStyleBackColor = value;
        }

        internal static object GetControlCollection(object control)
        {
            return ((System.Windows.Forms.Control)control).Controls;
        }

        internal static void AddControl(object collection, object control)
        {
            ((System.Windows.Forms.Control.ControlCollection)collection).Add((System.Windows.Forms.Control)control);
        }

        internal static void SetGroupTabStop(object group, bool value)
        {
            ((System.Windows.Forms.GroupBox)group).TabStop = value;
        }

        internal static void SetDialogResult(object button, System.Windows.Forms.DialogResult result)
        {
            ((System.Windows.Forms.Button)button).DialogResult = result;
        }

        internal static void SetAutoScaleDimensions(object container, System.Drawing.SizeF dimensions)
        {
            ((System.Windows.Forms.ContainerControl)container).AutoScaleDimensions = dimensions;
        }

        internal static void SetAutoScaleMode(object container, System.Windows.Forms.AutoScaleMode mode)
        {
            ((System.Windows.Forms.ContainerControl)container).AutoScaleMode = mode;
        }

        internal static void SetClientSize(object form, System.Drawing.Size size)
        {
            ((System.Windows.Forms.Form)form).ClientSize = size;
        }

        internal static object GetFormControls(object form)
        {
            return ((System.Windows.Forms.Control)form).Controls;
        }

        internal static void SetFormName(object form, object name)
        {
            ((System.Windows.Forms.Control)form).Name = (string)name;
        }

        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((System.Windows.Forms.Control)control).ResumeLayout(performLayout);
        }

        internal static void PerformControlLayout(object control)
        {
            ((System.Windows.Forms.Control)control).PerformLayout();
        }

        internal static void ResumeFormLayout(object form, bool performLayout)
        {
            ((System.Windows.Forms.Control)form).ResumeLayout(performLayout);
        }

        internal static void PerformFormLayout(object form)
        {
            ((System.Windows.Forms.Control)form).PerformLayout();
        }

        internal static void AttachWindow(object control)
        {
            Diagnostics2.Bootstrapper.agzk();
        }
    }
}
