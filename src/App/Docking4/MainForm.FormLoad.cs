/*
 * Runs the form's load sequence: sets up docking theme and host events, then reads window
 * placement and a set of other values from Binder (viewed as WindowSettings) into fields. It then
 * applies the window state, tries to restore a saved dock layout, refreshes contents, and handles
 * the command-line arguments. Progress is logged through WriteLog at each stage, and a failure in
 * the layout step is logged and absorbed so loading continues.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Common2;
using Hosting;
using Settings;

namespace App.Docking4
{
    public partial class MainForm : Form, IDockHost
    {
        /// <summary>
        /// Steps run in order: theme and events before any settings are read, layout restore before
        /// RefreshContents, and files opened only after the optional dummy document exists.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            WriteLog((string)DecodeString(209464));
            WriteLog(DecodeString(209488));
            WriteLog(DecodeString(209530));
            EnsureFloatWindowFactory();
            SetDockPanelTheme(dockPanel, Theme);
            ApplyVisualStudioTheme(VisualStudioToolStripExtender.VsVersion.Vs2015, (ThemeBase)Theme);
            AttachHostEvents();
            WriteLog(DecodeString(209578));
            WriteLog((string)DecodeString(209622));
            // These four fields are set unconditionally, so they hold values from Binder even when
            // the comparison below fails; the block below repeats the same assignments.
            defaultLocation = ((WindowSettings)Binder).Location;
            defaultSize = ((WindowSettings)Binder).WindowSize;
            isClientSizeChanged = ((WindowSettings)Binder).IsEnabled;
            // The rectangle comes from the saved location and size, for example location (100,50)
            // and size (800,600) cover x 100–900 and y 50–650, and bounds takes the working area
            // of the screen found for that rectangle.
            bounds = GetScreenWorkingArea(FindContainingScreen(new Rectangle(defaultLocation, defaultSize)));
            WriteLog(DecodeString(209668));
            if (IsSameSettings(Binder, CachedText))
            {
                WriteLog(DecodeString(209706));
                defaultLocation = ((WindowSettings)Binder).Location;
                defaultSize = ((WindowSettings)Binder).WindowSize;
                isClientSizeChanged = ((WindowSettings)Binder).IsEnabled;
                bounds = GetScreenWorkingArea(FindContainingScreen(new Rectangle(defaultLocation, defaultSize)));
                // The button image follows IsEnabled: AlternateState when true, ActivateTag when
                // false.
                if (isClientSizeChanged)
                {
                    SetButtonImage(RightControl, AlternateState);
                }
                else
                {
                    SetButtonImage(RightControl, ActivateTag);
                }
                UpdateFullScreenButton();
                cachedDocument = ImageCodec.CopyState(((WindowSettings)Binder).SourceState, true);
                isDocked = true;
                dockLayout = ((WindowSettings)Binder).PanelState;
                isDirty = true;
                dockSide = ((WindowSettings)Binder).MaxRetries;
                bottomDockHeight = ((WindowSettings)Binder).BaseDelay;
                dockIndex = ((WindowSettings)Binder).SecondaryDelay;
                dockWidth = ((WindowSettings)Binder).TertiaryDelay;
                anchorSource = ((WindowSettings)Binder).CaptionText;
                anchorTarget = ((WindowSettings)Binder).LabelText;
                hoverObject = ((WindowSettings)Binder).HeaderText;
                opacity = ((WindowSettings)Binder).AspectRatio;
                autoHide = ((WindowSettings)Binder).IsEnhanced;
                hasSource = true;
                captionText = ((WindowSettings)Binder).FooterText;
                formatArgB = ((WindowSettings)Binder).PrefixText;
                // The flag values are logged only when at least one of the three is set; bool
                // ToString gives "True" or "False".
                if (((WindowSettings)Binder).ShowBorder || ((WindowSettings)Binder).ShowGrid || ((WindowSettings)Binder).ShowStatus)
                {
                    WriteLog(JoinStrings(new string[] { (string)DecodeString(209758), ((WindowSettings)Binder).ShowBorder.ToString(), (string)DecodeString(209882), ((WindowSettings)Binder).ShowGrid.ToString(), (string)DecodeString(209908), ((WindowSettings)Binder).ShowStatus.ToString() }));
                }
                WriteLog(DecodeString(209938));
            }
            WriteLog(DecodeString(209986));
            WriteLog(DecodeString(210020));
            ApplyWindowState();
            WriteLog(DecodeString(210084));
            bool hasStartupFiles = HasStartupFiles(commandArgs);
            try
            {
                WriteLog(DecodeString(210144));
                // The outcome of HasSavedLayout for CachedHint is stored here, and the catch below
                // sets it back to false.
                isAutoSizeSuppressed = HasSavedLayout(CachedHint);
                bool hasOverrides = ((WindowSettings)Binder).ShowBorder || ((WindowSettings)Binder).ShowGrid || ((WindowSettings)Binder).ShowStatus || ((WindowSettings)Binder).IsLocked || ((WindowSettings)Binder).IsExpanded;
                // Three cases: a saved layout with no startup files and no overrides only sets
                // isIconVisible; a saved layout in any other case is loaded; no saved layout loads
                // nothing.
                if (isAutoSizeSuppressed && !hasStartupFiles && !hasOverrides)
                {
                    isIconVisible = true;
                    WriteLog(DecodeString(210204));
                }
                else if (isAutoSizeSuppressed)
                {
                    isToolbarVisible = true;
                    isMenuVisible = true;
                    // isMenuVisible is true only while LoadDockLayout runs, and the finally clears
                    // it even if loading throws; isToolbarVisible stays true.
                    try
                    {
                        LoadDockLayout(dockPanel, CachedHint, DocumentTag);
                    }
                    finally
                    {
                        isMenuVisible = false;
                    }
                }
                ClearState();
                WriteLog(DecodeString(210306));
            }
            catch (Exception ex)
            {
                // Any exception from this block, including ClearState, is logged and clears
                // isAutoSizeSuppressed, then the load carries on.
                WriteLog(DecodeString(210362));
                LogException(ex);
                isAutoSizeSuppressed = false;
            }
            WriteLog(DecodeString(210424));
            RefreshContents();
            WriteLog(DecodeString(210504));
            // isClosing takes the startup-files result.
            isClosing = hasStartupFiles;
            WriteLog(DecodeString(210580));
            if (hasStartupFiles)
            {
                WriteLog(DecodeString(210630));
                EnsureDummyDocument();
                WriteLog(DecodeString(210722));
            }
            // On every path ToggleMaximize runs exactly once: before OpenFiles when toggleFirst is
            // true, after it otherwise, and before ProcessFiles when there are no startup files.
            bool toggleFirst = ShouldToggleFirst(commandArgs);
            if (hasStartupFiles && toggleFirst)
            {
                ToggleMaximize();
            }
            if (hasStartupFiles)
            {
                // Both branches call OpenFiles the same way; the verbose branch only adds log
                // lines around it.
                if (IsVerboseOpen(commandArgs))
                {
                    WriteLog(DecodeString(210810));
                    OpenFiles((string[])commandArgs);
                    WriteLog(DecodeString(210876));
                }
                else
                {
                    OpenFiles((string[])commandArgs);
                }
                if (!toggleFirst)
                {
                    ToggleMaximize();
                }
            }
            else
            {
                ToggleMaximize();
                // commandArgs is cast to string[] here as in the OpenFiles calls.
                ProcessFiles((string[])commandArgs);
            }
            WriteLog(DecodeString(210938));
            WriteLog((string)DecodeString(210984));
            WriteLog(DecodeString(211004));
        }
    }
}
