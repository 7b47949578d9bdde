/*
 * Runs scripted steps over the dock documents, captures on-screen images of documents and
 * controls, and logs layout state. ActivateDocument, CollectDocuments and PromptForInput each
 * select or check a visible ImageDockContent, activate and focus it, and store it with a before
 * value in a new state object. They then start a WinForms timer whose Tick handler on that object
 * carries the step on. Their failures are traced and passed to ReportShutdown with code 3.
 * RefreshDocuments and FlashTarget instead keep their progress in form fields, and HandleCommand
 * switches layouts by currentName, logging geometry through LogDocumentState around each switch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.Docking3;
using App.Docking5;
using Playback;
using WeifenLuo.WinFormsUI.Docking;

namespace App.Docking4
{
    public partial class MainForm : Form, Hosting.IDockHost
    {
        private void ActivateDocument(ImageDockContent document)
        {
            // The state object is created before the try so the step's data exists even when
            // activation fails.
            StepState state = new StepState();
            state.activeDoc = document;
            state.Owner = this;
            try
            {
                // A null document, or one whose window handle does not exist yet, ends the run
                // through ReportShutdown rather than letting Activate or Focus throw.
                if (state.activeDoc == null || !state.activeDoc.IsHandleCreated)
                {
                    TraceLine("激活文档失败：文档不可用");
                    ReportShutdown("文档不可用，无法继续", 3);
                    return;
                }

                // Activating, raising, repainting the panel and document, then focusing comes
                // first, so the before values below are read from the document as it looks once it
                // is in front.
                state.activeDoc.Activate();
                state.activeDoc.BringToFront();
                dockPanel.Refresh();
                state.activeDoc.Refresh();
                state.activeDoc.Focus();
                state.frameBefore = StepState.GetDocumentVersion(state.activeDoc);
                state.stateBefore = state.activeDoc.Text;
                state.stepTimer = new System.Windows.Forms.Timer();
                // The tick interval has a floor of 50 ms: an autoHideWidth of 30 gives 50, one of
                // 200 gives 200.
                state.stepTimer.Interval = Math.Max(50, autoHideWidth);
                state.stepTimer.Tick += new EventHandler(state.OnStepTick);
                state.stepTimer.Start();
            }
            catch (Exception exception)
            {
                TraceLine("激活文档异常：" + exception.GetType().Name + ": " + exception.Message);
                ReportShutdown("激活文档异常，无法继续", 3);
            }
        }

        /// <summary>
        /// Copies the document's client area from the screen into a PNG at path, and returns false
        /// when the area is empty or capture throws.
        /// </summary>
        private bool SaveDocumentImage(ImageDockContent document, string path)
        {
            // A null or disposed document, or an empty path, is treated as nothing to capture, and
            // the method returns true without touching the window.
            if (document == null || document.IsDisposed || string.IsNullOrEmpty(path))
            {
                return true;
            }

            // The form's TopMost value is saved here and written back on each exit path below:
            // empty bounds, success and exception.
            bool wasTopMost = TopMost;
            try
            {
                // CopyFromScreen reads whatever pixels are on screen, so the form is forced on top
                // and the document activated to keep other windows out of the captured area.
                TopMost = true;
                Show();
                Update();
                document.Activate();
                document.BringToFront();
                document.Focus();
                // Messages are pumped, then the thread waits 150 ms and pumps again, so pending
                // activation and paint work is drawn before the pixels are read.
                Application.DoEvents();
                System.Threading.Thread.Sleep(150);
                Application.DoEvents();

                // ClientRectangle has its origin at 0,0; a zero width or height means the document
                // has no visible area to capture.
                Rectangle bounds = document.ClientRectangle;
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    TraceLine($"获取文档窗口失败：{path}");
                    TopMost = wasTopMost;
                    return false;
                }

                // The client origin is converted to screen coordinates because CopyFromScreen
                // works in screen space.
                Point sourcePoint = document.PointToScreen(bounds.Location);
                using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        // Copies the whole client size to the bitmap's top-left corner; the bitmap
                        // and Graphics are disposed once the PNG is written.
                        graphics.CopyFromScreen(sourcePoint, Point.Empty, bounds.Size);
                        bitmap.Save(path, ImageFormat.Png);
                    }
                }

                TopMost = wasTopMost;
                TraceLine($"调试截图已保存：{path}，尺寸={bounds.Width}x{bounds.Height}，位置=({sourcePoint.X},{sourcePoint.Y}");
                return true;
            }
            catch (Exception exception)
            {
                TopMost = wasTopMost;
                TraceLine($"调试截图失败：{exception.GetType().Name}: {exception.Message}，文件={path}");
                return false;
            }
        }

        /// <summary>
        /// Does the same capture as SaveDocumentImage for any control, with the same result rules,
        /// but brings forward the containing form instead of setting TopMost.
        /// </summary>
        private bool SaveControlImage(Control target, string path)
        {
            if (target == null || target.IsDisposed || string.IsNullOrEmpty(path))
            {
                return true;
            }

            try
            {
                // CreateControl forces the control's handle to exist so that focusing it and
                // PointToScreen have a window to work on.
                target.CreateControl();
                // A Form target is used as its own window; otherwise the form that contains the
                // control is looked up, and it may be null.
                Form window = target as Form;
                if (window == null)
                {
                    window = target.FindForm();
                }

                if (window != null)
                {
                    window.Activate();
                    // The foreground call is made only when the window is visible.
                    if (window.Visible)
                    {
                        SetForegroundWindow(window.Handle);
                    }
                    window.Focus();
                }

                target.BringToFront();
                target.Focus();
                Application.DoEvents();
                System.Threading.Thread.Sleep(150);
                Application.DoEvents();

                // Beyond this check the capture steps match SaveDocumentImage.
                Rectangle bounds = target.ClientRectangle;
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    TraceLine($"获取模块窗口失败：{path}");
                    return false;
                }

                Point sourcePoint = target.PointToScreen(bounds.Location);
                using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(sourcePoint, Point.Empty, bounds.Size);
                        bitmap.Save(path, ImageFormat.Png);
                    }
                }

                TraceLine($"调试截图已保存：{path}，尺寸={bounds.Width}x{bounds.Height}，位置=({sourcePoint.X},{sourcePoint.Y}");
                return true;
            }
            catch (Exception exception)
            {
                TraceLine($"调试截图失败：{exception.GetType().Name}: {exception.Message}，文件={path}");
                return false;
            }
        }

        /// <summary>
        /// Needs at least two visible documents and makes the last one in dockPanel's content order
        /// the target.
        /// </summary>
        private void CollectDocuments()
        {
            ActiveDocState state = new ActiveDocState();
            state.Owner = this;
            try
            {
                state.docs = new List<ImageDockContent>();
                // Only visible, undisposed ImageDockContent items are kept; other content types
                // are skipped by the as-cast.
                for (int index = 0; index < dockPanel.Contents.Count; index++)
                {
                    ImageDockContent document = dockPanel.Contents[index] as ImageDockContent;
                    if (document != null && document.Visible && !document.IsDisposed)
                    {
                        state.docs.Add(document);
                    }
                }

                // With fewer than two candidates the run stops with code 3; for example, one
                // visible document reports a count of 1.
                if (state.docs.Count < 2)
                {
                    TraceLine("可用文档数量不足：" + state.docs.Count.ToString());
                    ReportShutdown("可用文档数量不足，无法继续", 3);
                    return;
                }

                // With three collected documents this picks index 2, the last one added.
                state.target = state.docs[state.docs.Count - 1];
                state.target.Activate();
                state.target.BringToFront();
                state.target.Focus();
                // Logs the chosen target next to whatever the panel currently reports as active,
                // which shows whether activation took effect.
                TraceLine("目标文档：" + state.target.TabText + "，当前活动文档：" + (dockPanel.ActiveContent == null ? "无" : ((DockContent)dockPanel.ActiveContent).TabText));
                state.shortcutTimer = new System.Windows.Forms.Timer();
                state.shortcutTimer.Interval = Math.Max(50, autoHideWidth);
                state.shortcutTimer.Tick += new EventHandler(state.OnDocumentTick);
                state.shortcutTimer.Start();
            }
            catch (Exception exception)
            {
                TraceLine("收集文档异常：" + exception.GetType().Name + ": " + exception.Message);
                ReportShutdown("收集文档异常，无法继续", 3);
            }
        }

        /// <summary>
        /// Needs at least one visible document, targets the last one, and places a test TextBox on
        /// the form before starting the filter timer.
        /// </summary>
        private void PromptForInput()
        {
            FormHelpers state = new FormHelpers();
            state.Owner = this;
            // Starting with input as null lets the catch block know whether a TextBox was created
            // and needs removing.
            state.input = null;
            try
            {
                List<ImageDockContent> documents = new List<ImageDockContent>();
                for (int index = 0; index < dockPanel.Contents.Count; index++)
                {
                    ImageDockContent document = dockPanel.Contents[index] as ImageDockContent;
                    if (document != null && document.Visible && !document.IsDisposed)
                    {
                        documents.Add(document);
                    }
                }

                if (documents.Count < 1)
                {
                    TraceLine("没有可用的文档：" + documents.Count.ToString());
                    ReportShutdown("没有可用的文档，无法继续", 3);
                    return;
                }

                state.target = documents[documents.Count - 1];
                state.target.Activate();
                state.target.BringToFront();
                state.target.Focus();
                // The count is read after the target is activated and before the TextBox exists.
                state.frameBefore = FormHelpers.GetDocumentCount(state.target);
                state.input = new TextBox();
                state.input.Name = "testInput";
                state.input.Text = "输入测试";
                // The TextBox sits in the form's top-left corner at 4,4 and is 80 by 20 pixels.
                state.input.Bounds = new Rectangle(4, 4, 80, 20);
                // Adding it to the form's Controls makes the form its parent; CreateControl and
                // BringToFront then give it a handle and put it above sibling controls.
                Controls.Add(state.input);
                state.input.CreateControl();
                state.input.BringToFront();
                state.shortcutTimer = new System.Windows.Forms.Timer();
                state.shortcutTimer.Interval = Math.Max(50, autoHideWidth);
                state.shortcutTimer.Tick += new EventHandler(state.OnFilterTick);
                state.shortcutTimer.Start();
            }
            catch (Exception exception)
            {
                // On failure the TextBox is detached and disposed so it does not stay on the form.
                if (state.input != null)
                {
                    Controls.Remove(state.input);
                    state.input.Dispose();
                }
                TraceLine("输入测试异常：" + exception.GetType().Name + ": " + exception.Message);
                ReportShutdown("输入测试异常，无法继续", 3);
            }
        }

        /// <summary>
        /// Rebuilds the pages field from the visible documents, optionally shows and adjusts one
        /// document, then restarts paging from index 0 on the iconSource timer.
        /// </summary>
        private void RefreshDocuments(ImageDockContent document)
        {
            // Each call replaces the pages list instead of adding to the earlier one.
            pages = new List<ImageDockContent>();
            for (int index = 0; index < dockPanel.Contents.Count; index++)
            {
                ImageDockContent page = dockPanel.Contents[index] as ImageDockContent;
                if (page != null && page.Visible && !page.IsDisposed)
                {
                    pages.Add(page);
                }
            }

            // With no pages the method requests close rather than ReportShutdown, and no timer is
            // started.
            if (pages.Count == 0)
            {
                TraceLine("没有可显示的页面");
                RequestClose("没有可显示的页面");
                return;
            }

            // A null document skips the show step but still restarts paging over the collected
            // pages.
            if (document != null)
            {
                document.Show(dockPanel);
                document.BringToFront();
                if (isAutoHideEnabled)
                {
                    // The height is the larger of minHeight and ten times MaxPages: with MaxPages
                    // 12 and minHeight 200 it is 200; with MaxPages 30 it is 300.
                    document.Height = Math.Max(minHeight, MaxPages * 10);
                    TraceLine("已调整文档高度");
                    new FramePlayer(document).Pause();
                    TraceLine("已暂停播放");
                }
            }

            // Counters and pageIndex are reset before the timer starts, so the first UpdatePages
            // tick begins at page 0.
            ResetCounters();
            pageIndex = 0;
            iconSource = new System.Windows.Forms.Timer();
            // Unlike the step timers, this interval takes autoHideWidth directly, with no 50 ms
            // floor.
            iconSource.Interval = autoHideWidth;
            iconSource.Tick += new EventHandler(UpdatePages);
            TraceLine("页面数量：" + pages.Count.ToString());
            iconSource.Start();
        }

        /// <summary>
        /// Does nothing when flashing is turned off or no document is given.
        /// </summary>
        private void FlashTarget(ImageDockContent document)
        {
            if (!isEnabled || document == null)
            {
                return;
            }

            // The document and a zeroed flash count are stored in fields, and OnFlashTick then
            // runs every 350 ms.
            imageCache = document;
            flashCount = 0;
            flashTimer = new System.Windows.Forms.Timer();
            flashTimer.Interval = 350;
            flashTimer.Tick += new EventHandler(OnFlashTick);
            flashTimer.Start();
        }

        /// <summary>
        /// A currentName of Normal, in any letter case, applies the normal layout once; Maximized
        /// applies the maximized layout and then returns to normal. Any other value logs only the
        /// first state.
        /// </summary>
        private void HandleCommand(ImageDockContent document)
        {
            LogDocumentState("处理命令前", document);
            if (string.Equals(currentName, "Normal", StringComparison.OrdinalIgnoreCase))
            {
                ApplyNormalLayout();
                // Pumping messages after each layout change lets the resize be processed before
                // the geometry is logged.
                Application.DoEvents();
                LogDocumentState("常规布局已应用", document);
                return;
            }

            if (!string.Equals(currentName, "Maximized", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            ApplyMaximizedLayout();
            Application.DoEvents();
            LogDocumentState("最大化布局已应用", document);
            ApplyNormalLayout();
            Application.DoEvents();
            LogDocumentState("已恢复常规布局", document);
        }

        /// <summary>
        /// Writes one trace line with the form's window state, desktop bounds and client size,
        /// followed by panel and document details, each replaced by a none marker when the object
        /// is null.
        /// </summary>
        private void LogDocumentState(string title, ImageDockContent document)
        {
            string documentInfo;
            if (document == null)
            {
                documentInfo = "，文档=无";
            }
            else
            {
                // Logs the document's size, bounds, hidden flag, dock state, whether it has a
                // pane, and its title.
                documentInfo = "，文档尺寸=" + document.Size.Width.ToString() + "x" + document.Size.Height.ToString()
                    + "，文档位置=" + document.Bounds.X.ToString() + "," + document.Bounds.Y.ToString() + "," + document.Bounds.Width.ToString() + "x" + document.Bounds.Height.ToString()
                    + "，隐藏=" + document.IsHidden.ToString()
                    + "，停靠状态=" + document.DockState.ToString()
                    + "，无窗格=" + (document.Pane == null).ToString()
                    + "，标题=" + document.Text;
            }

            string panelInfo;
            if (dockPanel == null)
            {
                panelInfo = "，停靠面板=无";
            }
            else
            {
                panelInfo = "，停靠面板尺寸=" + dockPanel.ClientSize.Width.ToString() + "x" + dockPanel.ClientSize.Height.ToString()
                    + "，停靠面板位置=" + dockPanel.Bounds.X.ToString() + "," + dockPanel.Bounds.Y.ToString() + "," + dockPanel.Bounds.Width.ToString() + "x" + dockPanel.Bounds.Height.ToString();
            }

            TraceLine(title + "，窗口状态=" + WindowState.ToString()
                + "，窗口位置=" + DesktopBounds.X.ToString() + "," + DesktopBounds.Y.ToString() + "," + DesktopBounds.Width.ToString() + "x" + DesktopBounds.Height.ToString()
                + "，客户区=" + ClientSize.Width.ToString() + "x" + ClientSize.Height.ToString()
                + panelInfo + documentInfo);
        }

        /// <summary>
        /// Wraps the single path in a one-element array and passes it, with the state, to the
        /// three-argument overload.
        /// </summary>
        private ImageDockContent OpenDocument(string path, AnimatedImagePanel.DeviceState state)
        {
            return OpenDocument(path, new string[] { path }, state);
        }
    }
}
