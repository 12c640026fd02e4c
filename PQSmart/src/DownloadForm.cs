/*
 * Collects a download's time range, target file and open-when-done choice in a modal dialog. The
 * caller passes default values to the constructor, shows the form and, on OK, reads Argument,
 * which copies the controls' current values into a new DownloadArgument. Browse lets the user pick
 * the file with a save dialog that starts from the path already in the box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DomainEntities;
using PQSmart.Utilities;
using ZalraNo;

namespace PQSmart
{
    /// <summary>
    /// Asks for the time range of recorded data to download, the file to write it to and whether
    /// to open the file when the download is done.
    /// </summary>
    public class DownloadForm : Form
    {
        private Label labelStart;
        private DateTimePicker dateTimePickerStart;
        private Label labelStop;
        private DateTimePicker dateTimePickerStop;
        private Label labelFile;
        private TextBox textBoxFile;
        private Button buttonBrowse;
        private CheckBox checkBoxOpenFile;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Builds the dialog with this range and file as defaults.
        /// </summary>
        public DownloadForm(DateTime start, DateTime stop, string filePath)
        {
            // The controls exist only after InitializeComponent has run, so it must come before
            // the defaults and localized texts are set.
            InitializeComponent();
            this.dateTimePickerStart.Value = start;
            this.dateTimePickerStop.Value = stop;
            this.textBoxFile.Text = filePath;

            // Localization
            this.Text = AppTexts_PQSmart.DOWNLOAD;
            this.labelStart.Text = AppTexts_PQSmart.START;
            this.labelStop.Text = AppTexts_PQSmart.STOP;
            this.labelFile.Text = AppTexts_PQSmart.FILE;
            this.buttonBrowse.Text = AppTexts_PQSmart.BROWSE;
            this.checkBoxOpenFile.Text = AppTexts_PQSmart.OPEN_FILE_WHEN_DONE;
            this.buttonOK.Text = AppTextsCalrevel.OK;
            this.buttonCancel.Text = AppTextsCalrevel.CANCEL;
        }

        /// <summary>
        /// The download the user asked for.
        /// </summary>
        public DownloadArgument Argument
        {
            get
            {
                // A new object is built on each read from the controls as they are at that moment,
                // so it must be read before the form is disposed, as Main does inside its using
                // block.
                DownloadArgument argument = new DownloadArgument();
                argument.Start = dateTimePickerStart.Value;
                argument.Stop = dateTimePickerStop.Value;
                argument.FilePath = textBoxFile.Text;
                argument.OpenFileOnCompletedDownload = checkBoxOpenFile.Checked;
                return argument;
            }
        }

        /// <summary>
        /// OK and Cancel carry a DialogResult, so clicking either one ends ShowDialog with that
        /// result, and AcceptButton and CancelButton give Enter and Escape the same effect.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelStart = new Label();
            this.dateTimePickerStart = new DateTimePicker();
            this.labelStop = new Label();
            this.dateTimePickerStop = new DateTimePicker();
            this.labelFile = new Label();
            this.textBoxFile = new TextBox();
            this.buttonBrowse = new Button();
            this.checkBoxOpenFile = new CheckBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.labelStart.Location = new Point(12, 15);
            this.labelStart.Name = "labelStart";
            this.labelStart.Size = new Size(60, 20);
            this.dateTimePickerStart.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dateTimePickerStart.Format = DateTimePickerFormat.Custom;
            this.dateTimePickerStart.Location = new Point(80, 12);
            this.dateTimePickerStart.Name = "dateTimePickerStart";
            this.dateTimePickerStart.Size = new Size(180, 20);

            this.labelStop.Location = new Point(12, 45);
            this.labelStop.Name = "labelStop";
            this.labelStop.Size = new Size(60, 20);
            this.dateTimePickerStop.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dateTimePickerStop.Format = DateTimePickerFormat.Custom;
            this.dateTimePickerStop.Location = new Point(80, 42);
            this.dateTimePickerStop.Name = "dateTimePickerStop";
            this.dateTimePickerStop.Size = new Size(180, 20);

            this.labelFile.Location = new Point(12, 75);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new Size(60, 20);
            this.textBoxFile.Location = new Point(80, 72);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Size = new Size(260, 20);
            this.buttonBrowse.Location = new Point(346, 70);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new Size(75, 23);
            this.buttonBrowse.Click += new EventHandler(buttonBrowse_Click);

            this.checkBoxOpenFile.Location = new Point(80, 100);
            this.checkBoxOpenFile.Name = "checkBoxOpenFile";
            this.checkBoxOpenFile.Size = new Size(260, 20);

            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(265, 132);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(346, 132);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(433, 167);
            this.Controls.Add(this.labelStart);
            this.Controls.Add(this.dateTimePickerStart);
            this.Controls.Add(this.labelStop);
            this.Controls.Add(this.dateTimePickerStop);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.textBoxFile);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.checkBoxOpenFile);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // With an empty box the dialog opens with its own defaults. Otherwise it starts at
                // the current file, and a relative path such as data.txt is resolved against the
                // process's current directory.
                if (textBoxFile.Text.Length > 0)
                {
                    dialog.FileName = Path.GetFileName(textBoxFile.Text);
                    dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(textBoxFile.Text));
                }
                // Cancelling leaves the box unchanged.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxFile.Text = dialog.FileName;
                }
            }
        }
    }
}
