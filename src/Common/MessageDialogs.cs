/*
 * Builds and shows modal Windows Forms dialogs in place of MessageBox: a message dialog sized to
 * its text, and an input dialog with one editable row per ConfigEntry. The MessageBox-style
 * methods map an icon to a DialogKind and call ShowCustomDialog. Both builders create buttons
 * through AddStandardButtons, using captions from GetButtonTexts for the language GetUiLanguage
 * picks, and show the form through ShowFormDialog. Text and number edits are debounced through a
 * static timer map that FlushDebounce drains on closing. Static closing listeners run only on an
 * accepted close and can cancel it.
 */
using ad;
using App.Gallery;
using App.Settings;
using App.Theming;
using ControlTheming;
using ir;
using t;
using z;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Common
{
    public static partial class MessageDialogs
    {
        // 对话框通过确认按钮关闭前触发的监听器
        private static Action<object, ConfigEntry.ChangeEventArgs> closingListeners;

        /// <summary>
        /// 用于防抖的静态存储
        /// </summary>
        private static Dictionary<Control, Timer> _debounceTimers;

        // Windows API：设置窗口属性（深色模式、标题栏颜色）
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmAttribute dwAttribute, ref int pvAttribute, int cbAttribute);

        /// <summary>
        /// 注册对话框确认关闭前的监听器
        /// </summary>
        public static void AddClosingListener(Action<object, ConfigEntry.ChangeEventArgs> listener)
        {
            // All listeners are combined into one static multicast delegate shared by every input
            // dialog; adding the same delegate twice makes it run twice on each accepted close.
            closingListeners += listener;
        }

        /// <summary>
        /// 移除对话框确认关闭前的监听器
        /// </summary>
        public static void RemoveClosingListener(Action<object, ConfigEntry.ChangeEventArgs> listener)
        {
            // Removes the last added copy of the delegate; removing one that was never added
            // leaves the combined delegate unchanged.
            closingListeners -= listener;
        }

        /// <summary>
        /// 清除全部关闭监听器
        /// </summary>
        private static void ClearClosingListeners()
        {
            // Discards the combined delegate, so later accepted closes of input dialogs invoke no
            // listener at all.
            closingListeners = null;
        }

        #region 兼容性方法

        /// <summary>
        /// 显示错误信息框
        /// </summary>
        /// <param name="text">错误信息</param>
        /// <returns>对话框结果</returns>
        public static DialogResult ShowError(object text)
        {
            // Exclamation maps to the Warning kind in ShowMessage; the title is empty and the only
            // button is OK.
            return ShowMessage(text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
        }

        /// <summary>
        /// 显示异常信息框
        /// </summary>
        /// <param name="exception">异常对象</param>
        /// <param name="showStackTrace">是否显示异常的堆栈跟踪</param>
        /// <returns>对话框结果</returns>
        public static DialogResult ShowException(object exception, bool showStackTrace = true)
        {
            // The argument must be an Exception: any other object makes this cast throw, and null
            // makes the next statement throw when it reads Message.
            Exception ex = (Exception)exception;
            // With showStackTrace the text is the message, a resource separator and the stack
            // trace; the Hand icon selects the Error kind.
            return ShowMessage(
                ex.Message + (showStackTrace ? ResourceStrings.agwv(8610) + ex.StackTrace : ""),
                ResourceStrings.agwv(8618),
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand,
                true);
        }

        /// <summary>
        /// 显示信息框（按系统图标选择对话框类型）
        /// </summary>
        /// <param name="text">信息内容</param>
        /// <param name="caption">信息框标题</param>
        /// <param name="buttons">按钮组合方式</param>
        /// <param name="icon">显示的图标</param>
        /// <param name="standardOrder">为 false 时“是/否”类按钮倒序排列</param>
        /// <returns>用户点击的按钮对应的对话框结果</returns>
        public static DialogResult ShowMessage(
            object text,
            object caption,
            MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.Asterisk,
            bool standardOrder = true)
        {
            DialogKind kind;
            // MessageBoxIcon aliases share values (Information equals Asterisk, Warning equals
            // Exclamation, Error and Stop equal Hand), so each alias picks the same kind; None and
            // any other value give DialogKind.None.
            switch (icon)
            {
                case MessageBoxIcon.Asterisk:
                    kind = DialogKind.Information;
                    break;
                case MessageBoxIcon.Exclamation:
                    kind = DialogKind.Warning;
                    break;
                case MessageBoxIcon.Hand:
                    kind = DialogKind.Error;
                    break;
                case MessageBoxIcon.Question:
                    kind = DialogKind.Question;
                    break;
                default:
                    kind = DialogKind.None;
                    break;
            }
            // The result is the DialogResult the form carries when ShowCustomDialog's modal loop
            // ends.
            return ShowCustomDialog(text, caption, kind, buttons, standardOrder);
        }
        #endregion

        /// <summary>
        /// 显示带本地化按钮文本的信息框
        /// </summary>
        /// <param name="text">消息内容</param>
        /// <param name="caption">窗口标题</param>
        /// <param name="kind">对话框类型</param>
        /// <param name="buttons">按钮类型（决定显示哪些按钮）</param>
        /// <param name="standardOrder">为 false 时“是/否”类按钮倒序排列</param>
        /// <returns>对话框结果</returns>
        public static DialogResult ShowCustomDialog(
            object text,
            object caption,
            DialogKind kind,
            MessageBoxButtons buttons = MessageBoxButtons.OK,
            bool standardOrder = true)
        {
            #region 窗口
            // The starting size is replaced later by a ClientSize computed from the message;
            // caption must be a string or null for the cast to succeed.
            Form form = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                Text = (string)caption,
                ShowIcon = false,
                Width = 380,
                Height = 170
            };
            #endregion

            #region 按钮
            //按钮国际化本地选择
            string language = GetUiLanguage(ResourceStrings.agwv(8634));
            // The caption map comes from the language GetUiLanguage picks, with the same resource
            // identifier passed as its fallback.
            Dictionary<string, string> buttonLocale = GetButtonTexts(language);
            List<Button> cmdButtons = new List<Button>();
            AddStandardButtons(form, cmdButtons, buttonLocale, buttons);

            // Reversing changes only the left-to-right order; AcceptButton and CancelButton still
            // point to the same Button objects, so Enter still gives Yes and Escape still gives No
            // or Cancel.
            if (!standardOrder && (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel))
            {
                cmdButtons.Reverse();
            }

            foreach (Button cmd in cmdButtons)
            {
                cmd.AutoSize = false;
                // Width is the caption's preferred width plus 22 px, never below 90 px (a 50 px
                // caption gives 90, a 100 px caption gives 122); the fixed 32 px height is what
                // the height sum below assumes.
                cmd.Size = new Size(Math.Max(90, cmd.PreferredSize.Width + 22), 32);
                form.Controls.Add(cmd);
            }
            #endregion

            #region 消息
            // Text is measured and drawn at 10 pt in the form's default font family.
            Font font = new Font(form.Font.FontFamily, 10f, FontStyle.Regular);
            int textLeft = 20;
            int textMaxWidth = 560 - textLeft - 20; // 最大可用文本宽度
            // An empty or null message is measured with a resource placeholder so the layout still
            // gets a non-zero size, while the label keeps showing the real text.
            string measureText = string.IsNullOrEmpty((string)text) ? ResourceStrings.agwv(8688) : (string)text;
            // The first pass wraps at the widest allowed text width, 560 - 20 - 20 = 520 px, to
            // find how wide the form must be.
            Size textSize = TextRenderer.MeasureText(measureText, font, new Size(textMaxWidth, 0), TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);

            // Form width is the text width plus 20 px left, 20 px right and 8 px slack, clamped to
            // 380..560: text 200 px wide gives 248, raised to 380; text 600 px wide is capped at
            // 560.
            int formWidth = Math.Min(560, Math.Max(380, textLeft + textSize.Width + 20 + 8));
            int textAvailableWidth = formWidth - textLeft - 20;
            // A second measurement is taken at the width the label really gets, because a narrower
            // width can wrap into more lines; a 380 px form gives 380 - 40 = 340 px.
            textSize = TextRenderer.MeasureText(measureText, font, new Size(textAvailableWidth, 0), TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);

            // Four pixels of slack are added, and the band is never lower than 48 px, so a
            // one-line message still fills it.
            int textHeight = Math.Max(48, textSize.Height + 4);
            int f = 20 + textHeight + 18 + 32 + 18; // 20(顶部边距)+文本高度+间距+按钮+间距
            // ClientSize sets the area inside the border; with the minimum text height of 48, f is
            // 20 + 48 + 18 + 32 + 18 = 136.
            form.ClientSize = new Size(formWidth, Math.Max(132, f)); // 最小高度确保显示完整

            // The label covers exactly the measured box and centres its text both ways, so short
            // text sits in the middle of the band.
            Label lblMessage = new Label
            {
                Text = (string)text,
                AutoSize = false,
                BackColor = Color.Transparent,
                Font = font,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(textLeft, 20),
                Size = new Size(textAvailableWidth, textHeight)
            };
            form.Controls.Add(lblMessage);
            #endregion

            #region 最终显示
            ThemeApplier.WrapAsThemedForm(form);
            SetupDarkTitleBar(form);
            // Buttons are placed only after the form is wrapped and its title bar set up, against
            // the ClientSize it has at that point.
            LayoutButtons(form, cmdButtons, 18, 10);
            // Every later resize repeats the same bottom-right placement, so the buttons follow
            // the client area.
            form.Resize += (sender, args) => { LayoutButtons(form, cmdButtons, 18, 10); };
            // Blocks until the dialog closes; closing from the title bar gives Cancel, as usual
            // for a modal form.
            return ShowFormDialog(form);
            #endregion
        }

        /// <summary>
        /// 按按钮类型创建按钮，并设置窗体的确认/取消按钮
        /// </summary>
        private static void AddStandardButtons(Form form, List<Button> cmdButtons, Dictionary<string, string> buttonLocale, MessageBoxButtons buttons)
        {
            // Each case adds buttons from left to right and makes the first one AcceptButton; when
            // there are several, CancelButton is the last one. AbortRetryIgnore builds only Retry
            // and Abort, and any value not listed adds no buttons and sets neither property.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    // The dictionary indexer throws KeyNotFoundException for a key that the
                    // language map lacks.
                    cmdButtons.Add(CreateButton(DialogResult.OK, buttonLocale[ResourceStrings.agwv(7840)]));
                    form.AcceptButton = cmdButtons[0];
                    break;
                case MessageBoxButtons.YesNo:
                    cmdButtons.Add(CreateButton(DialogResult.Yes, buttonLocale[ResourceStrings.agwv(8670)]));
                    cmdButtons.Add(CreateButton(DialogResult.No, buttonLocale[ResourceStrings.agwv(8680)]));
                    form.AcceptButton = cmdButtons[0];
                    form.CancelButton = cmdButtons[1];
                    break;
                case MessageBoxButtons.OKCancel:
                    cmdButtons.Add(CreateButton(DialogResult.OK, buttonLocale[ResourceStrings.agwv(7840)]));
                    cmdButtons.Add(CreateButton(DialogResult.Cancel, buttonLocale[ResourceStrings.agwv(7866)]));
                    form.AcceptButton = cmdButtons[0];
                    form.CancelButton = cmdButtons[1];
                    break;
                case MessageBoxButtons.YesNoCancel:
                    cmdButtons.Add(CreateButton(DialogResult.Yes, buttonLocale[ResourceStrings.agwv(8670)]));
                    cmdButtons.Add(CreateButton(DialogResult.No, buttonLocale[ResourceStrings.agwv(8680)]));
                    cmdButtons.Add(CreateButton(DialogResult.Cancel, buttonLocale[ResourceStrings.agwv(7866)]));
                    form.AcceptButton = cmdButtons[0];
                    form.CancelButton = cmdButtons[2];
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    cmdButtons.Add(CreateButton(DialogResult.Retry, buttonLocale[ResourceStrings.agwv(8642)]));
                    cmdButtons.Add(CreateButton(DialogResult.Abort, buttonLocale[ResourceStrings.agwv(8656)]));
                    form.AcceptButton = cmdButtons[0];
                    form.CancelButton = cmdButtons[1];
                    break;
                case MessageBoxButtons.RetryCancel:
                    cmdButtons.Add(CreateButton(DialogResult.Retry, buttonLocale[ResourceStrings.agwv(8642)]));
                    cmdButtons.Add(CreateButton(DialogResult.Cancel, buttonLocale[ResourceStrings.agwv(7866)]));
                    form.AcceptButton = cmdButtons[0];
                    form.CancelButton = cmdButtons[1];
                    break;
            }
        }

        /// <summary>
        /// 创建对话框按钮
        /// </summary>
        private static Button CreateButton(DialogResult result, string text)
        {
            // A Top|Right anchor keeps the button at a fixed distance from its parent's right edge
            // when the parent is resized; clicking it closes a modal form with this DialogResult.
            return new Button
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                DialogResult = result,
                Text = text
            };
        }

        /// <summary>
        /// 设置窗体的深色标题栏（句柄创建时与窗口激活时再次应用）
        /// </summary>
        /// <param name="sender">窗体</param>
        static void SetupDarkTitleBar(object sender)
        {
            // Any object is accepted but cast to Form, so a non-Form throws; null and disposed
            // forms are ignored.
            if (sender == null) return;
            Form form = (Form)sender;
            if (form.IsDisposed) return;
            // If the handle already exists the attributes are applied now; otherwise HandleCreated
            // applies them once ShowDialog creates the window.
            if (form.IsHandleCreated) ApplyDarkMode(form.Handle);
            form.HandleCreated += (s, e) => { if (s is Form created && created.IsHandleCreated) ApplyDarkMode(created.Handle); };
            // Activated applies them again each time the window is activated; each call of this
            // method adds another pair of handlers.
            form.Activated += (s, e) => { if (s is Form activated && activated.IsHandleCreated) ApplyDarkMode(activated.Handle); };
        }

        /// <summary>
        /// 为窗口句柄开启深色模式并设置边框、标题栏与标题文字颜色
        /// </summary>
        static void ApplyDarkMode(IntPtr hwnd)
        {
            // A zero handle names no window to style.
            if (hwnd == IntPtr.Zero) return;
            int useDarkMode = 1;
            // Without dwmapi (Mono on Linux) the title bar keeps the system look.
            try
            {
                // The last argument is the byte size of the int passed by reference; the return
                // code is ignored, so a refused attribute simply leaves that part of the frame as
                // it was.
                DwmSetWindowAttribute(hwnd, DwmAttribute.UseImmersiveDarkMode, ref useDarkMode, 4);
                SetWindowAttribute(hwnd, DwmAttribute.BorderColor, ThemeApplier.DarkestShade);
                SetWindowAttribute(hwnd, DwmAttribute.CaptionColor, ThemeApplier.DarkestShade);
                SetWindowAttribute(hwnd, DwmAttribute.TextColor, ThemeApplier.LightText);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        /// <summary>
        /// Windows API 调用封装：设置窗口颜色属性
        /// </summary>
        static void SetWindowAttribute(IntPtr hwnd, DwmAttribute attr, Color color)
        {
            // Packs the colour as a Win32 COLORREF with red in the low byte and blue in the third,
            // dropping alpha: R=0x20, G=0x30, B=0x40 gives 0x00403020.
            int colorValue = color.R | (color.G << 8) | (color.B << 16);
            DwmSetWindowAttribute(hwnd, attr, ref colorValue, sizeof(int));
        }

        /// <summary>
        /// 水平右对齐按钮组
        /// </summary>
        /// <param name="form">窗体（按钮父控件，用于获取窗口尺寸）</param>
        /// <param name="buttons">按钮列表（将按此水平对齐）</param>
        /// <param name="bottomMargin">按钮与窗口底部的距离</param>
        /// <param name="buttonSpacing">按钮之间的水平间距</param>
        static void LayoutButtons(object form, List<Button> buttons, int bottomMargin, int buttonSpacing)
        {
            // 计算按钮区域总宽度（含间距）
            int o = 0;
            // Two 90 px buttons with 10 px spacing give 90 + 10 + 90 = 190.
            for (int ah = 0; ah < buttons.Count; ah++) o += buttons[ah].Width + (ah == 0 ? 0 : buttonSpacing);
            // 计算起始X坐标（右对齐显示）
            int x = ((Form)form).ClientSize.Width - 20 - o;
            // All buttons share one row whose top comes from the first button's height: a 136 px
            // client height, an 18 px margin and 32 px buttons give y = 86; with a 380 px width
            // and the 190 above, x starts at 380 - 20 - 190 = 170.
            int y = ((Form)form).ClientSize.Height - bottomMargin - (buttons.Count > 0 ? buttons[0].Height : 0);
            // 设置按钮位置
            foreach (var btn in buttons)
            {
                btn.Location = new Point(x, y);
                // Each following button starts spacing px right of the previous right edge, giving
                // 170 and then 270 in the example.
                x = btn.Right + buttonSpacing;
            }
        }

        /// <summary>
        /// 显示可编辑键值列表的对话框
        /// </summary>
        /// <param name="caption">窗口标题</param>
        /// <param name="message">列表上方显示的消息</param>
        /// <param name="entries">键：显示名、值：显示值（编辑结果回写）</param>
        /// <param name="kind">对话框类型（决定左下角图标）</param>
        /// <param name="buttons">显示按钮</param>
        /// <returns>对话框结果</returns>
        public static DialogResult ShowInputDialog(
            object caption,
            object message,
            ref List<ConfigEntry> entries,
            DialogKind kind = DialogKind.None,
            MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            #region 窗口
            // Width 340 is used here and again for the final ClientSize; caption must be a string
            // or null.
            Form form = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                Text = (string)caption,
                Width = 340,
                Height = 170
            };
            // The host supplies the colour scheme and the dark-scheme check that the controls
            // below use.
            PanelHost host = new PanelHost(form, true, false);
            // One ErrorProvider serves every row and shows each entry's note beside its input.
            ErrorProvider err = new ErrorProvider(); //错误提示
            ImageGallery gallery = new ImageGallery();
            ColorScheme palette = (ColorScheme)host.GetColorScheme();
            #endregion

            #region 按钮区与图标
            // The bottom strip holds the icon and the command buttons; its 48 px height is part of
            // the final client height.
            Panel buttonPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 48,
                BackColor = palette.GetControlLightLightColor(),
                ForeColor = palette.GetControlTextColor()
            };
            form.Controls.Add(buttonPanel);

            // For any kind other than None, a 48x48 zoomed image looked up by the kind is placed
            // at the strip's left and brought in front of any overlapping button.
            if (kind != DialogKind.None)
            {
                PictureBox icoErr = new PictureBox
                {
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(48, 48)
                };
                icoErr.Image = (Image)gallery.FindImageByKey(kind);
                buttonPanel.Controls.Add(icoErr);
                icoErr.SetBounds(0, 2, 48, 48);
                icoErr.BringToFront();
            }
            #endregion

            #region 按钮
            //按钮国际化本地选择
            string language = GetUiLanguage(ResourceStrings.agwv(8634));
            Dictionary<string, string> buttonLocale = GetButtonTexts(language);
            List<Button> cmdButtons = new List<Button>();
            AddStandardButtons(form, cmdButtons, buttonLocale, buttons);

            // Unlike ShowCustomDialog, the buttons keep their default size here; they sit 4 px
            // apart and 4 px from the strip's right edge.
            const int spacing = 4;
            int totalWidth = 0;
            for (int b = 0; b < cmdButtons.Count; b++) totalWidth += cmdButtons[b].Width + (b == 0 ? 0 : spacing);
            // left is based on the strip's width at this moment; the Top|Right anchor from
            // CreateButton moves the buttons along with the right edge when the form is resized at
            // the end.
            int left = buttonPanel.ClientSize.Width - spacing - totalWidth;

            foreach (Button cmd in cmdButtons)
            {
                // The accept button gets a flat, borderless look, with accent hover and press
                // colours at alpha 100 and 150.
                if (form.AcceptButton == cmd)
                {
                    cmd.FlatStyle = FlatStyle.Flat;
                    cmd.FlatAppearance.BorderColor = palette.GetThemeAccentColor();
                    cmd.FlatAppearance.BorderSize = 0;
                    cmd.FlatAppearance.MouseOverBackColor = Color.FromArgb(100, palette.GetThemeAccentLight());
                    cmd.FlatAppearance.MouseDownBackColor = Color.FromArgb(150, palette.GetThemeAccentLight());
                }
                else
                {
                    // Other buttons keep their FlatStyle, and their FlatAppearance border settings
                    // only show while that style is Flat.
                    cmd.FlatAppearance.BorderColor = palette.Control;
                    cmd.FlatAppearance.BorderSize = 1;
                }
                buttonPanel.Controls.Add(cmd);
                // Buttons are centred vertically in the strip: a 23 px button gets y = (48 - 23) /
                // 2 = 12 with integer division.
                cmd.Location = new Point(left, (buttonPanel.Height - cmd.Height) / 2);
                left = cmd.Right + spacing;
            }
            #endregion

            #region 消息
            // A 24 px band docked to the top; its height counts in the final client height.
            Label lblMessage = new Label
            {
                Dock = DockStyle.Top,
                Text = (string)message,
                AutoSize = false,
                Height = 24,
                TextAlign = ContentAlignment.MiddleCenter
            };
            form.Controls.Add(lblMessage);
            #endregion

            #region 键值表格
            // Labels go in an auto-sized column and inputs in a fixed-width one; AutoSize with
            // GrowAndShrink lets the table's height follow its rows.
            TableLayoutPanel panOperations = new TableLayoutPanel
            {
                Size = new Size(form.ClientSize.Width - 20, 50),
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = palette.GetControlColor(),
                AutoSize = true,
                ColumnCount = 2,
                Location = new Point(10, lblMessage.Location.Y + lblMessage.Height + 4) //上边界4px
            };
            form.Controls.Add(panOperations);
            panOperations.ColumnStyles.Clear();
            panOperations.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panOperations.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute));
            // The input column gets the client width minus 120 px, with the rest left to the label
            // column.
            panOperations.ColumnStyles[1].Width = form.ClientSize.Width - 120;
            // No RowStyles are added, so every row keeps default sizing.
            panOperations.RowStyles.Clear();

            // Text and number inputs write to their entry only after 1000 ms without a further
            // change; date, time, check box and option inputs write on every change.
            int changeDelay = 1000; //防抖间隔（毫秒）
            int row = 0;

            // 遍历键值对列表构建行
            foreach (ConfigEntry entry in entries)
            {
                // 键（标签）
                Label label = new Label
                {
                    Text = entry.Key,
                    AutoSize = false,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                Control input = null;
                // The entry's kind selects the input control. Each handler writes the control's
                // value into entry.Value and then shows entry.Value back in the control, so any
                // change the entry makes on assignment becomes visible.
                ConfigEntry.EntryKind entryKind = entry.GetKind();

                // 根据值类型添加对应控件
                if (entryKind == ConfigEntry.EntryKind.Text)
                {
                    TextBox textBox = new TextBox
                    {
                        Text = entry.Value,
                        Dock = DockStyle.Fill,
                        TextAlign = HorizontalAlignment.Center
                    };
                    input = textBox;
                    // Each change restarts this box's one-second timer, so quickly typing three
                    // characters produces a single write with the final text.
                    textBox.TextChanged += (sender, args) => Debounce((TextBox)input, changeDelay, box =>
                    {
                        entry.Value = ((TextBox)sender).Text;
                        ((TextBox)sender).Text = entry.Value;
                        // Shows the entry's note next to the box; an empty note clears the error.
                        err.SetError(input, entry.GetNote());
                    });
                }
                else if (entryKind == ConfigEntry.EntryKind.Hide)
                {
                    // Same as the text case, but the input is masked with the system password
                    // character.
                    TextBox passwordBox = new TextBox
                    {
                        Text = entry.Value,
                        Dock = DockStyle.Fill,
                        UseSystemPasswordChar = true,
                        TextAlign = HorizontalAlignment.Center
                    };
                    input = passwordBox;
                    passwordBox.TextChanged += (sender, args) => Debounce((TextBox)input, changeDelay, box =>
                    {
                        entry.Value = ((TextBox)sender).Text;
                        ((TextBox)sender).Text = entry.Value;
                        err.SetError(input, entry.GetNote());
                    });
                }
                else if (entryKind == ConfigEntry.EntryKind.NumberButton)
                {
                    // Integer input spans the full Int32 range with no decimals; the stored text
                    // must parse as an Int32 under the current culture, or Convert throws.
                    NumericUpDown integerBox = new NumericUpDown
                    {
                        Minimum = int.MinValue,
                        Maximum = int.MaxValue,
                        TextAlign = HorizontalAlignment.Center,
                        Value = Convert.ToInt32(entry.Value),
                        ThousandsSeparator = true,
                        Dock = DockStyle.Fill,
                        DecimalPlaces = 0
                    };
                    input = integerBox;
                    integerBox.ValueChanged += (sender, args) => Debounce((NumericUpDown)input, changeDelay, box =>
                    {
                        // decimal.ToString uses the current culture, which is also the culture
                        // Convert.ToInt32 reads it back with.
                        entry.Value = ((NumericUpDown)sender).Value.ToString();
                        ((NumericUpDown)sender).Value = Convert.ToInt32(entry.Value);
                        err.SetError(input, entry.GetNote());
                    });
                }
                else if (entryKind == ConfigEntry.EntryKind.Number)
                {
                    // Two decimal places within Int32 bounds; a stored value outside that range
                    // makes the Value setter throw.
                    NumericUpDown decimalBox = new NumericUpDown
                    {
                        Minimum = int.MinValue,
                        Maximum = int.MaxValue,
                        TextAlign = HorizontalAlignment.Center,
                        Value = Convert.ToDecimal(entry.Value),
                        ThousandsSeparator = false,
                        Dock = DockStyle.Fill,
                        DecimalPlaces = 2
                    };
                    input = decimalBox;
                    decimalBox.ValueChanged += (sender, args) => Debounce((NumericUpDown)input, changeDelay, box =>
                    {
                        entry.Value = ((NumericUpDown)sender).Value.ToString();
                        ((NumericUpDown)sender).Value = Convert.ToDecimal(entry.Value);
                        err.SetError(input, entry.GetNote());
                    });
                }
                else if (entryKind == ConfigEntry.EntryKind.Date)
                {
                    // Short date format with calendar colours from the palette; the stored text
                    // must parse as a date under the current culture.
                    DateTimePicker datePicker = new DateTimePicker
                    {
                        Value = Convert.ToDateTime(entry.Value),
                        Dock = DockStyle.Fill,
                        Format = DateTimePickerFormat.Short,
                        CalendarForeColor = palette.GetControlTextColor(),
                        CalendarMonthBackground = palette.Control,
                        CalendarTitleBackColor = palette.GetControlLightLightColor(),
                        CalendarTitleForeColor = palette.GetControlTextColor()
                    };
                    input = datePicker;
                    datePicker.ValueChanged += (sender, args) =>
                    {
                        // DateTime.ToString writes date and time in the current culture's general
                        // format, which Convert.ToDateTime reads back.
                        entry.Value = ((DateTimePicker)sender).Value.ToString();
                        ((DateTimePicker)sender).Value = Convert.ToDateTime(entry.Value);
                        err.SetError(input, entry.GetNote());
                        // Date and time rows set the left icon alignment again inside the handler,
                        // in addition to once when the row is added.
                        err.SetIconAlignment(input, ErrorIconAlignment.MiddleLeft);
                    };
                }
                else if (entryKind == ConfigEntry.EntryKind.Time)
                {
                    // Same as the date case, but it shows only the time and keeps the default
                    // calendar colours.
                    DateTimePicker timePicker = new DateTimePicker
                    {
                        Value = Convert.ToDateTime(entry.Value),
                        Dock = DockStyle.Fill,
                        Format = DateTimePickerFormat.Time
                    };
                    input = timePicker;
                    timePicker.ValueChanged += (sender, args) =>
                    {
                        entry.Value = ((DateTimePicker)sender).Value.ToString();
                        ((DateTimePicker)sender).Value = Convert.ToDateTime(entry.Value);
                        err.SetError(input, entry.GetNote());
                        err.SetIconAlignment(input, ErrorIconAlignment.MiddleLeft);
                    };
                }
                else if (entryKind == ConfigEntry.EntryKind.CheckBox)
                {
                    // The key appears both in the label column and as the check box's own text.
                    CheckBox checkBox = new CheckBox
                    {
                        Checked = Convert.ToBoolean(entry.Value),
                        Dock = DockStyle.Fill,
                        Text = entry.Key
                    };
                    input = checkBox;
                    checkBox.CheckedChanged += (sender, args) =>
                    {
                        // bool.ToString gives "True" or "False", and Convert.ToBoolean reads both
                        // back.
                        entry.Value = ((CheckBox)sender).Checked.ToString();
                        ((CheckBox)sender).Checked = Convert.ToBoolean(entry.Value);
                        err.SetError(input, entry.GetNote());
                    };
                }
                else if (entryKind == ConfigEntry.EntryKind.Options)
                {
                    // Items come from the entry's children, with value and display member names
                    // from resources; the flat style is used under a dark scheme.
                    ChoiceBox choiceBox = new ChoiceBox
                    {
                        DataSource = entry.GetChildren(),
                        ValueMember = ResourceStrings.agwv(8694),
                        DisplayMember = ResourceStrings.agwv(8708),
                        Dock = DockStyle.Fill,
                        BackColor = palette.Control,
                        ButtonColor = palette.GetControlLightLightColor(),
                        ForeColor = palette.GetControlTextColor(),
                        SelectedValue = entry.Value,
                        DropDownStyle = ComboBoxStyle.DropDownList,
                        FlatStyle = host.IsDarkScheme() ? FlatStyle.Flat : FlatStyle.Standard
                    };
                    input = choiceBox;
                    choiceBox.SelectedValueChanged += (sender, args) =>
                    {
                        // Convert.ToString turns a null selection into an empty string, so having
                        // no selection stores an empty value.
                        entry.Value = Convert.ToString(((ComboBox)sender).SelectedValue);
                        ((ComboBox)sender).SelectedValue = entry.Value;
                        err.SetError(input, entry.GetNote());
                    };
                }

                // The label goes in column 0 and the input in column 1 of the same row.
                panOperations.Controls.Add(label, 0, row);
                panOperations.Controls.Add(input, 1, row);
                err.SetIconAlignment(input, ErrorIconAlignment.MiddleLeft);
                // The selection set in the initializer can be lost before the list is bound, so
                // the combo box is created once it has a parent and the stored value is selected
                // again.
                if (input is ComboBox comboBox)
                {
                    comboBox.CreateControl();
                    comboBox.SelectedValue = entry.Value;
                }
                // Tab order follows row order, starting at 0.
                input.TabIndex = row;
                row++;
            }

            // The table starts at x = 10 and is 20 px narrower than the client area, leaving 10 px
            // on each side.
            panOperations.Width = form.ClientSize.Width - 20;
            // The final client height stacks the button strip, the message band, the table and 20
            // px: a 78 px table gives 48 + 24 + 78 + 20 = 170.
            form.ClientSize = new Size(340, buttonPanel.Height + lblMessage.Height + panOperations.Height + 20);
            #endregion

            #region 最终处理
            // Pending debounced edits are written first. Only a close carrying the accept
            // button's result runs the listeners; closing by Cancel, Escape or the title bar skips
            // them and keeps the dialog result as set by that action.
            form.FormClosing += (sender, e) =>
            {
                // Pending debounced writes for controls inside this form run at once, so a value
                // typed less than a second before closing still reaches its entry.
                FlushDebounce(form);
                if (form.DialogResult != form.AcceptButton?.DialogResult) return;

                // A new args object is created for each close; all listeners share it, so the last
                // Cancel value a listener sets decides whether the form stays open.
                ConfigEntry.ChangeEventArgs closingArgs = new ConfigEntry.ChangeEventArgs(null);
                closingListeners?.Invoke(form, closingArgs);
                e.Cancel = closingArgs.Cancel;
                if (e.Cancel) return;

                form.DialogResult = form.AcceptButton.DialogResult;
            };
            // Entries are changed in place through their Value setters, so callers see the edits
            // in the same list whatever the result is.
            return ShowFormDialog(form);
            #endregion
        }

        /// <summary>
        /// 以当前活动窗体为所有者显示模态对话框（所有者置顶时对话框也置顶）
        /// </summary>
        private static DialogResult ShowFormDialog(object dialog)
        {
            // Any argument that is not a Form makes this cast throw.
            Form form = (Form)dialog;
            Form owner = Form.ActiveForm;
            // With no usable owner (none active, disposed, hidden, or the dialog itself), the
            // dialog is shown without an owner.
            if (owner == null || owner.IsDisposed || !owner.Visible || owner == form)
            {
                return form.ShowDialog();
            }

            bool topMost = form.TopMost;
            try
            {
                // An owned dialog stays off the taskbar, and a top-most owner makes the dialog
                // top-most too, so it cannot open behind that owner.
                form.ShowInTaskbar = false;
                if (owner.TopMost) form.TopMost = true;
                return form.ShowDialog(owner);
            }
            finally
            {
                // The original TopMost value is restored once the dialog closes, even if
                // ShowDialog throws; a disposed form is left alone.
                if (!form.IsDisposed) form.TopMost = topMost;
            }
        }

        /// <summary>
        /// 防抖：控件在指定间隔内无新变动时执行动作
        /// </summary>
        private static void Debounce<T>(T control, int delay, Action<T> action) where T : Control
        {
            // The map is created on first use and shared by all dialogs; because it is keyed by
            // control, each control has at most one pending action.
            if (_debounceTimers == null)
            {
                _debounceTimers = new Dictionary<Control, Timer>();
            }
            // A newer change cancels the pending one: its timer is stopped and forgotten, so only
            // the latest call's action will run.
            if (_debounceTimers.ContainsKey(control))
            {
                _debounceTimers[control].Stop();
                _debounceTimers.Remove(control);
            }

            // A Windows Forms timer ticks on the UI thread, so the action can touch controls
            // directly.
            Timer timer = new Timer();
            timer.Interval = delay;
            // fire stops the timer and removes the entry before running the action, so a fire
            // reached through FlushDebounce is not repeated by a later Tick.
            Action fire = () =>
            {
                timer.Stop();
                _debounceTimers.Remove(control);
                action(control);
            };
            // Tag holds this same fire delegate so FlushDebounce can run it early.
            timer.Tag = fire;
            timer.Tick += (sender, e) => fire();
            timer.Start();
            // Add cannot collide on the key, because any earlier entry for this control was
            // removed above.
            _debounceTimers.Add(control, timer);
        }

        /// <summary>
        /// 立即执行指定控件下所有待执行的防抖动作
        /// </summary>
        private static void FlushDebounce(Control owner)
        {
            // Nothing has been debounced yet, so there is nothing to run.
            if (_debounceTimers == null) return;
            // Control.Contains is true for children at any depth but not for the owner itself.
            // Matches are copied to a list first because each fire removes its own entry, and
            // changing the dictionary while enumerating it would throw.
            foreach (Timer pending in _debounceTimers.Where(p => owner.Contains(p.Key)).Select(p => p.Value).ToList())
            {
                ((Action)pending.Tag)();
            }
        }

        /// <summary>
        /// 获取界面语言（按当前区域设置选择支持的语言）
        /// </summary>
        /// <param name="fallback">不支持当前语言时使用的语言</param>
        /// <returns>语言标识</returns>
        public static string GetUiLanguage(string fallback = "en")
        {
            // Starts from the fallback and is replaced by the current culture's two-letter name
            // when the supported list matches it.
            string result = fallback;
            string twoLetter = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            List<string> supported = new List<string>
            {
                ResourceStrings.agwv(8634),
                ResourceStrings.agwv(8718),
                ResourceStrings.agwv(8726),
                ResourceStrings.agwv(8734),
                ResourceStrings.agwv(8742),
                ResourceStrings.agwv(8750)
            };
            // ContainsLanguage also matches on the first two letters, so a longer name whose
            // prefix is listed counts as supported and is returned whole.
            if (ContainsLanguage(supported, twoLetter))
            {
                result = twoLetter;
            }
            // For every language except one this is the answer; that one language is resolved
            // further by its full culture name.
            if (!twoLetter.ToLowerInvariant().Equals(ResourceStrings.agwv(66)))
            {
                return result;
            }

            string cultureName = CultureInfo.CurrentCulture.Name;
            // Three culture names share one identifier and four share another; any other culture
            // of this language gets the first identifier.
            if (string.Equals(cultureName, ResourceStrings.agwv(6644))
                || string.Equals(cultureName, ResourceStrings.agwv(8758))
                || string.Equals(cultureName, ResourceStrings.agwv(6658)))
            {
                return ResourceStrings.agwv(6658);
            }
            if (string.Equals(cultureName, ResourceStrings.agwv(8772))
                || string.Equals(cultureName, ResourceStrings.agwv(8786))
                || string.Equals(cultureName, ResourceStrings.agwv(8800))
                || string.Equals(cultureName, ResourceStrings.agwv(8814)))
            {
                return ResourceStrings.agwv(8814);
            }
            return ResourceStrings.agwv(6658);
        }

        /// <summary>
        /// 获取指定语言的按钮文本（资源文本以 | 分隔）
        /// </summary>
        /// <param name="language">语言标识</param>
        /// <returns>按钮标识到显示文本的映射；无资源时为 null</returns>
        private static Dictionary<string, string> GetButtonTexts(object language)
        {
            // Stays null when the language's resource string is null or empty.
            Dictionary<string, string> result = null;
            Dictionary<string, string> resources = new Dictionary<string, string>
            {
                { ResourceStrings.agwv(8634), ResourceStrings.agwv(8832) },
                { ResourceStrings.agwv(8718), ResourceStrings.agwv(8924) },
                { ResourceStrings.agwv(8726), ResourceStrings.agwv(9046) },
                { ResourceStrings.agwv(8734), ResourceStrings.agwv(9176) },
                { ResourceStrings.agwv(8742), ResourceStrings.agwv(9318) },
                { ResourceStrings.agwv(8750), ResourceStrings.agwv(9454) },
                { ResourceStrings.agwv(6658), ResourceStrings.agwv(9510) },
                { ResourceStrings.agwv(8814), ResourceStrings.agwv(9556) }
            };
            // The indexer throws KeyNotFoundException for a language that is not a key of this
            // map.
            string texts = resources[(string)language];
            if (!string.IsNullOrEmpty(texts))
            {
                // Each resource string holds eight parts separated by '|' in the order of the keys
                // below. A string without them (the hidden-string stand-in's placeholder) gives
                // every caption the whole string, so the dialog still shows.
                List<string> parts = texts.Split(new char[] { '|' }).ToList();
                while (parts.Count < 8) parts.Add(texts);
                // Parts map to button keys by position: part 0 to the key used for OK, 1 for
                // Cancel, 2 for Yes, 3 for No, 5 for Retry and 6 for Abort; parts beyond the
                // eighth are ignored.
                result = new Dictionary<string, string>
                {
                    { ResourceStrings.agwv(7840), parts[0] },
                    { ResourceStrings.agwv(7866), parts[1] },
                    { ResourceStrings.agwv(8670), parts[2] },
                    { ResourceStrings.agwv(8680), parts[3] },
                    { ResourceStrings.agwv(9602), parts[4] },
                    { ResourceStrings.agwv(8642), parts[5] },
                    { ResourceStrings.agwv(8656), parts[6] },
                    { ResourceStrings.agwv(9622), parts[7] }
                };
            }
            return result;
        }

        /// <summary>
        /// 检测语言标识是否在列表中（完整匹配或前两个字母匹配）
        /// </summary>
        /// <param name="e">语言标识列表</param>
        /// <param name="h">参照</param>
        /// <returns>是否匹配</returns>
        /// <exception cref="ArgumentNullException"></exception>
        static bool ContainsLanguage(List<string> e, object h)
        {
            // The parameter name given to the exception is a resource string chosen by which
            // argument was null.
            if (e == null || h == null) { throw new ArgumentNullException(e == null ? ResourceStrings.agwv(9672) : ResourceStrings.agwv(9638)); }
            // Only the probe is lowercased; list entries are compared as they are, because
            // List.Contains is case-sensitive.
            h = ((string)h).ToLowerInvariant();
            if (e.Contains((string)h))
            {
                return true;
            }
            if (((string)h).Length >= 2)
            {
                // Falls back to the first two characters: for "XX-yy" the list is checked for
                // "xx-yy" and then for "xx".
                string shortTwalphabet = ((string)h).Substring(0, 2);
                return e.Contains(shortTwalphabet);
            }

            // A probe shorter than two characters that is not listed as it is has no prefix to
            // try.
            return false;
        }
    }
}
