using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using PixelScope;
using PixelScope.Serialization;
using ProfileManagement;
using RawProfileEditor;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.DefaultProfile
{
    /// <summary>
    /// The default profile and the decode-settings apply of the profile strip (Ctrl+J), on raw RGGB
    /// documents opened by the main window through its raw-open dialog (two 8x6 frames each).
    /// </summary>
    [Collection("UI")]
    public class DefaultProfileTests : IDisposable
    {
        private readonly List<string> files = new List<string>();
        private readonly List<string> messages = new List<string>();
        private readonly List<string> answered = new List<string>();
        private readonly ProfileManager profiles = new ProfileManager();
        private readonly MainForm form;
        private readonly ImageDockContent document;
        private readonly ProfileEditor strip;
        private Func<Form, bool> nextDialog;

        public DefaultProfileTests()
        {
            profiles.DeleteCurrentProfile();
            form = Open(messages, dialog =>
            {
                FilterPanel raw = dialog as FilterPanel;
                if (raw == null)
                    return nextDialog != null && nextDialog(dialog) || AnswerYes(dialog);
                FillRawDialog(raw, 8, 6);
                return true;
            });
            document = OpenMosaic();
            Key(form, Keys.Control | Keys.J, 300);
            strip = Field<ProfileEditor>(form.ActiveContent, "profileEditor");
        }

        public void Dispose()
        {
            Close(form);
            files.ForEach(File.Delete);
            profiles.DeleteCurrentProfile();
        }

        /// <summary>A Yes/No message box (a plain form) answered Yes; its title and text kept.</summary>
        private bool AnswerYes(Form dialog)
        {
            Button no = dialog.CancelButton as Button;
            if (dialog.GetType() != typeof(Form) || no == null || no.DialogResult != DialogResult.No)
                return false;
            answered.Add(dialog.Text + ": " + string.Join(" ", dialog.Controls.OfType<Label>().Select(l => l.Text)));
            dialog.AcceptButton.PerformClick();
            return true;
        }

        private ImageDockContent OpenMosaic()
        {
            string path = Path.Combine(Path.GetTempPath(), "p16j-" + Guid.NewGuid().ToString("N") + ".raw");
            files.Add(path);
            WriteMosaic(path, 1);
            OpenFiles(form, path);
            return Documents(form).Single(d => !d.Equals(document));
        }

        private static string S(int id)
        {
            return Resources2.ResourceStrings.agwv(id);
        }

        [Fact]
        public void SaveDefaultStoresTheDocumentsSettingsThatAnotherDocumentTakesAndClearDefaultDeletesThem()
        {
            string title = Globalization2.CultureHelper.SelectByLocale(S(142792), S(142826));
            ContextMenuStrip menu = Field<ContextMenuStrip>(strip, "profileMenu");
            int shown = messages.Count;
            // White balance Auto gives this document red 0.5 and blue 2 (1024 is 1).
            Call(Tests.ProfileStrip.ProfileStripTests.All(Field<EditorPanel>(form.ActiveContent, "editor")).OfType<Controls2.CheckToggleButton>()
                .Single(b => Equals(b.Tag, Controls2.CheckToggleButton.OwnerHost.Auto)), "OnClick", EventArgs.Empty);
            Pump(600);
            menu.Items[1].PerformClick();
            Pump();
            // No default yet: no prompt; the file holds the document's sections under the default's name.
            Assert.Empty(answered);
            PixelScopeParameterProfile stored = ProfileSerializer.LoadProfile(profiles.CurrentProfilePath());
            Assert.Equal(title, stored.name);
            Assert.Equal(new[] { S(128196), S(128272), S(128314), S(128344), S(128386) }, stored.includedSections);
            Assert.Equal(8, stored.rawDecode.width);
            Assert.Equal(6, stored.rawDecode.height);
            Assert.Equal(0.5, stored.whiteBalance.red);
            Assert.Equal(dk.LoadMode.Default, document.previewLayer.GetMode());
            Assert.Equal(1, Field<ComboBox>(strip, "comboBox").SelectedIndex);

            // Saving again asks first (answered Yes).
            menu.Items[1].PerformClick();
            Pump();
            Assert.Single(answered);
            Assert.StartsWith(title + ":", answered[0]);

            // A new document starts from its own settings; picking Default applies the stored gains.
            ImageDockContent other = OpenMosaic();
            Pump();
            Assert.Equal(dk.LoadMode.Document, other.previewLayer.GetMode());
            Assert.Null(other.Options.ColorMatrix);
            Field<ComboBox>(strip, "comboBox").SelectedIndex = 1;
            Call(strip, "OnSelectionCommitted", null, EventArgs.Empty);
            Pump(600);
            Assert.Equal(dk.LoadMode.Default, other.previewLayer.GetMode());
            Assert.Equal(new ushort[] { 512, 1024, 1024, 2048 }, other.Options.ColorMatrix);

            // Clear default (enabled while the file exists) asks, deletes the file, and the
            // document that showed it keeps its values as its own profile.
            Call(strip, "OnProfileMenuOpening", null, new System.ComponentModel.CancelEventArgs());
            Assert.True(Field<ToolStripMenuItem>(strip, "clearDefaultMenuItem").Enabled);
            menu.Items[2].PerformClick();
            Pump();
            Assert.Equal(2, answered.Count);
            Assert.False(File.Exists(profiles.CurrentProfilePath()));
            Assert.Equal(dk.LoadMode.Custom, other.previewLayer.GetMode());
            Assert.Equal(shown, messages.Count);
        }
    
        [Fact]
        public void ApplyWithDecodeSettingsListsTheDifferencesAndDecodesTheDefaultsSize()
        {
            Field<ContextMenuStrip>(strip, "profileMenu").Items[1].PerformClick();
            Pump();
            // The size guess decodes the document again at 12x8 (the first size it offers).
            nextDialog = dialog =>
            {
                ResolutionPicker.ResolutionDialog sizes = dialog as ResolutionPicker.ResolutionDialog;
                if (sizes == null)
                    return false;
                DataGridView grid = Field<DataGridView>(sizes, "modeGrid");
                grid.CurrentCell = grid.Rows[0].Cells[0];
                sizes.AcceptButton.PerformClick();
                return true;
            };
            Call(Field<Button>(Field<App.Controls2.LabeledNumericField>(Field<EditorPanel>(form.ActiveContent, "editor"), "StatusLabel"), "nodeUpDownEx"), "OnClick", EventArgs.Empty);
            Pump(600);
            Assert.Equal(new Size(12, 8), document.ImageSnapshot.Size);

            // With the Default item picked, the item menu offers the apply; the box lists only
            // width and height (current, then stored), and Yes decodes the document at 8x6.
            Field<ComboBox>(strip, "comboBox").SelectedIndex = 1;
            Call(strip, "OnItemMenuOpening", null, new System.ComponentModel.CancelEventArgs());
            ToolStripMenuItem apply = Field<ToolStripMenuItem>(strip, "applyWithDecodeMenuItem");
            Assert.True(apply.Enabled);
            apply.PerformClick();
            Pump(600);
            Assert.Single(answered);
            Assert.Equal(S(144050) + ": " + S(143778) + S(143588)
                + S(143300) + S(123126) + "12" + S(144104) + "8" + Environment.NewLine
                + S(143322) + S(123126) + "8" + S(144104) + "6" + Environment.NewLine, answered[0]);
            Assert.Equal(8, document.Options.RawHeight);
            Assert.Equal(6, document.Options.TopMargin);
            Assert.Equal(new Size(8, 6), document.ImageSnapshot.Size);
            Assert.Equal(dk.LoadMode.Default, document.previewLayer.GetMode());
        }
    }
}
