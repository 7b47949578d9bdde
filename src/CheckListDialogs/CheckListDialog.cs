/*
 * Shows a list of codes with checkboxes, all checked at first, so the user can pick which messages
 * to delete. Each code is wrapped in a CheckItem that shows a readable description but keeps the
 * raw code. On OK, GetCheckedValues returns the checked codes. An OK close with nothing checked is
 * refused, and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Common;
using ControlTheming;
using Globalization2;
using Localization2;
using Palette;
using Ui.Fonts;

namespace CheckListDialogs
{
    /// <summary>
    /// Multi-select list.
    /// </summary>
    internal sealed class CheckListDialog : Form
    {
        public CheckListDialog(string title, IList<string> items)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ThemeApplier.ThemeFormWindow(this);
            UpdateStyles();

            Text = title;
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            ShowIcon        = false;
            ClientSize      = new Size(360, 330);
            BackColor       = ThemeColors.DarkGray42;
            ForeColor       = ThemeColors.Gray208;
            Font            = AppFonts.CreateRegularFont();

            var info = new Label
            {
                AutoSize = false,
                Text     = CultureHelper.SelectByLocale("check all messages to delete",
                    "Radioglif megjelölve mind a törléshez"),
                Location = new Point(16, 14),
                Size     = new Size(328, 28)
            };

            // With CheckOnClick, one click on a row toggles its box instead of first selecting the
            // row.
            m_list = new CheckedListBox
            {
                CheckOnClick    = true,
                Location        = new Point(16, 46),
                Size            = new Size(328, 226),
                BackColor       = ThemeColors.Gray44,
                ForeColor       = ThemeColors.Gray208,
                BorderStyle     = BorderStyle.FixedSingle
            };
            // Default is all checked.
            for (int i = 0; i < items.Count; i++) m_list.Items.Add(new CheckItem(items[i]), true);

            // Bottom-right OK / Cancel.
            var ok = new Button
            {
                Text         = CultureHelper.SelectByLocale("OK", "OK"),
                DialogResult = DialogResult.OK,
                Location     = new Point(188, 286),
                Size         = new Size(74, 28)
            };
            var cancel = new Button
            {
                Text         = CultureHelper.SelectByLocale("Cancel", "Mégsem"),
                DialogResult = DialogResult.Cancel,
                Location     = new Point(270, 286),
                Size         = new Size(74, 28)
            };
            Controls.Add(info);
            Controls.Add(m_list);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            // The themed wrapper is kept in a field and referenced again in OnShown.
            m_themed = ThemeApplier.WrapAsThemedForm(this);
        }

        /// <summary>
        /// Returns the raw codes, not the displayed descriptions, in list order. The type test
        /// skips anything that is not a CheckItem. The result is empty only when nothing is
        /// checked, which OnFormClosing prevents for an OK close.
        /// </summary>
        public IList<string> GetCheckedValues()
        {
            var result = new List<string>();
            for (int i = 0; i < m_list.CheckedItems.Count; i++)
            {
                if (m_list.CheckedItems[i] is CheckItem it) result.Add(it.Value);
            }
            return result;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Blocks an OK close while no box is checked and tells the user why. Cancel closes
            // normally.
            if (DialogResult == DialogResult.OK && m_list.CheckedItems.Count == 0)
            {
                e.Cancel = true;
                MessageDialogs.ShowMessage(
                    CultureHelper.SelectByLocale("Select at least one message to delete.",
                      "Legalább egy üzenetet ki kell jelölni."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information, true);
            }
            base.OnFormClosing(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            GC.KeepAlive(m_themed);
        }

        /// <summary>
        /// Pairs a code with its display text. The list box shows ToString, which asks
        /// MessageLookup for a description, while Value keeps the code for GetCheckedValues.
        /// </summary>
        private sealed class CheckItem
        {
            public CheckItem(string code)
            {
                Value = code;
            }
            public string Value { get; private set; }
            public override string ToString() => MessageLookup.Describe(Value);
        }

        private readonly CheckedListBox m_list;
        private readonly object         m_themed;
    }
}
