using System;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Docking4;
using Xunit;
using static Tests.MainWindow.MainWindowKit;

namespace Tests.YuvOpen
{
    [Collection("UI")]
    public class StartupArgumentsTests
    {
        /// <summary>The line the window's start adds to its trace log for these arguments.</summary>
        private static string TraceLine(params string[] args)
        {
            string log = (string)typeof(MainForm).GetMethod("ReadStartupPath", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            MainForm form = new MainForm(args);
            try
            {
                string[] lines = File.ReadAllLines(log);
                Assert.Equal(before + 1, lines.Length);
                Assert.Empty(Field<string[]>(form, "commandArgs"));
                return lines.Last();
            }
            finally
            {
                Close(form);
            }
        }

        [Fact]
        public void TheTraceOptionLogsTheInputsInNameOrderUnlessAnotherOptionKeepsTheirs()
        {
            // The trace option takes the inputs from the files the window opens and logs their
            // count and the first of them, ordered as people read numbers; a value option consumes
            // its value even when it refuses it.
            string line = TraceLine("f10.yuv", "_211042", "_211222", "x", "f9.yuv");
            Assert.Contains("_2131422_", line);
            Assert.EndsWith("_213468f9.yuv", line);
            Assert.Contains("_2136580_", line);
            // With the order option the inputs keep their command-line order.
            Assert.EndsWith("_213468f10.yuv", TraceLine("_211042", "_211952", "f10.yuv", "f9.yuv"));
        }
    }
}
