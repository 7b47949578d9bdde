/*
 * Prompts for one line of text, offering earlier saved texts both as a dropdown and as
 * autocomplete suggestions. The constructor builds a combo box that fills a panel and lays a
 * borderless text box over it, leaving only the combo's arrow uncovered. Picking a dropdown entry
 * or pressing Alt+Down in the text box connects the two controls. OnFormClosing refuses an OK
 * close while the text is blank, and EnteredText returns the trimmed text after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ComboBoxRendering;
using Common;
using ControlTheming;
using Globalization2;
using Palette;
using TextBoxControls;
using Ui.Fonts;

namespace AutoCompleteDialogs
{
    /// <summary>
    /// Single-line text prompt with a dropdown of saved texts.
    /// </summary>
    internal sealed class TextEntryDialog : Form
    {
        public TextEntryDialog(string initialText, IList<string> savedTexts)
        {
            // Style flags are set and the window is themed before UpdateStyles, so the
            // double-buffered painting takes effect once for the themed window.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            ThemeApplier.ThemeFormWindow(this);
            UpdateStyles();

            Text            = CultureHelper.SelectByLocale("Save message", "Üzenet mentése");
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            ShowIcon        = false;
            ClientSize      = new Size(380, 142);
            BackColor       = ThemeColors.DarkGray42;
            ForeColor       = ThemeColors.Gray208;
            Font            = AppFonts.CreateRegularFont();

            var lbl = new Label
            {
                Text     = CultureHelper.SelectByLocale("Text to send (one line):", "Küldendő szöveg (egy sor):"),
                Location = new Point(16, 16),
                Size     = new Size(348, 22)
            };

            var txtPanel = new Panel
            {
                Location    = new Point(16, 42),
                Size        = new Size(348, 22),
                Margin      = Padding.Empty,
                Padding     = Padding.Empty,
                BackColor   = ThemeColors.Gray44
            };
            // The combo fills the whole panel but sits behind the text box, so only its dropdown
            // arrow stays visible and clickable.
            m_combo = new OwnerDrawComboBox
            {
                Dock              = DockStyle.Fill
            };
            m_txt = new StyledTextBox
            {
                BorderStyle  = BorderStyle.None,
                Location     = new Point(4, 3),
                Size         = new Size(txtPanel.Width - SystemInformation.HorizontalScrollBarArrowWidth - 8, 17),
                Anchor       = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor    = ThemeColors.Gray44,
                ForeColor    = ThemeColors.Gray208,
                Font         = AppFonts.CreateRegularFont(),
                AutoCompleteMode   = AutoCompleteMode.SuggestAppend,
                AutoCompleteSource = AutoCompleteSource.CustomSource
            };
            var source   = new AutoCompleteStringCollection();
            // A null list is allowed and gives an empty dropdown. Blank or whitespace-only entries
            // are skipped, and each kept entry goes into both the dropdown and the autocomplete
            // source so they offer the same set. Duplicates are kept.
            if (savedTexts != null)
            {
                for (int i = 0; i < savedTexts.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(savedTexts[i]))
                    {
                        m_combo.Items.Add(savedTexts[i]);
                        source.Add(savedTexts[i]);
                    }
                }
            }
            m_txt.AutoCompleteCustomSource = source;
            m_txt.Text = initialText ?? string.Empty;

            // Only a user's pick commits a selection. The chosen text is copied into the text box
            // and fully selected, so typing replaces it at once.
            m_combo.SelectionChangeCommitted += (s, e) =>
            {
                if (m_combo.SelectedItem != null)
                {
                    m_txt.Text = m_combo.SelectedItem.ToString();
                    m_txt.Focus();
                    m_txt.SelectAll();
                }
            };

            // Alt+Down in the text field opens the dropdown.
            m_txt.KeyDown += (s, e) =>
            {
                if (e.Alt && e.KeyCode == Keys.Down)
                {
                    m_combo.DroppedDown = true;
                    // Marking the key handled stops the text box from processing Alt+Down itself
                    // after the list has opened.
                    e.Handled = true;
                }
            };

            txtPanel.Controls.Add(m_combo);
            txtPanel.Controls.Add(m_txt);
            // Brought to the front after both are added, so the text box covers the combo and not
            // the reverse.
            m_txt.BringToFront();

            var ok = new Button
            {
                Text         = CultureHelper.SelectByLocale("OK", "OK"),
                DialogResult = DialogResult.OK,
                Location     = new Point(208, 94),
                Size         = new Size(74, 28)
            };
            var cancel = new Button
            {
                Text         = CultureHelper.SelectByLocale("Cancel", "Mégsem"),
                DialogResult = DialogResult.Cancel,
                Location     = new Point(290, 94),
                Size         = new Size(74, 28)
            };

            Controls.Add(lbl);
            Controls.Add(txtPanel);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            // The returned wrapper is held in m_themed for the form's lifetime.
            m_themed = ThemeApplier.WrapAsThemedForm(this);

            // Nice-to-have: select all on first shown so the user can just start typing.
            Shown += (s, e) => { m_txt.Focus(); m_txt.SelectAll(); };
        }

        /// <summary>
        /// Leading and trailing spaces are removed, so "  hi " gives "hi".
        /// </summary>
        public string EnteredText() => m_txt.Text.Trim();

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // An OK close with blank text is cancelled and the dialog stays open with a notice.
            // Cancel and the close box are always allowed.
            if (DialogResult == DialogResult.OK && m_txt.Text.Trim().Length == 0)
            {
                e.Cancel = true;
                MessageDialogs.ShowMessage(
                    CultureHelper.SelectByLocale("Text cannot be empty.", "A szöveg nem lehet üres."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information, true);
            }
            base.OnFormClosing(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Refers to the wrapper here so it stays reachable at least until the form has been
            // shown.
            GC.KeepAlive(m_themed);
        }

        private readonly OwnerDrawComboBox m_combo;
        private readonly StyledTextBox     m_txt;
        private readonly object            m_themed;
    }
}
