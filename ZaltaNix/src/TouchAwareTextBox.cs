using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// The text box of the skinned controls. Touch input reaches it as ordinary mouse and keyboard
    /// input, so it adds nothing to TextBox.
    /// </summary>
    public class TouchAwareTextBox : TextBox
    {
    }
}
