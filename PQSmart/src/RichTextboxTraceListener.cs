/*
 * Shows trace messages in a RichTextBox, with each line prefixed by ">" and drawn in a color
 * picked from the listener's category. Every accepted message takes the same three InvokeHelper
 * steps: set the selection color, append the text, then scroll to the caret, with the color set
 * before the text is appended.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using PQSmart.Utilities;
using System.Drawing;
using ZalraNo.Utils;

namespace PQSmart
{
    public class RichTextboxTraceListener : TextWriterTraceListener
    {
        private RichTextBox textBox;

        private string category = string.Empty;

        Color color = System.Drawing.Color.Black;

        public RichTextboxTraceListener(RichTextBox textBox)
        {
            this.textBox = textBox;
        }

        public RichTextboxTraceListener(RichTextBox textBox, string category)
        {
            this.textBox = textBox;
            this.category = category;
            // "I" keeps black, while "W" and "E" both turn red; any other category leaves the
            // default black.
            switch (category)
            {
                case "I":
                    color = System.Drawing.Color.Black;
                    break;
                case "W":
                    color = System.Drawing.Color.Red;
                    break;
                case "E":
                    color = System.Drawing.Color.Red;
                    break;
                default:
                    break;
            }
        }

        public override void Write(string message)
        {
            throw new Exception("Not implemented");
        }

        public override void Write(string message, string category)
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// No category filter applies here, so every message passed to this overload is shown.
        /// </summary>
        public override void WriteLine(string message)
        {
            InvokeHelper.SetSelectionColorRichTextBox(textBox, color);
            InvokeHelper.AppendTextRichTextBox(textBox, ">" + message + Environment.NewLine);
            InvokeHelper.ScrollToCaret(textBox);
        }

        public override void WriteLine(string message, string category)
        {
            // The comparison is an exact, case-sensitive string match; a listener built with "W"
            // shows WriteLine(msg, "W") in red and ignores WriteLine(msg, "E").
            if (category.Equals(this.category))
            {
                InvokeHelper.SetSelectionColorRichTextBox(textBox, color);
                InvokeHelper.AppendTextRichTextBox(textBox, ">" + message + Environment.NewLine);
                InvokeHelper.ScrollToCaret(textBox);
            }
        }
    }
}
