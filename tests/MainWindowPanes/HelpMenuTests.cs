using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LicensingUi;
using Resources2;
using SystemInfo;
using Xunit;

namespace Tests.MainWindowPanes
{
    /// <summary>The Help menu: the name/value table, the licence dialog, the system information and the language.</summary>
    [Collection("UI")]
    public class HelpMenuTests : MainWindowTest
    {
        [Fact]
        public void EachHelpItemOpensItsDialogOverTheWindow()
        {
            WithDialog<App.Ui.MainForm>(form =>
            {
                Assert.Same(Main, form.Owner);
                TableLayoutPanel columns = (TableLayoutPanel)form.Controls.OfType<TableLayoutPanel>().Single().Controls[0];
                Assert.Equal(3, columns.GetControlFromPosition(0, 0).Controls.Count);
                Assert.Equal(3, columns.GetControlFromPosition(1, 0).Controls.Count);
            }, () => MenuItem("cachedSlot38").PerformClick());

            WithDialog<LicenseForm>(form =>
            {
                Assert.Same(Main, form.Owner);
                TableLayoutPanel table = form.Controls.OfType<TableLayoutPanel>().Single();
                Assert.Equal(MachineId.MachineIdentity.ComputeMachineHash(), table.GetControlFromPosition(1, 3).Text);
            }, () => MenuItem("cachedSlot39").PerformClick());

            WithDialog<SystemInfoForm>(form =>
            {
                Assert.Same(Main, form.Owner);
                TableLayoutPanel table = form.Controls.OfType<TableLayoutPanel>().Single();
                Assert.Equal(Environment.OSVersion.VersionString, table.GetControlFromPosition(1, 4).Text);
            }, () => MenuItem("cachedSlot40").PerformClick());
            Assert.False(Main.IsDisposed);
        }

        [Fact]
        public void TheLanguageItemStoresItsChoiceWhoseHiddenCultureNameTheRuntimeRefuses()
        {
            // ApplyStateAndNotify keeps the chosen name in the window's settings, then switches the
            // thread's culture to it: the names are hidden strings here, which no culture carries,
            // so the switch throws before the texts reload and the notice shows.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            int before = Messages.Count;
            Assert.Throws<CultureNotFoundException>(() => MenuItem("cachedSlot55").PerformClick());
            Assert.Equal(ResourceStrings.agwv(6644), ((Settings.WindowSettings)Field<object>(Main, "Binder")).State);
            Assert.Equal(culture, Thread.CurrentThread.CurrentUICulture);
            Assert.Equal(before, Messages.Count);
        }
    }
}
