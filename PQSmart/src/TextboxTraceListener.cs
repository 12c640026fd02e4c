/*
 * Sends trace output into a WinForms text box, filtered by category. A listener built without a
 * category shows only writes that carry no category. A listener built with a category shows only
 * writes tagged with exactly that category, and prefixes each one with ">".
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


namespace PQSmart {
    public class TextboxTraceListener : TextWriterTraceListener {
        private TextBox textBox;
        /// <summary>
        /// Empty means "uncategorized listener", and the single-argument Write and WriteLine test
        /// for exactly this value.
        /// </summary>
        private string category = string.Empty;

        public TextboxTraceListener(TextBox textBox) {
            this.textBox = textBox;
        }

        public TextboxTraceListener(TextBox textBox, string category) {
            this.textBox = textBox;
            this.category = category;
        }
        #region TextWriterTraceListener items

        public override void Write(string message) {
            if (category.Equals(string.Empty))
                textBox.AppendText(message);
        }

        /// <summary>
        /// The parameter shadows the field here, so the incoming category is compared with the
        /// listener's own. For example, Trace.WriteLine(msg, "E") appears only in a listener
        /// constructed with "E".
        /// </summary>
        public override void Write(string message, string category) {
            if (category.Equals(this.category))
                textBox.AppendText(">" + message);
        }

        public override void WriteLine(string message) {
            if (category.Equals(string.Empty))
                textBox.AppendText(message + Environment.NewLine);
        }

        public override void WriteLine(string message, string category) {
            if (category.Equals(this.category))
                textBox.AppendText(">" + message + Environment.NewLine);
        }
        #endregion
    }
}
