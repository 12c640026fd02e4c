/*
 * Shows an about dialog whose layout is fixed in code, listing the application version and the
 * connected unit's details. The constructor picks the product name from Utilities.IPPMode. In that
 * mode it also drops the form icon and hides the logo and company labels. It then sets captions
 * from AppTextsCalrevel and fills the value labels from State.ConnectedUnit, read once. The OK
 * button closes and then disposes the form.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BoPQSmart;
using ZalraNo;
using PQSmart.Utilities;

#endregion

namespace PQSmart
{
    public class AboutFormCalrevel : Form
    {
        private readonly IContainer components;
        private GroupBox groupBox2;
        private Label labelSerial;
        private Label labelSerialNumber;
        private Label labelModel;
        private Label labelModelName;
        private GroupBox groupBoxApp;
        private Label labelApp;
        private Label appVersionLabel;
        private Button buttonOK;
        private Label labelAppName;
        private Label labelDsp;
        private Label labelDspVersion;
        private Label labelContr;
        private Label labelContVersion;
        private PictureBox pictureBox1;
        private Label label1;
        private Label label2;


        public AboutFormCalrevel()
        {
            InitializeComponent();
            // The Click handler is attached here because the designer code does not wire buttonOK.
            buttonOK.Click += buttonOK_Click;
            // The chained assignment gives both controls the same string; in IPP mode both are
            // overwritten just below.
            groupBoxApp.Text = labelAppName.Text = "PQSmart Controller";


            if (Utilities.Utilities.IPPMode)
            {
                groupBoxApp.Text = labelAppName.Text = "IPP Quality Home Box Controller";

                // A null Icon makes the form fall back to the default window icon instead of the
                // one loaded from resources.
                Icon = null;

                label1.Visible = label2.Visible = pictureBox1.Visible = false;
            }




            // These replace the designer's placeholder texts, such as "button1" on the OK button.
            Text = AppTextsCalrevel.ABOUT;
            groupBox2.Text = AppTextsCalrevel.METER;
            labelApp.Text = AppTextsCalrevel.VERSION;
            labelModel.Text = AppTextsCalrevel.MODEL;
            labelSerial.Text = AppTextsCalrevel.SERIAL_NUMBER;
            labelContr.Text = AppTextsCalrevel.CONTROLLER_VERSION;
            labelDsp.Text = AppTextsCalrevel.DSP_VERSION;
            buttonOK.Text = AppTextsCalrevel.OK;
            appVersionLabel.Text = Application.ProductVersion;


            // Without a connected unit, the value labels stay empty, since the designer gives them
            // no text.
            if (State.ConnectedUnit != null)
            {

                // In IPP mode the model shown is a fixed name, whatever model the unit reports;
                // the serial number and versions still come from the unit.
                if (Utilities.Utilities.IPPMode)
                {
                    labelModelName.Text = "IPP Quality Home Box"; 
                }
                else
                {
                    labelModelName.Text = State.ConnectedUnit.ModelName; 
                }



                labelSerialNumber.Text = State.ConnectedUnit.Serial;
                // labelContr and labelContVersion are created with Visible false, so this value is
                // not shown unless that visibility changes.
                labelContVersion.Text = State.ConnectedUnit.AVRVersion;
                labelDspVersion.Text = State.ConnectedUnit.DSPVersion;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
            // Close alone only hides a dialog shown with ShowDialog; the explicit Dispose releases
            // it in that case as well.
            Dispose();
        }


        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (AboutFormCalrevel));
            groupBox2 = new GroupBox();
            labelDsp = new Label();
            labelSerial = new Label();
            labelSerialNumber = new Label();
            labelDspVersion = new Label();
            labelContr = new Label();
            labelModel = new Label();
            labelModelName = new Label();
            labelContVersion = new Label();
            groupBoxApp = new GroupBox();
            labelApp = new Label();
            appVersionLabel = new Label();
            buttonOK = new Button();
            labelAppName = new Label();
            pictureBox1 = new PictureBox();
            label1 = new Label();
            label2 = new Label();
            groupBox2.SuspendLayout();
            groupBoxApp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(labelDsp);
            groupBox2.Controls.Add(labelSerial);
            groupBox2.Controls.Add(labelSerialNumber);
            groupBox2.Controls.Add(labelDspVersion);
            groupBox2.Controls.Add(labelContr);
            groupBox2.Controls.Add(labelModel);
            groupBox2.Controls.Add(labelModelName);
            groupBox2.Controls.Add(labelContVersion);
            groupBox2.Location = new System.Drawing.Point(12, 102);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(320, 133);
            groupBox2.TabIndex = 8;
            groupBox2.TabStop = false;
            groupBox2.Text = "Meter";
            // 
            // labelDsp
            // 
            labelDsp.ImeMode = ImeMode.NoControl;
            labelDsp.Location = new System.Drawing.Point(32, 105);
            labelDsp.Name = "labelDsp";
            labelDsp.Size = new System.Drawing.Size(104, 16);
            labelDsp.TabIndex = 10;
            labelDsp.Text = "DSP version";
            labelDsp.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelSerial
            // 
            labelSerial.ImeMode = ImeMode.NoControl;
            labelSerial.Location = new System.Drawing.Point(32, 48);
            labelSerial.Name = "labelSerial";
            labelSerial.Size = new System.Drawing.Size(104, 16);
            labelSerial.TabIndex = 6;
            labelSerial.Text = "Serial number";
            labelSerial.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelSerialNumber
            // 
            labelSerialNumber.BackColor = SystemColors.ControlLightLight;
            labelSerialNumber.BorderStyle = BorderStyle.FixedSingle;
            labelSerialNumber.ImeMode = ImeMode.NoControl;
            labelSerialNumber.Location = new System.Drawing.Point(144, 48);
            labelSerialNumber.Name = "labelSerialNumber";
            labelSerialNumber.Size = new System.Drawing.Size(160, 16);
            labelSerialNumber.TabIndex = 7;
            // 
            // labelDspVersion
            // 
            labelDspVersion.BackColor = SystemColors.ControlLightLight;
            labelDspVersion.BorderStyle = BorderStyle.FixedSingle;
            labelDspVersion.ImeMode = ImeMode.NoControl;
            labelDspVersion.Location = new System.Drawing.Point(144, 105);
            labelDspVersion.Name = "labelDspVersion";
            labelDspVersion.Size = new System.Drawing.Size(160, 16);
            labelDspVersion.TabIndex = 11;
            // 
            // labelContr
            // 
            labelContr.ImeMode = ImeMode.NoControl;
            labelContr.Location = new System.Drawing.Point(32, 77);
            labelContr.Name = "labelContr";
            labelContr.Size = new System.Drawing.Size(104, 16);
            labelContr.TabIndex = 8;
            labelContr.Text = "Controller version";
            labelContr.TextAlign = System.Drawing.ContentAlignment.TopRight;
            labelContr.Visible = false;
            // 
            // labelModel
            // 
            labelModel.ImeMode = ImeMode.NoControl;
            labelModel.Location = new System.Drawing.Point(32, 20);
            labelModel.Name = "labelModel";
            labelModel.Size = new System.Drawing.Size(104, 16);
            labelModel.TabIndex = 2;
            labelModel.Text = "Model";
            labelModel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelModelName
            // 
            labelModelName.BackColor = SystemColors.ControlLightLight;
            labelModelName.BorderStyle = BorderStyle.FixedSingle;
            labelModelName.ImeMode = ImeMode.NoControl;
            labelModelName.Location = new System.Drawing.Point(144, 20);
            labelModelName.Name = "labelModelName";
            labelModelName.Size = new System.Drawing.Size(160, 16);
            labelModelName.TabIndex = 3;
            // 
            // labelContVersion
            // 
            labelContVersion.BackColor = SystemColors.ControlLightLight;
            labelContVersion.BorderStyle = BorderStyle.FixedSingle;
            labelContVersion.ImeMode = ImeMode.NoControl;
            labelContVersion.Location = new System.Drawing.Point(144, 77);
            labelContVersion.Name = "labelContVersion";
            labelContVersion.Size = new System.Drawing.Size(160, 16);
            labelContVersion.TabIndex = 9;
            labelContVersion.Visible = false;
            // 
            // groupBoxApp
            // 
            groupBoxApp.Controls.Add(labelApp);
            groupBoxApp.Controls.Add(appVersionLabel);
            groupBoxApp.Location = new System.Drawing.Point(12, 46);
            groupBoxApp.Name = "groupBoxApp";
            groupBoxApp.Size = new System.Drawing.Size(320, 56);
            groupBoxApp.TabIndex = 7;
            groupBoxApp.TabStop = false;
            groupBoxApp.Text = "Calrevel PQ Controller";
            // 
            // labelApp
            // 
            labelApp.ImeMode = ImeMode.NoControl;
            labelApp.Location = new System.Drawing.Point(32, 28);
            labelApp.Name = "labelApp";
            labelApp.Size = new System.Drawing.Size(104, 16);
            labelApp.TabIndex = 2;
            labelApp.Text = "Version";
            labelApp.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // appVersionLabel
            // 
            appVersionLabel.BackColor = SystemColors.ControlLightLight;
            appVersionLabel.BorderStyle = BorderStyle.FixedSingle;
            appVersionLabel.ImeMode = ImeMode.NoControl;
            appVersionLabel.Location = new System.Drawing.Point(144, 28);
            appVersionLabel.Name = "appVersionLabel";
            appVersionLabel.Size = new System.Drawing.Size(160, 16);
            appVersionLabel.TabIndex = 3;
            // 
            // buttonOK
            // 
            buttonOK.Location = new System.Drawing.Point(257, 325);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 9;
            buttonOK.Text = "button1";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelAppName
            // 
            labelAppName.AutoSize = true;
            labelAppName.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte) (0)));
            labelAppName.Location = new System.Drawing.Point(13, 13);
            labelAppName.Name = "labelAppName";
            labelAppName.Size = new System.Drawing.Size(57, 20);
            labelAppName.TabIndex = 10;
            labelAppName.Text = "label1";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = PQSmart.Properties.Resources.Calrevel_logga;
            pictureBox1.Location = new System.Drawing.Point(12, 250);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(145, 63);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 11;
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte) (0)));
            label1.Location = new System.Drawing.Point(12, 316);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(135, 16);
            label1.TabIndex = 12;
            label1.Text = "Calrevel Sweden AB";
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(12, 332);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(135, 16);
            label2.TabIndex = 13;
            label2.Text = "www.calrevel.example";
            // 
            // AboutFormCalrevel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(347, 356);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(pictureBox1);
            Controls.Add(labelAppName);
            Controls.Add(buttonOK);
            Controls.Add(groupBox2);
            Controls.Add(groupBoxApp);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (Icon) resources.GetObject("$this.Icon");
            Name = "AboutFormCalrevel";
            Text = "AboutFormCalrevel";
            groupBox2.ResumeLayout(false);
            groupBoxApp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
