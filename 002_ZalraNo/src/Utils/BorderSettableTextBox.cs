using System.Drawing;
using System.Windows.Forms;

namespace ZalraNo.Utils
{
    /// <summary>
    /// A TextBox that draws a border in the colour it is given.
    /// </summary>
    public class BorderSettableTextBox : TextBox
    {
        private Color borderColor = Color.Empty;

        /// <summary>
        /// The border's colour; Empty draws the usual border.
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }
    }
}
