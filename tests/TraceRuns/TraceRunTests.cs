using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Docking4;
using Tests.MainWindow;
using Xunit;

namespace Tests.TraceRuns
{
    /// <summary>
    /// The trace runs end the program with Environment.Exit, so each runs in a process of its own:
    /// a small host beside the tests makes the main window as Main does after a passed licence
    /// check, with its modal forms answered by the kit, and the test reads the exit code and log.
    /// </summary>
    public class TraceRunTests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Log = Path.Combine(Folder, "_214376");
        private static readonly string A = Image("a.bmp", Color.Red), B = Image("b.bmp", Color.Blue), Host = CompileHost();

        [Fact]
        public void TraceModeOpensBothFilesWritesTheLogAndEnds()
        {
            string[] log = Run(0);
            Assert.Contains(log, line => line.EndsWith("_216368a.bmp_181062" + A));
            Assert.Contains(log, line => line.EndsWith("_216368b.bmp_181062" + B));
            Assert.EndsWith("_214590_214898", log.Last());
        }

        [Fact]
        public void TheCompareOptionOpensTheCompareOfBothAndEnds()
        {
            // The compare window's check reads the open viewer; without the GPU renderer its draw
            // check fails, and the run ends with its failure code 3.
            string[] log = Run(3, "_211872");
            Assert.Contains(log, line => line.Contains("_271454False_2715202_125014a.bmp_123942b.bmp") && line.Contains("_271786True"));
            Assert.EndsWith("_214590_271972", log.Last());
        }

        [Fact]
        public void ThePageOptionStepsThroughTheDocumentsAndEnds()
        {
            string[] log = Run(0, "_211256", "_211580", "3", "_211612", "100");
            for (int page = 0; page < 3; page++)
                Assert.Contains(log, line => line.Contains("_240596" + page + "_183400"));
            Assert.Contains(log, line => line.EndsWith("_2402983"));
            Assert.EndsWith("_214590_240346", log.Last());
        }

        [Fact]
        public void TheExportOptionWritesTheImageFile()
        {
            string output = Path.Combine(Path.GetTempPath(), "p17f-export.bmp");
            File.Delete(output);
            Run(0, "_211760", output);
            using (Bitmap image = new Bitmap(output))
            {
                Assert.Equal(new Size(16, 8), image.Size);
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(3, 3).ToArgb());
            }
            File.Delete(output);
        }

        /// <summary>Starts the window with the trace option, the options and both files; asserts the exit code and returns the trace log.</summary>
        private static string[] Run(int exitCode, params string[] options)
        {
            File.Delete(Log);
            string arguments = string.Join(" ", new[] { "_211042" }.Concat(options).Concat(new[] { A, B }).Select(a => "\"" + a + "\""));
            bool mono = Type.GetType("Mono.Runtime") != null;
            using (Process process = Process.Start(new ProcessStartInfo(mono ? "mono" : Host, mono ? "\"" + Host + "\" " + arguments : arguments) { UseShellExecute = false }))
            {
                bool ended = process.WaitForExit(60000);
                if (!ended)
                    process.Kill();
                Assert.True(ended);
                Assert.Equal(exitCode, process.ExitCode);
            }
            return File.ReadAllLines(Log);
        }

        private static string CompileHost()
        {
            string host = Path.Combine(Folder, "P17fHost.exe");
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll" }, host) { GenerateExecutable = true };
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "static class Host { [System.STAThread] static void Main(string[] args) { System.Type.GetType(\"Tests.TraceRuns.TraceRunTests, Tests\").GetMethod(\"ShowWindow\", (System.Reflection.BindingFlags)40).Invoke(null, new object[] { args }); } }");
            Assert.Empty(results.Errors);
            return host;
        }

        /// <summary>The host's window (NonPublic | Static: 40): made and run as Main does after a passed licence check.</summary>
        private static void ShowWindow(string[] args)
        {
            MainWindowKit.DeleteStoredFiles();
            MainForm form = new MainForm(args);
            MainWindowKit.AnswerModals(form, new List<string>());
            Application.Run(form);
        }

        private static string Image(string name, Color color)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p17f")).FullName, name);
            using (Bitmap bitmap = new Bitmap(16, 8))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(color);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            return path;
        }
    }
}
