/*
 * Sets up static values, colours and drawing resources shared by every MainForm, parses a command
 * string into decode settings, and handles window activation and a timer-driven walk through
 * document pages. ParseCommand first checks a lower-cased suffix against a fixed set of strings.
 * It then reads depth, pattern, level and profile values from the normalized text into the State
 * of GetToolbarRenderer(). ProcessPendingActions and RefreshDisplay clear their own pending flag
 * first, then act only when the form is live, shown and at least one of isLocked, isMaximizable or
 * isDragging2 is set. UpdatePages shows one page per call and advances pageIndex until pages run
 * out or MaxPages is reached.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        #region Static Constructor

        /// <summary>
        /// InitializeRuntime is called before any GetText lookup or resource getter in this static
        /// constructor.
        /// </summary>
        static MainForm()
        {
            #region Init

            {
                InitializeRuntime();
            }

            #endregion

            #region Values

            {
                InstanceCount = 2;
                // Both strings are resolved once here and kept in static fields, so every form
                // sees the same values.
                CachedText = ResolveValue(GetText(6754));
                CachedHint = ResolveValue(GetText(239734));
            }

            #endregion

            #region Colors

            {
                // FromArgb with three arguments gives fully opaque colours. ActiveCaptionColor and
                // BorderColor share one RGB value, and BackdropColor and Mist share another.
                ActiveCaptionColor = Color.FromArgb(42, 42, 42);
                Charcoal = Color.FromArgb(48, 48, 48);
                ActiveCaptionColor2 = Color.FromArgb(58, 64, 72);
                InactiveCaptionColor = Color.FromArgb(78, 88, 100);
                BorderColor = Color.FromArgb(42, 42, 42);
                BackdropColor = Color.FromArgb(60, 60, 60);
                Mist = Color.FromArgb(60, 60, 60);
            }

            #endregion

            #region Resources

            {
                // These brushes, pens, fonts and images are created once and held statically, so
                // any instance that disposed one would affect every form.
                DefaultRenderer = GetCursorBrush();
                ActivateTag = GetHighlightBrush();
                AlternateState = GetOverlayFont();
                DefaultPen = GetBorderPen();
                DefaultIcon = GetFillBrush();
                DefaultLayout = GetLogoImage();
            }

            #endregion
        }

        #endregion

        #region Command

        /// <summary>
        /// Copies settings out of e into GetToolbarRenderer().State, section by section. The
        /// catch-all swallows any exception, so a failure part way through keeps the assignments
        /// already made and reports nothing.
        /// </summary>
        void ParseCommand(string e)
        {
            #region try..catch

            try
            {
                // Blank input returns before any state is read or changed.
                if (IsBlank(e)) return;

                // h is used by every regex and ContainsText check below. i is used only for the
                // suffix test.
                string h = (string)NormalizeText(e);
                string i = (string)ToLowerText(GetSuffix(e));

                #region Extension

                {
                    // Only a suffix equal to one of these nine strings passes. Any other suffix
                    // returns before State is touched.
                    bool j = i == (string)GetText(117392)
                        || i == (string)GetText(239330)
                        || i == (string)GetText(239342)
                        || i == (string)GetText(239354)
                        || i == (string)GetText(239366)
                        || i == (string)GetText(239378)
                        || i == (string)GetText(239390)
                        || i == (string)GetText(239402)
                        || i == (string)GetText(239414);

                    if (!j) return;
                }

                #endregion

                #region Depth

                {
                    Match o = Regex.Match(h, (string)GetText(239426));
                    if (o.Success)
                    {
                        // Only even depths from 8 to 24 are accepted. For example, 12 passes,
                        // while 13 or 26 is ignored and State keeps its earlier depth.
                        int y = ParseInt(o.Groups[1].Value);
                        if (y == 8 || y == 10 || y == 12 || y == 14 || y == 16 || y == 18 || y == 20 || y == 22 || y == 24)
                        {
                            // The request is read into a local, updated field by field, and stored
                            // back through the State setter once all fields are set.
                            ImageFilters2.FilterPanel.DecodeRequest @as = GetToolbarRenderer().State;
                            // by must be computed before RawWidth is overwritten on the next line,
                            // or the depth change could never be detected.
                            bool by = !(@as.RawWidth == y);
                            @as.RawWidth = y;
                            // CreatePattern(y) is called separately for the white level read and
                            // for the Pattern field.
                            @as.WhiteLevel = ReadPixel(CreatePattern(y), y);
                            @as.Pattern = CreatePattern(y);

                            // The range is rebuilt when the depth changed or HasSample finds no
                            // sample for y. With the same depth and an existing sample, the
                            // current range is kept.
                            if (by || !HasSample(@as, y))
                            {
                                ImageFilters2.FilterPanel.InitializeRange(ref @as, y);
                            }

                            GetToolbarRenderer().State = @as;
                        }
                    }
                }

                #endregion

                #region Pattern

                {
                    // Group 1 is upper-cased, then dispatched on its length and first character
                    // before exact comparison. Only codes of length 2 or 4 can set ColorCount, to
                    // a value from 0 to 4, and an unmatched code leaves it unchanged.
                    Match x = Regex.Match(h, (string)GetText(239466));
                    if (x.Success)
                    {
                        string @do = (string)ToUpperText(x.Groups[1].Value);
                        // Guards against ToUpperText returning null, which would otherwise fail in
                        // GetStringLength.
                        if (@do != null)
                        {
                            int dx = GetStringLength(@do);
                            if (dx == 2)
                            {
                                char dy = GetCharAt(@do, 0);
                                if (dy == 'B')
                                {
                                    if (@do == (string)GetText(239584)) GetToolbarRenderer().State.ColorCount = 1;
                                }
                                else if (dy == 'G')
                                {
                                    if (@do == (string)GetText(239592)) GetToolbarRenderer().State.ColorCount = 2;
                                    else if (@do == (string)GetText(239600)) GetToolbarRenderer().State.ColorCount = 3;
                                }
                                else if (dy == 'R')
                                {
                                    if (@do == (string)GetText(239576)) GetToolbarRenderer().State.ColorCount = 0;
                                }
                            }
                            else if (dx == 4)
                            {
                                char dy = GetCharAt(@do, 0);
                                // First letters sorting after 'G' are tested only against 'M' and
                                // 'R'. 'B' and 'G' go to the branches below, and any other letter
                                // changes nothing.
                                if (dy > 'G')
                                {
                                    if (dy == 'M')
                                    {
                                        if (@do == (string)GetText(129126)) GetToolbarRenderer().State.ColorCount = 4;
                                    }
                                    else if (dy == 'R')
                                    {
                                        if (@do == (string)GetText(129078)) GetToolbarRenderer().State.ColorCount = 0;
                                    }
                                }
                                else if (dy == 'B')
                                {
                                    if (@do == (string)GetText(129090)) GetToolbarRenderer().State.ColorCount = 1;
                                }
                                else if (dy == 'G')
                                {
                                    // Two different four-character codes both map to ColorCount 3.
                                    if (@do == (string)GetText(129102)) GetToolbarRenderer().State.ColorCount = 2;
                                    else if (@do == (string)GetText(129114)) GetToolbarRenderer().State.ColorCount = 3;
                                    else if (@do == (string)GetText(239564)) GetToolbarRenderer().State.ColorCount = 3;
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Level

                {
                    // The first pair is tested before the second, so text matching both pairs sets
                    // BlackLevel to 0. If neither pair matches, BlackLevel keeps its previous
                    // value.
                    if (ContainsText(h, GetText(239608)) || ContainsText(h, GetText(239620)))
                    {
                        GetToolbarRenderer().State.BlackLevel = 0;
                    }
                    else if (ContainsText(h, GetText(239652)) || ContainsText(h, GetText(239664)))
                    {
                        GetToolbarRenderer().State.BlackLevel = 1;
                    }
                }

                #endregion

                #region Profile

                {
                    // The checks run in the order Normal, Linear, Gamma, so the first match wins.
                    // With no match, the profile is left as it was.
                    if (ContainsText(h, GetText(239690)))
                    {
                        GetToolbarRenderer().State.Profile = Rendering4.RenderMode.Normal;
                    }
                    else if (ContainsText(h, GetText(239704)))
                    {
                        GetToolbarRenderer().State.Profile = Rendering4.RenderMode.Linear;
                    }
                    else if (ContainsText(h, GetText(239718)))
                    {
                        GetToolbarRenderer().State.Profile = Rendering4.RenderMode.Gamma;
                    }
                }

                #endregion
            }
            catch (Exception)
            {
            }

            #endregion
        }

        #endregion

        #region Window

        void ProcessPendingActions()
        {
            #region Init

            {
                // hookInstalled is cleared before the early returns, so it resets even when the
                // form is disposed or hidden.
                hookInstalled = false;
            }

            #endregion

            if (IsDisposed) return;
            if (!IsShown(this)) return;

            #region Focus

            {
                // If SetForegroundWindow reports failure, ActivateWindow is tried as a fallback.
                if (!SetForegroundWindow(Handle))
                {
                    ActivateWindow(this);
                }
            }

            #endregion

            // The focus step runs whatever the flags are. The mode step below runs only if at
            // least one of the three flags is set.
            if (!isLocked && !isMaximizable && !isDragging2) return;

            #region Mode

            {
                // Capture mode grabs the mouse and processes the drag. Otherwise borderless mode
                // is toggled.
                if (IsCaptureMode())
                {
                    CaptureMouse();
                    ProcessMouseDrag();
                }
                else
                {
                    ToggleBorderlessMode();
                }
            }

            #endregion
        }

        /// <summary>
        /// Uses the same guards and branch as ProcessPendingActions, but without the focus step or
        /// ProcessMouseDrag, and it logs which branch ran.
        /// </summary>
        void RefreshDisplay()
        {
            #region Init

            {
                // isDirty3 is cleared before the checks, so a disposed or hidden form still drops
                // the pending refresh.
                isDirty3 = false;
            }

            #endregion

            if (IsDisposed) return;
            if (!IsShown(this)) return;
            if (!isLocked && !isMaximizable && !isDragging2) return;

            #region Mode

            {
                if (IsCaptureMode())
                {
                    WriteLog((string)GetText(239772));
                    CaptureMouse();
                }
                else
                {
                    WriteLog((string)GetText(239826));
                    ToggleBorderlessMode();
                }
            }

            #endregion
        }

        #endregion

        #region Form Events

        void OnActivated(object e, EventArgs h)
        {
            // fadeTimer is always stopped first. It restarts only while retryCount is positive; at
            // zero or below, bitmaps are released and the timer stays stopped.
            StopTimer(fadeTimer);

            if (retryCount <= 0)
            {
                ReleaseBitmaps();
            }
            else
            {
                StartTimer(fadeTimer);
            }
        }

        /// <summary>
        /// Calls UpdateLayoutState only for a form that is not disposed and is currently shown.
        /// </summary>
        void EnsureInitialized()
        {
            if (IsDisposed) return;
            if (!IsShown(this)) return;

            #region Call

            {
                UpdateLayoutState();
            }

            #endregion
        }

        void BeginUpdate()
        {
            #region try..catch

            try
            {
                #region WorkSafely

                {
                    // EndUpdate is not called directly but passed to RunOnUiThread.
                    RunOnUiThread(this, new Action(EndUpdate));
                }

                #endregion
            }
            catch
            {
                // If handing EndUpdate to RunOnUiThread throws, EndUpdate's finally never runs.
                // The flag is therefore cleared here before the exception is rethrown.
                isMaximizing2 = false;
                throw;
            }

            #endregion
        }

        void EndUpdate()
        {
            try
            {
                #region Call

                {
                    TryDeactivatePane();
                }

                #endregion
            }
            finally
            {
                #region Destruct

                {
                    // Clears isMaximizing2 even when TryDeactivatePane throws. Together with
                    // BeginUpdate's catch, this clears the flag on every path through these two
                    // methods.
                    isMaximizing2 = false;
                }

                #endregion
            }
        }

        /// <summary>
        /// This paint handler and the three below only write a log line; they draw nothing.
        /// </summary>
        void OnPaintHeader(object e, System.Windows.Forms.PaintEventArgs h)
        {
            WriteLog((string)GetText(239896));
        }

        void OnPaintFooter(object e, System.Windows.Forms.PaintEventArgs h)
        {
            WriteLog((string)GetText(239924));
        }

        void OnPaintContent2(object e, System.Windows.Forms.PaintEventArgs h)
        {
            WriteLog((string)GetText(239952));
        }

        void OnPaintBorder(object e, System.Windows.Forms.PaintEventArgs h)
        {
            WriteLog((string)GetText(239980));
        }

        void OnLayoutChanged(object e, System.Windows.Forms.LayoutEventArgs h)
        {
            WriteLog((string)GetText(240004));
        }

        /// <summary>
        /// Runs on every visibility change, both when the form is shown and when it is hidden.
        /// </summary>
        void OnVisibleChanged(object e, EventArgs h)
        {
            PositionControls();
        }

        #endregion

        #region Views

        void InitializeViews()
        {
            // Only the disposed check applies here, unlike other methods that also require the
            // form to be shown.
            if (IsDisposed) return;

            #region Log

            {
                WriteLog(GetText(240030));
            }

            #endregion

            #region Look

            {
                // The theme is applied between the two groups of log lines.
                ApplyThemeTo(this);
            }

            #endregion

            #region Log

            {
                WriteLog((string)GetText(240090));
                WriteLog(GetText(240146));
            }

            #endregion

            #region Update

            {
                // UpdateVisualState is handed to RunOnUiThread rather than called directly.
                RunOnUiThread(this, new Action(UpdateVisualState));
            }

            #endregion
        }

        /// <summary>
        /// Writes a log line, then calls ToggleMaximize.
        /// </summary>
        void ReportErrorAndReset()
        {
            WriteLog((string)GetText(240202));
            ToggleMaximize();
        }

        #endregion

        #region Pages

        void AddPage(App.Docking3.ImageDockContent e)
        {
            // SubscribeDocumentEvents runs before OpenTrace for the given content.
            SubscribeDocumentEvents(e);
            OpenTrace(e);
        }

        void RemovePage(App.Docking3.ImageDockContent e)
        {
            SubscribeDocumentEvents(e);
            OpenTrace(e);
        }

        /// <summary>
        /// Each call shows one page and increments pageIndex. It stops and disposes iconSource,
        /// then calls RequestClose, when pages is null or empty, or when pageIndex has reached
        /// MaxPages.
        /// </summary>
        void UpdatePages(object e, EventArgs h)
        {
            #region Check

            {
                if (pages == null || pages.Count == 0)
                {
                    StopTimer(iconSource);
                    DisposeTimer(iconSource);
                    RequestClose((string)GetText(240260));
                    return;
                }

                // The empty check comes first, so the modulo below never divides by zero.
                if (pageIndex >= MaxPages)
                {
                    TraceLine(string.Concat(GetText(240298), pageIndex.ToString()));
                    StopTimer(iconSource);
                    DisposeTimer(iconSource);
                    RequestClose((string)GetText(240346));
                    return;
                }
            }

            #endregion

            #region Select

            // The index wraps around the page count, and with ShowAll it counts from the end. For
            // example, with 3 pages, pageIndex 4 gives 4 % 3 = 1, and mirroring gives 3 - 1 - 1 =
            // 1. pageIndex 3 gives 0, which mirrors to 2.
            int i = pageIndex % pages.Count;
            if (ShowAll)
            {
                i = pages.Count - 1 - i;
            }

            App.Docking3.ImageDockContent j = pages[i];

            #endregion

            #region Log

            {
                // This trace records the active content before the show step; the matching trace
                // after it records the result.
                WriteDiagnostics(j);
                TraceLine(string.Concat(new string[] {
                    (string)GetText(240380),
                    pageIndex.ToString(),
                    (string)GetText(240420),
                    (string)(ShowAll ? GetText(240464) : GetText(240446)),
                    (string)GetText(239184),
                    i.ToString(),
                    (string)GetText(194802),
                    (string)GetCaption(j),
                    (string)GetText(227352),
                    (string)(GetActiveContent(dockPanel) == null ? GetText(180264) : GetCaption((DockContent)GetActiveContent(dockPanel))),
                    (string)GetText(240482),
                    GetPageState(j).ToString(),
                    (string)GetText(181062),
                    (string)DescribeObject(j),
                    (string)GetText(240528),
                    Title,
                }));
            }

            #endregion

            #region Show

            {
                // With a selection, keys are sent, chosen by ShowAll, instead of calling ShowPage,
                // ActivatePage and FocusPage. The page is still traced and pageIndex still
                // advances.
                if (HasSelection)
                {
                    SendKeysWait(ShowAll ? GetText(240578) : GetText(240562));
                }
                else
                {
                    ShowPage(j);
                    ActivatePage(j);
                    FocusPage(j);
                }
            }

            #endregion

            #region Log

            {
                WriteDiagnostics(j);
                TraceLine(string.Concat(new string[] {
                    (string)GetText(240596),
                    pageIndex.ToString(),
                    (string)GetText(183400),
                    (string)(GetActiveContent(dockPanel) == null ? GetText(180264) : GetCaption((DockContent)GetActiveContent(dockPanel))),
                    (string)GetText(181062),
                    (string)DescribeObject(j),
                    (string)GetText(240632),
                    Title,
                }));
            }

            #endregion

            #region Next

            {
                // The increment follows both branches and both traces, so the next call's MaxPages
                // check sees the updated count.
                pageIndex++;
            }

            #endregion
        }

        #endregion
    }
}
