using System.Drawing;
using System.Windows.Forms;

namespace Terminal_SDI12
{
    public static class RichTextBoxExtensions
    {
        /// <summary>
        /// Appends the text at the end of the box in the given colour, leaving earlier text as it is.
        /// </summary>
        public static void AppendText(this RichTextBox box, string text, Color color)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;
            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }
    }
}
