using System.Windows.Forms;
using System;
using System.Globalization;

namespace ZalraNo.Utils
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
            : base()
        {
            // All filtering happens in KeyPress, so pasted text bypasses it.
            this.KeyPress += new KeyPressEventHandler(OnKeyPressed);
        }

        //Only accepts numeric input
        private void OnKeyPressed(Object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar >= '0' && e.KeyChar <= '9') || // numeric 
                    (
                        (e.KeyChar == '.' || e.KeyChar == ',') || // decimal delimiter      
                        e.KeyChar == 8 || // backspace
                        (e.KeyChar == '-' && (this.SelectionStart == 0 || AllZeroes(Text)) && this.Text.IndexOf('-') == -1) // one leading minus
                    )
               )
            {
                // Both '.' and ',' are accepted, but the current culture's separator is the one
                // inserted. Only one separator is allowed.
                string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                if (e.KeyChar == '.' || e.KeyChar == ',')
                {
                    if (this.Text.IndexOfAny(new char[] { '.', ',' }) == -1) // if we don't already have pressed the delimiter (and thus have a delimiter)
                    {
                        this.Text += sep;
                        // A value past the end of the text puts the caret at the end.
                        this.SelectionStart = 100; // make sure the caret is at the end of the new text                    
                        this.SelectionLength = 0; // and make sure nothing is selected
                    }
                    e.Handled = true;
                    return;
                }
                
                // A leading zero is replaced by the first nonzero key, so "0" then "5" gives "5".
                // Empty text also counts as all zeroes. Backspace deletes one zero.
                if ((AllZeroes(Text) && e.KeyChar != '0' && e.KeyChar != 8) && (e.KeyChar != '.' && e.KeyChar != ','))
                {
                    this.Text = "";                   
                }
                    
            }

            // else, failure keypress will not be entered
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true for an empty string.
        /// </summary>
        private bool AllZeroes(string str)
        {
            bool ret = true;

            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] != '0') ret = false;
            }

            return ret;
        }
    }
};
