using System.Windows.Forms;

namespace TextBoxControls
{
    /// <summary>
    /// The borderless text box of the dark dialogs; its callers set every colour and font.
    /// </summary>
    public class StyledTextBox : TextBox
    {
    }
}
