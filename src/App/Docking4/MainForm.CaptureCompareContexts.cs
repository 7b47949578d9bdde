/*
 * Supplies MainForm with small helper classes whose handlers do one-shot checks and report the
 * result. CachedCallbacks adapts object-typed callbacks by casting the argument and forwarding it
 * to logging or to an image transform. The capture, compare and mismatch contexts each own a
 * Timer. Each tick handler stops and disposes its timer, gathers results from the document or
 * viewer, writes one trace line, and passes a pass or fail message to Owner.ReportShutdown with 0
 * on pass and 3 on failure. FrameCaptureState keeps whichever frame value arrived last.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Docking3;
using App.Reporting2;
using ImageViewer2;
using Notifications;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        private sealed partial class CachedCallbacks
        {
            /// <summary>
            /// Each adapter takes an object so it can be used where only an untyped argument is
            /// passed; a null argument or one of another type makes the cast or the following call
            /// throw.
            /// </summary>
            internal static void InvokeOcj(object e)
            {
                Launcher.Program.WriteLogEntry((string)e);
            }

            internal static void RunDocumentUiq(object e)
            {
                ((ImageDockContent)e).RotateCounterclockwise();
            }

            internal static void RunDocumentUip(object e)
            {
                ((ImageDockContent)e).RotateClockwise();
            }

            internal static void RunDocumentUis(object e)
            {
                ((ImageDockContent)e).FlipHorizontally();
            }

            internal static void RunDocumentUit(object e)
            {
                ((ImageDockContent)e).FlipVertically();
            }
        }

        /// <summary>
        /// Holds what the capture tick needs; Owner, activeDoc and captureTimer must be set before
        /// the timer fires.
        /// </summary>
        private sealed class CaptureState
        {
            public MainForm Owner;
            public ImageDockContent activeDoc;
            public Timer captureTimer;

            internal void OnCaptureTick(object sender, EventArgs e)
            {
                // Stopping and disposing first makes the handler run only once, even if the save
                // or trace below throws.
                captureTimer.Stop();
                captureTimer.Dispose();
                // The target is the string held in Owner.contentStateCache, read at tick time, not
                // when the timer was created.
                bool saved = Owner.SaveDocumentImage(activeDoc, (string)Owner.contentStateCache);
                Owner.TraceLine(string.Concat(GetResource(271278), saved.ToString(), GetResource(181062), (string)activeDoc.GetLabel()));
                // The message and the code both follow the save result: a successful save sends 0,
                // a failed one sends 3.
                Owner.ReportShutdown(saved ? GetResource(271412) : GetResource(271356), saved ? 0 : 3);
            }

            private static string GetResource(int id)
            {
                return (string)Resources2.ResourceStrings.agwv(id);
            }
        }

        /// <summary>
        /// Both handlers overwrite the same field, so currentFrame holds the value from whichever
        /// event was raised most recently.
        /// </summary>
        private sealed class FrameCaptureState
        {
            public ImageBuffer currentFrame;

            internal void OnFrameChanged(object sender, ValueChangedEventArgs e)
            {
                currentFrame = (ImageBuffer)e.GetValue();
            }

            internal void OnFrameReported(object sender, ValueChangedEventArgs e)
            {
                currentFrame = (ImageBuffer)e.GetValue();
            }
        }

        /// <summary>
        /// The expected* fields and the sequence flags are inputs set by the creator; the tick
        /// compares viewer state against them and logs them.
        /// </summary>
        private sealed class CompareContext
        {
            public MainForm Owner;
            public int docCount;
            public ImageDockContent leftDoc;
            public ImageDockContent rightDoc;
            public Timer compareTimer;
            public ImageViewerForm compareForTimer;
            public int expectedEffective;
            public bool expectedMismatch;
            public bool expectedGpuSurface;
            public bool leftSequence;
            public bool rightSequence;

            internal void OnCompareTick(object sender, EventArgs e)
            {
                compareTimer.Stop();
                compareTimer.Dispose();
                string diagnostics = string.Empty;
                string report = string.Empty;
                // Each check is guarded by IsViewerOpen, so a viewer that was closed or disposed
                // before the tick makes that check false instead of throwing.
                bool diagnosticsOk = IsViewerOpen() && compareForTimer.BuildDiagnosticsText(out diagnostics);
                bool reportOk = IsViewerOpen() && compareForTimer.TryBuildReport(5, out report);
                bool angleOk = IsViewerOpen() && compareForTimer.GetRotationAngle() == expectedEffective;
                bool panningOk = IsViewerOpen() && compareForTimer.IsPanning() == expectedMismatch;
                // The undo check only applies when expectedGpuSurface is set; otherwise it passes
                // without touching the viewer.
                bool undoOk = !expectedGpuSurface || (IsViewerOpen() && compareForTimer.CanUndo());
                bool saved = true;
                // Saving is skipped when the cache string is null or empty, and saved then stays
                // true so it cannot fail the run.
                if (!string.IsNullOrEmpty((string)Owner.contentStateCache))
                {
                    saved = IsViewerOpen() && Owner.SaveControlImage(compareForTimer, (string)Owner.contentStateCache);
                }
                // Non-short-circuit & is harmless here because every flag is already computed; all
                // six must be true to pass.
                bool passed = diagnosticsOk & reportOk & angleOk & panningOk & undoOk & saved;
                // Closing comes after all checks because they read from the viewer; after Close,
                // IsViewerOpen can report it as disposed.
                if (IsViewerOpen())
                {
                    compareForTimer.Close();
                }
                Owner.TraceLine(string.Concat(new string[]
                {
                    GetResource(271454), passed.ToString(),
                    GetResource(271520), docCount.ToString(),
                    GetResource(125014), leftDoc.Text,
                    GetResource(123942), rightDoc.Text,
                    GetResource(271536), leftSequence.ToString(),
                    GetResource(271568), rightSequence.ToString(),
                    GetResource(271602), expectedGpuSurface.ToString(),
                    GetResource(271646), undoOk.ToString(),
                    GetResource(271678), saved.ToString(),
                    GetResource(271704), expectedEffective.ToString(),
                    GetResource(271746), expectedMismatch.ToString(),
                    GetResource(271786), diagnosticsOk.ToString(),
                    GetResource(271824), angleOk.ToString(),
                    GetResource(271854), panningOk.ToString(),
                    GetResource(271882), reportOk.ToString(),
                    GetResource(271908), diagnostics,
                    GetResource(271940), report
                }));
                Owner.ReportShutdown(passed ? GetResource(272030) : GetResource(271972), passed ? 0 : 3);
            }

            /// <summary>
            /// This is false for a null viewer as well as for a disposed one.
            /// </summary>
            private bool IsViewerOpen()
            {
                return compareForTimer != null && !compareForTimer.IsDisposed;
            }

            private static string GetResource(int id)
            {
                return (string)Resources2.ResourceStrings.agwv(id);
            }
        }

        private sealed class MismatchContext
        {
            public ImageDockContent leftDoc;
            public ImageDockContent rightDoc;
            public MainForm Owner;
            public Timer mismatchTimer;
            public ImageViewerForm compareForTimer;

            internal void OnMismatchTick(object sender, EventArgs e)
            {
                mismatchTimer.Stop();
                mismatchTimer.Dispose();
                string diagnostics = string.Empty;
                string report = string.Empty;
                bool diagnosticsOk = IsViewerOpen() && compareForTimer.BuildDiagnosticsText(out diagnostics);
                bool panning = IsViewerOpen() && compareForTimer.IsPanning();
                // A closed viewer yields -1, which can never equal expectedAngle because that is
                // at least 1, so the run fails.
                int angle = IsViewerOpen() ? compareForTimer.GetRotationAngle() : -1;
                // Each layer value is raised to at least 1 before the larger is taken, for example
                // layers 0 and 3 give 3, and layers 0 and 0 give 1.
                int expectedAngle = Math.Max(Math.Max(1, leftDoc.ComputeLayer()), Math.Max(1, rightDoc.ComputeLayer()));
                string title = IsViewerOpen() ? (string)compareForTimer.GetTitleText() : string.Empty;
                bool reportOk = IsViewerOpen() && compareForTimer.TryBuildReport(5, out report);
                // Unlike the compare check, panning must be true here, and the angle must match
                // the derived value instead of a field set by the caller.
                bool passed = diagnosticsOk && panning && angle == expectedAngle && reportOk;
                if (IsViewerOpen())
                {
                    compareForTimer.Close();
                }
                Owner.TraceLine(string.Concat(new string[]
                {
                    GetResource(272074), passed.ToString(),
                    GetResource(271786), diagnosticsOk.ToString(),
                    GetResource(122952), panning.ToString(),
                    GetResource(122926), angle.ToString(),
                    GetResource(271704), expectedAngle.ToString(),
                    GetResource(122976), title,
                    GetResource(271882), reportOk.ToString(),
                    GetResource(271908), diagnostics,
                    GetResource(271940), report
                }));
                Owner.ReportShutdown(passed ? GetResource(272182) : GetResource(272132), passed ? 0 : 3);
            }

            private bool IsViewerOpen()
            {
                return compareForTimer != null && !compareForTimer.IsDisposed;
            }

            private static string GetResource(int id)
            {
                return (string)Resources2.ResourceStrings.agwv(id);
            }
        }

        private sealed partial class ShortcutContext
        {
            /// <summary>
            /// Holds the documents, owner, timer and viewer used by ShortcutContext; its handlers
            /// are not in this part of the class.
            /// </summary>
            public List<ImageDockContent> docs;
            public MainForm Owner;
            public Timer shortcutTimer;
            public ImageViewerForm compareForTimer;
        }
    }
}
