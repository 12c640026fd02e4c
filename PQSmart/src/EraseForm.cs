/*
 * Dialog that lets the user choose between erasing only events and erasing all recorded data.
 * After it closes, the caller checks DialogResult and reads EraseRecordedData. The all-data choice
 * is preselected, and OK is the accept button, so pressing Enter straight away chooses all data.
 */
using System;
using System.Windows.Forms;

namespace PQSmart
{
    public partial class EraseForm : Form
    {
        public bool EraseRecordedData
        {
            get
            {
                // True only while the all-data button is selected; choosing events only makes it
                // false.
                return radioButtonAllData.Checked;
            }
        }

        public bool EraseEvents 
        { 
            get 
            {
                return true;

            } 
        }

        public EraseForm()
        {
            InitializeComponent();

            // Localization
            Text = ZalraNo.AppTextsCalrevel.ERASE;
            radioButtonEvents.Text = ZalraNo.AppTextsCalrevel.EVENTS_ONLY;
            radioButtonAllData.Text = ZalraNo.AppTextsCalrevel.ALL_DATA;
            buttonOK.Text = ZalraNo.AppTextsCalrevel.OK;
            buttonCancel.Text = ZalraNo.AppTextsCalrevel.CANCEL;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
