using System.Drawing;
using System.Windows.Forms;

namespace ZalraNo.Utils
{
    /// <summary>
    /// A TextBox that draws a border in the colour it is given.
    /// </summary>
    public class BorderSettableTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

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

        /// <summary>
        /// After the text box has painted itself, draws the border colour round the edge of its
        /// client area. A TextBox raises no Paint event, so this is done on WM_PAINT.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && !borderColor.IsEmpty)
            {
                using (Graphics g = CreateGraphics())
                using (Pen pen = new Pen(borderColor))
                {
                    Rectangle r = ClientRectangle;
                    g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
        }
    }
}
