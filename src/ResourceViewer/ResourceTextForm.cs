/*
 * Builds a modal-style dialog that shows text read from a resource embedded in the executing
 * assembly, in a read-only rich text box. It adds a button that copies that text to the clipboard
 * and an OK button that closes the dialog. The constructor runs the start-up check and themes the
 * window. It then lays out a bordered panel holding the text box, plus the two buttons, and routes
 * every property write through small static wrappers that cast their object arguments to the
 * WinForms types. The text is loaded once, during construction, by ReadEmbeddedText, so a missing
 * resource makes the constructor throw. The copy handler reads the text box's current text and
 * reports any failure in a message box titled with the form's caption.
 */
namespace ResourceViewer
{
    internal sealed partial class ResourceTextForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The RichTextBox showing the resource text, assigned only in the constructor. Because it
        /// is typed as object, every access goes through the casting wrappers, and CopyButton_Click
        /// reads it again to fill the clipboard.
        /// </summary>
        private readonly object contentBox;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ResourceTextForm(string title, string resourceName)
        {
            // Runs before any window setup. ConfigureWindow on the next line calls the same step
            // again, so EnsureInitialized is reached twice per form.
            RunStartupCheck();
            ConfigureWindow(this);
            // Theming is applied to the whole form before its caption, sizes and controls are set.
            ApplyFormStyle(this);
            SetText(this, title);
            SetStartPosition(this, System.Windows.Forms.FormStartPosition.CenterParent);
            SetShowIcon(this, false);
            SetMinimizeBox(this, false);
            // The layout coordinates below fit this 760x600 client area. The panel spans 16+728+16
            // = 760 pixels across. The buttons at y 552 with height 32 end at 584, leaving a 16
            // pixel bottom margin. The panel ends at 16+522 = 538, leaving 14 pixels above the
            // buttons.
            SetClientSize(this, new System.Drawing.Size(760, 600));
            // MinimumSize applies to the outer form size, borders included, and stops the anchored
            // panel and buttons being squeezed past usable size.
            SetMinimumSize(this, new System.Drawing.Size(620, 460));
            SetFont(this, GetDefaultFont());

            System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
            SetLocation(panel, new System.Drawing.Point(16, 16));
            SetSize(panel, new System.Drawing.Size(728, 522));
            // Anchored on all four sides, so the panel grows and shrinks with the form while
            // keeping its 16 pixel margins.
            SetAnchor(panel, System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            // With the text box docked to fill, this one-pixel padding leaves a thin rim of the
            // panel visible. The panel's back colour, set near the end of the constructor, shows
            // through as the text box's border, since the box's own border is None.
            SetPadding(panel, new System.Windows.Forms.Padding(1));
            AddControl(GetControls(this), panel);

            contentBox = new System.Windows.Forms.RichTextBox();
            SetDock(contentBox, System.Windows.Forms.DockStyle.Fill);
            SetReadOnly(contentBox, true);
            SetBorderStyle(contentBox, System.Windows.Forms.BorderStyle.None);
            SetDetectUrls(contentBox, true);
            // The font family name comes from the string table, at 9.5 points. This overrides the
            // default font the text box would otherwise inherit from the form.
            SetFont(contentBox, new System.Drawing.Font((string)LookupString(146098), 9.5f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point));
            // Reads the resource synchronously. If it does not exist, the
            // InvalidOperationException from ReadEmbeddedText leaves the constructor and no usable
            // form results.
            SetText(contentBox, LoadResourceText(resourceName));
            AddControl(GetChildControls(panel), contentBox);

            System.Windows.Forms.Button copyButton = new System.Windows.Forms.Button();
            // The caption id is looked up, then passed through Translate, the same path the OK
            // button's caption takes.
            SetText(copyButton, Translate(LookupString(147966)));
            SetLocation(copyButton, new System.Drawing.Point(16, 552));
            SetSize(copyButton, new System.Drawing.Size(100, 32));
            // The bottom-left anchor pins this button under the panel's left edge on resize. The
            // OK button at x 644 ends at 744, which is 760 minus 16, and is anchored bottom-right.
            SetAnchor(copyButton, System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            AddClickHandler(copyButton, new System.EventHandler(CopyButton_Click));
            AddControl(GetControls(this), copyButton);

            System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
            SetText(okButton, Translate(LookupString(118064)));
            // DialogResult.OK makes a click close a modally shown form with that result, so this
            // button needs no click handler.
            SetDialogResult(okButton, System.Windows.Forms.DialogResult.OK);
            SetLocation(okButton, new System.Drawing.Point(644, 552));
            SetSize(okButton, new System.Drawing.Size(100, 32));
            SetAnchor(okButton, System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            AddControl(GetControls(this), okButton);
            // The same button serves as both accept and cancel button, so Enter and Escape both
            // close the dialog with OK.
            SetAcceptButton(this, okButton);
            SetCancelButton(this, okButton);

            // Passes the finished form, with all controls added, to ThemeApplier.WrapAsThemedForm.
            // The value it returns is not kept.
            GetFormInfo(this);
            // BorderShade fills the one-pixel rim left by the panel's padding, drawing the visible
            // frame around the text.
            SetBackColor(panel, ControlTheming.ThemeApplier.BorderShade);
            // The text box's border style is set to None again, after the theming call above.
            SetBorderStyle(contentBox, System.Windows.Forms.BorderStyle.None);
            // Together with the next line, this puts the caret at the start and selects nothing,
            // so the text opens at its top with no highlight.
            SetSelectionStart(contentBox, 0);
            SetSelectionLength(contentBox, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadEmbeddedText(object name)
        {
            // The full manifest name is a looked-up prefix followed by the caller's name.
            // string.Concat treats a null name as empty, giving just the prefix. A non-string name
            // fails the cast inside ConcatStrings.
            string fullName = (string)ConcatStrings(LookupString(148004), name);
            // Resources are looked up in the assembly that contains this class.
            System.Reflection.Assembly assembly = (System.Reflection.Assembly)GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has that name. The try block
            // checks for that, and the finally then has nothing to dispose.
            System.IO.Stream stream = (System.IO.Stream)OpenManifestResource(assembly, fullName);
            try
            {
                if (stream == null)
                {
                    // The error text is looked up and passed through Translate before the
                    // exception is raised.
                    throw new System.InvalidOperationException((string)Translate(LookupString(148042)));
                }

                // UTF-8 is only the fallback. The true argument lets a byte order mark at the
                // start of the resource select UTF-16 or UTF-32 instead.
                System.IO.StreamReader reader = new System.IO.StreamReader(stream, (System.Text.Encoding)GetUtf8Encoding(), true);
                try
                {
                    // The whole resource is read into one string. The finally blocks then dispose
                    // the reader first and the stream second, even if reading throws.
                    return (string)ReadAllText(reader);
                }
                finally
                {
                    if (reader != null)
                    {
                        // Disposing the StreamReader also closes the stream it wraps, so the outer
                        // finally disposes the stream a second time. Stream.Dispose accepts
                        // repeated calls.
                        DisposeObject(reader);
                    }
                }
            }
            finally
            {
                if (stream != null)
                {
                    DisposeObject(stream);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CopyButton_Click(object sender, System.EventArgs args)
        {
            try
            {
                // The text is read at click time. Clipboard.SetText throws for an empty string, so
                // an empty resource ends in the message below. A busy clipboard or a thread not in
                // single-threaded apartment mode also throws here.
                CopyToClipboard(GetText(contentBox));
            }
            catch (System.Exception ex)
            {
                // Shows only the exception's Message, with an OK button and the Hand (error) icon,
                // titled with the form's caption.
                Common.MessageDialogs.ShowMessage(GetExceptionMessage(ex), GetText(this), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RunStartupCheck()
        {
            // Called directly by the constructor and again through ConfigureWindow.
            Diagnostics2.Bootstrapper.EnsureInitialized();
        }

        // The instance hook run before the window is styled: the start-up step must have run.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ConfigureWindow(object form)
        {
            RunStartupCheck();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyFormStyle(object form)
        {
            // ThemeFormWindow receives the form untyped, as object.
            ControlTheming.ThemeApplier.ThemeFormWindow(form);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetText(object control, object text)
        {
            ((System.Windows.Forms.Control)control).Text = (string)text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object form, System.Windows.Forms.FormStartPosition position)
        {
            ((System.Windows.Forms.Form)form).StartPosition = position;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetShowIcon(object form, bool value)
        {
            ((System.Windows.Forms.Form)form).ShowIcon = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMinimizeBox(object form, bool value)
        {
            ((System.Windows.Forms.Form)form).MinimizeBox = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object form, System.Drawing.Size size)
        {
            ((System.Windows.Forms.Form)form).ClientSize = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMinimumSize(object control, System.Drawing.Size size)
        {
            ((System.Windows.Forms.Control)control).MinimumSize = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDefaultFont()
        {
            // The form's font becomes the ambient font for child controls that set none of their
            // own. The buttons and panel inherit it, but the text box gets its own.
            return Ui.Fonts.AppFonts.Default;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFont(object control, object font)
        {
            ((System.Windows.Forms.Control)control).Font = (System.Drawing.Font)font;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetLocation(object control, System.Drawing.Point location)
        {
            ((System.Windows.Forms.Control)control).Location = location;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSize(object control, System.Drawing.Size size)
        {
            ((System.Windows.Forms.Control)control).Size = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAnchor(object control, System.Windows.Forms.AnchorStyles anchor)
        {
            ((System.Windows.Forms.Control)control).Anchor = anchor;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetPadding(object control, System.Windows.Forms.Padding padding)
        {
            ((System.Windows.Forms.Control)control).Padding = padding;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetControls(object control)
        {
            // Returns the form's own Controls collection. GetChildControls returns the same
            // property for the panel.
            return ((System.Windows.Forms.Control)control).Controls;
        }

        /// <summary>
        /// Adding a control to a collection makes that collection's owner its parent, so the panel
        /// sits on the form and the text box inside the panel.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddControl(object controls, object control)
        {
            ((System.Windows.Forms.Control.ControlCollection)controls).Add((System.Windows.Forms.Control)control);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDock(object control, System.Windows.Forms.DockStyle dock)
        {
            ((System.Windows.Forms.Control)control).Dock = dock;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetReadOnly(object textBox, bool value)
        {
            ((System.Windows.Forms.TextBoxBase)textBox).ReadOnly = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBorderStyle(object textBox, System.Windows.Forms.BorderStyle style)
        {
            ((System.Windows.Forms.TextBoxBase)textBox).BorderStyle = style;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDetectUrls(object richTextBox, bool value)
        {
            ((System.Windows.Forms.RichTextBox)richTextBox).DetectUrls = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupString(int id)
        {
            // Maps a numeric id to a string through ResourceStrings. Callers either cast the
            // result to string or hand it to Translate.
            return Resources2.ResourceStrings.GetString(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LoadResourceText(object name)
        {
            // Forwards to ReadEmbeddedText, so a missing resource surfaces here as its
            // InvalidOperationException.
            return ReadEmbeddedText(name);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetChildControls(object control)
        {
            return ((System.Windows.Forms.Control)control).Controls;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object Translate(object text)
        {
            // Returns whatever CultureSettings.ResolveCultureName gives for the text. Every button
            // caption and the missing-resource message pass through it.
            return Localization.CultureSettings.ResolveCultureName(text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddClickHandler(object control, object handler)
        {
            ((System.Windows.Forms.Control)control).Click += (System.EventHandler)handler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetDialogResult(object button, System.Windows.Forms.DialogResult result)
        {
            ((System.Windows.Forms.Button)button).DialogResult = result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAcceptButton(object form, object button)
        {
            ((System.Windows.Forms.Form)form).AcceptButton = (System.Windows.Forms.IButtonControl)button;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetCancelButton(object form, object button)
        {
            ((System.Windows.Forms.Form)form).CancelButton = (System.Windows.Forms.IButtonControl)button;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFormInfo(object form)
        {
            // Hands the form to ThemeApplier.WrapAsThemedForm and returns that call's result
            // unchanged.
            return ControlTheming.ThemeApplier.WrapAsThemedForm(form);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetBackColor(object control, System.Drawing.Color color)
        {
            ((System.Windows.Forms.Control)control).BackColor = color;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSelectionStart(object textBox, int start)
        {
            ((System.Windows.Forms.TextBoxBase)textBox).SelectionStart = start;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetSelectionLength(object textBox, int length)
        {
            ((System.Windows.Forms.TextBoxBase)textBox).SelectionLength = length;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            // string.Concat turns null parts into empty strings, so a null argument never throws
            // here.
            return string.Concat((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetExecutingAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object OpenManifestResource(object assembly, object name)
        {
            // Returns null rather than throwing when the name is not found. ReadEmbeddedText
            // relies on that for its check.
            return ((System.Reflection.Assembly)assembly).GetManifestResourceStream((string)name);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetUtf8Encoding()
        {
            return System.Text.Encoding.UTF8;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReadAllText(object reader)
        {
            // ReadToEnd reads from the reader's current position to the end of the stream.
            return ((System.IO.TextReader)reader).ReadToEnd();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object value)
        {
            ((System.IDisposable)value).Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetText(object control)
        {
            // For the form itself, Text is the window caption, which is used as the error box
            // title.
            return ((System.Windows.Forms.Control)control).Text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void CopyToClipboard(object text)
        {
            // Requires a single-threaded apartment thread and non-empty text. Failures are caught
            // in CopyButton_Click.
            System.Windows.Forms.Clipboard.SetText((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object exception)
        {
            // Only the top-level message is shown. Inner exceptions and the stack trace are not
            // included.
            return ((System.Exception)exception).Message;
        }
    }
}
