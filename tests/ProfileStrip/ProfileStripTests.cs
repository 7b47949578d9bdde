using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Docking3;
using App.Docking4;
using App.Editing;
using ImageFilters2;
using PixelScope;
using RawProfileEditor;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.ProfileStrip
{
    /// <summary>
    /// The profile strip of the editor pane (Ctrl+J) on a raw RGGB document opened by the main
    /// window through its raw-open dialog (red 160, green 80, blue 40 on every site of its colour,
    /// two 8x6 frames).
    /// </summary>
    [Collection("UI")]
    public class ProfileStripTests : Tests.MainWindow.RawDocumentTest
    {
        private readonly ProfileEditor strip;

        public ProfileStripTests()
        {
            strip = Field<ProfileEditor>(form.ActiveContent, "profileEditor");
        }

        public override void Dispose()
        {
            HoldControl(false);
            base.Dispose();
        }

        /// <summary>Control held down as Mono's X11 keyboard records it (Control.ModifierKeys reads it).</summary>
        private static void HoldControl(bool down)
        {
            Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            state[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        private static string S(int id)
        {
            return Resources2.ResourceStrings.agwv(id);
        }

        private Button WhiteBalance(Controls2.CheckToggleButton.OwnerHost kind)
        {
            return All(editor).OfType<Controls2.CheckToggleButton>().Single(b => Equals(b.Tag, kind));
        }

        private static PixelScopeParameterProfile Clipboard()
        {
            PixelScopeParameterProfile profile;
            string error;
            Assert.True(ClipboardProfiles.ProfileClipboard.TryGetProfileFromClipboard(out profile, out error), error);
            return profile;
        }

        [Fact]
        public void CopyPutsTheDocumentsSettingsOnTheClipboardAndPasteBringsThemBack()
        {
            // Copy takes the sections other than the raw decode: demosaic, levels, white balance, tone curve.
            Click(Field<Control>(strip, "copyButton"));
            Assert.Equal(new[] { S(128272), S(128314), S(128344), S(128386) }, Clipboard().includedSections);
            Assert.Equal(1, Clipboard().whiteBalance.red);
            Assert.True(Field<Control>(strip, "pasteButton").Enabled);

            // White balance Auto changes the decode; the paste brings the copied gains back, as the
            // document's own profile.
            Click(WhiteBalance(Controls2.CheckToggleButton.OwnerHost.Auto));
            Assert.Equal(new ushort[] { 512, 1024, 1024, 2048 }, document.Options.ColorMatrix);
            int before = messages.Count;
            Click(Field<Control>(strip, "pasteButton"));
            Assert.Equal(before, messages.Count);
            Assert.Equal(new ushort[] { 1024, 1024, 1024, 1024 }, document.Options.ColorMatrix);
            Assert.Equal(1m, Field<bs.PercentSpinner>(editor, "ItemC").Value);
            Assert.Equal(dk.LoadMode.Custom, document.previewLayer.GetMode());
            Assert.Equal(1, document.previewLayer.GetProfile().whiteBalance.red);
        }

        /// <summary>Answers the section dialog: keeps the offered names, ticks only the one at index.</summary>
        private Func<Form, bool> PickSection(List<string> offered, int index)
        {
            return dialog =>
            {
                if (!(dialog is CheckListDialogs.CheckListDialog))
                    return false;
                CheckedListBox list = All(dialog).OfType<CheckedListBox>().Single();
                for (int i = 0; i < list.Items.Count; i++)
                {
                    offered.Add(list.Items[i].ToString());
                    list.SetItemChecked(i, i == index);
                }
                dialog.AcceptButton.PerformClick();
                return true;
            };
        }

        [Fact]
        public void CopyWithControlCopiesTheSectionsPickedInTheDialog()
        {
            var offered = new List<string>();
            nextDialog = PickSection(offered, 2);
            HoldControl(true);
            Click(Field<Control>(strip, "copyButton"));
            // The four sections offered under their (hidden) titles; only white balance is copied.
            Assert.Equal(4, offered.Count);
            Assert.Equal(new[] { S(128344) }, Clipboard().includedSections);
        }

        [Fact]
        public void ExportImportAndOpenEndAtTheirHiddenFileFilter()
        {
            // Export with Control offers every section the document has, the raw decode first;
            // then the file dialog refuses its filter (a hidden string, no "|"), before any file.
            var offered = new List<string>();
            nextDialog = PickSection(offered, 0);
            HoldControl(true);
            ContextMenuStrip menu = Field<ContextMenuStrip>(strip, "profileMenu");
            Assert.Throws<ArgumentException>(() => menu.Items[4].PerformClick());
            Assert.Equal(5, offered.Count);
            Assert.Equal(Localization2.MessageLookup.Describe(S(128196)), offered[0]);
            HoldControl(false);
            Assert.Throws<ArgumentException>(() => menu.Items[5].PerformClick());
            // Open (a profile file applied to the document) ends at its own hidden filter too.
            Assert.IsType<ArgumentException>(Assert.Throws<TargetInvocationException>(() => Click(Field<Control>(strip, "openButton"))).InnerException);
        }

        [Fact]
        public void ASavedProfileIsLoadedBackFromTheList()
        {
            string name = "p16i " + Guid.NewGuid().ToString("N");
            nextDialog = dialog =>
            {
                if (!(dialog is AutoCompleteDialogs.TextEntryDialog))
                    return false;
                All(dialog).OfType<TextBoxControls.StyledTextBox>().Single().Text = name;
                dialog.AcceptButton.PerformClick();
                return true;
            };
            Field<ContextMenuStrip>(strip, "profileMenu").Items[0].PerformClick();
            Pump();
            PageLoading.PageLoader page = document.previewLayer;
            string saved = page.GetTitle();
            try
            {
                // The stored profiles are listed through a hidden file pattern, which matches none
                // of them; the list holds the document's own named profile after Document and Default.
                ComboBox combo = Field<ComboBox>(strip, "comboBox");
                Assert.Equal(3, combo.Items.Count);
                Assert.Equal(name, combo.Items[2].ToString());

                // An edit makes the document's settings its own; picking the named profile loads
                // the saved gains back.
                Click(WhiteBalance(Controls2.CheckToggleButton.OwnerHost.Auto));
                Assert.Equal(dk.LoadMode.Custom, page.GetMode());
                Assert.Equal(new ushort[] { 512, 1024, 1024, 2048 }, document.Options.ColorMatrix);
                combo.SelectedIndex = combo.Items.Count - 1;
                Call(strip, "OnSelectionCommitted", combo, EventArgs.Empty);
                Pump(600);
                Assert.Equal(dk.LoadMode.Named, page.GetMode());
                Assert.Equal(saved, page.GetTitle());
                Assert.Equal(new ushort[] { 1024, 1024, 1024, 1024 }, document.Options.ColorMatrix);

                // Delete takes only files with the profiles' (hidden) extension, which the saved
                // file's name does not carry: the item stays off.
                Call(strip, "OnItemMenuOpening", null, new System.ComponentModel.CancelEventArgs());
                Assert.False(Field<ToolStripMenuItem>(strip, "deleteMenuItem").Enabled);
            }
            finally
            {
                File.Delete(saved);
            }
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
