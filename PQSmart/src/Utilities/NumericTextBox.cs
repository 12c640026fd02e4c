using System;
using System.Windows.Forms;

namespace PQSmart.Utilities
{
    /// <summary>
    /// Filters keystrokes only: digits, '.', ',', one leading '-' and backspace pass. Pasted
    /// text is not checked.
    /// </summary>
    public class NumericTextBox : System.Windows.Forms.TextBox
    {
        public NumericTextBox()
            : base()
        {
            this.KeyPress += new KeyPressEventHandler(OnKeyPressed);
        }


        private void OnKeyPressed(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar >= '0' && e.KeyChar <= '9') || e.KeyChar == '.' || e.KeyChar == ',' || e.KeyChar == '\b' || (e.KeyChar == '-' && (this.SelectionStart == 0 || AllZeroes(this.Text)) && this.Text.IndexOf('-') == -1))
            {
                string sep = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

                // Either '.' or ',' is swapped for the current culture's decimal separator and
                // appended at the end, never at the caret. A second separator is swallowed.
                if (e.KeyChar == '.' || e.KeyChar == ',' )
                {
                    // Only add a decimal separator when there is none yet
                    if (this.Text.IndexOfAny(new char[] { '.', ','}) == -1)
                    {
                        this.Text += sep;
                        // Moves the caret to the end, because assigning Text resets it.
                        this.SelectionStart = 100;
                        this.SelectionLength = 0;
                    }

                    e.Handled = true;

                    return;
                }

                // Empty text also counts as all zeroes, so clearing it is then a no-op. Backspace
                // deletes one zero.
                if (AllZeroes(this.Text) && e.KeyChar != '0' && e.KeyChar != '\b' && e.KeyChar != '.' && e.KeyChar != ',')
                {
                    // if we're all-on-zeroes, and then the user types another 
                    // number - it should just replace the zero:
                    this.Text = "";
                }
            }
            else
                e.Handled = true;
        }

        private bool AllZeroes(string str)
        {
            bool allZeroes = true;

            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] != '0')
                {
                    allZeroes = false;
                }
            }

            return allZeroes;
        }
    }
}
