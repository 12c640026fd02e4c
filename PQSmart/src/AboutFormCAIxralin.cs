/*
 * Shows an about dialog with the application's product version and, when a unit is connected, its
 * model, serial number, controller version and DSP version. InitializeComponent builds the
 * controls and takes layout and default texts from the form's resource file. The constructor then
 * replaces those captions with texts from AppTextsCalrevel and sets the logos. Device values are
 * read from State.ConnectedUnit once, at construction, so an open dialog does not follow later
 * connection changes.
 */
#region

using System;
using System.ComponentModel;
using System.Windows.Forms;
using BoPQSmart;
using ZalraNo;
using PQSmart.Properties;

#endregion

namespace PQSmart
{
    /// <summary>
    /// About dialog for the Ixralin branding; layout and most texts come from the form's resource
    /// file through ApplyResources.
    /// </summary>
    public class AboutFormCAIxralin : Form
    {
        private Button okButton;
        private Label label2;
        private GroupBox groupBoxApp;
        private GroupBox groupBox2;
        private Label appVersionLabel;
        private Container components;
        private Panel panelCalrevelTech;
        private Panel panelHeadCA;
        private PictureBox pictureBoxIxralin;
        private PictureBox pictureBoxCalrevelTech;
        private Label labelAppName;
        private Label label4;
        private Label label6;
        private Label label8;
        private Label labelDsp;
        private Label labelSerial;
        private Label labelSerialNumber;
        private Label labelDspVersion;
        private Label labelContr;
        private Label labelModel;
        private Label labelModelName;
        private Label labelContVersion;


        public AboutFormCAIxralin()
        {
            // Must run first: it creates every control used below, and because it applies the
            // resource texts before this point, the assignments that follow win over them.
            InitializeComponent();

            groupBox2.Text = AppTextsCalrevel.METER;
            Text = AppTextsCalrevel.ABOUT;

            // Set after ApplyResources, so these images replace any image the resource file gives
            // the picture boxes.
            pictureBoxIxralin.Image = Resources.Logo_Ixralin;
            pictureBoxCalrevelTech.Image = Resources.calrevel_technology_logo_utantext;


            appVersionLabel.Text = Application.ProductVersion;
            okButton.Text = AppTextsCalrevel.OK;

            labelModel.Text = AppTextsCalrevel.MODEL;
            labelSerial.Text = AppTextsCalrevel.SERIAL_NUMBER;
            labelContr.Text = AppTextsCalrevel.CONTROLLER_VERSION;
            labelDsp.Text = AppTextsCalrevel.DSP_VERSION;

            // With no connected unit, the four value labels keep whatever text the resource file
            // assigned.
            if (State.ConnectedUnit != null)
            {

                labelModelName.Text = State.ConnectedUnit.ModelName;

                labelSerialNumber.Text = State.ConnectedUnit.Serial;
                labelContVersion.Text = State.ConnectedUnit.AVRVersion;
                labelDspVersion.Text = State.ConnectedUnit.DSPVersion;
            }
        }


        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on explicit disposal; when disposing is false
            // only the base class cleanup runs.
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
        }


        /// <summary>
        /// Layout is suspended while controls are created, configured and parented, then resumed at
        /// the end so layout runs once instead of after every change.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (AboutFormCAIxralin));
            okButton = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            appVersionLabel = new System.Windows.Forms.Label();
            groupBoxApp = new System.Windows.Forms.GroupBox();
            groupBox2 = new System.Windows.Forms.GroupBox();
            labelDsp = new System.Windows.Forms.Label();
            labelSerial = new System.Windows.Forms.Label();
            labelSerialNumber = new System.Windows.Forms.Label();
            labelDspVersion = new System.Windows.Forms.Label();
            labelContr = new System.Windows.Forms.Label();
            labelModel = new System.Windows.Forms.Label();
            labelModelName = new System.Windows.Forms.Label();
            labelContVersion = new System.Windows.Forms.Label();
            panelCalrevelTech = new System.Windows.Forms.Panel();
            label8 = new System.Windows.Forms.Label();
            pictureBoxCalrevelTech = new System.Windows.Forms.PictureBox();
            panelHeadCA = new System.Windows.Forms.Panel();
            label6 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            labelAppName = new System.Windows.Forms.Label();
            pictureBoxIxralin = new System.Windows.Forms.PictureBox();
            groupBoxApp.SuspendLayout();
            groupBox2.SuspendLayout();
            panelCalrevelTech.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBoxCalrevelTech)).BeginInit();
            panelHeadCA.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBoxIxralin)).BeginInit();
            SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(okButton, "okButton");
            okButton.Name = "okButton";
            okButton.Click += new System.EventHandler(okButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // appVersionLabel
            // 
            appVersionLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            appVersionLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(appVersionLabel, "appVersionLabel");
            appVersionLabel.Name = "appVersionLabel";
            // 
            // groupBoxApp
            // 
            groupBoxApp.Controls.Add(label2);
            groupBoxApp.Controls.Add(appVersionLabel);
            resources.ApplyResources(groupBoxApp, "groupBoxApp");
            groupBoxApp.Name = "groupBoxApp";
            groupBoxApp.TabStop = false;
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
            resources.ApplyResources(groupBox2, "groupBox2");
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            // 
            // labelDsp
            // 
            resources.ApplyResources(labelDsp, "labelDsp");
            labelDsp.Name = "labelDsp";
            // 
            // labelSerial
            // 
            resources.ApplyResources(labelSerial, "labelSerial");
            labelSerial.Name = "labelSerial";
            // 
            // labelSerialNumber
            // 
            labelSerialNumber.BackColor = System.Drawing.SystemColors.ControlLightLight;
            labelSerialNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(labelSerialNumber, "labelSerialNumber");
            labelSerialNumber.Name = "labelSerialNumber";
            // 
            // labelDspVersion
            // 
            labelDspVersion.BackColor = System.Drawing.SystemColors.ControlLightLight;
            labelDspVersion.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(labelDspVersion, "labelDspVersion");
            labelDspVersion.Name = "labelDspVersion";
            // 
            // labelContr
            // 
            resources.ApplyResources(labelContr, "labelContr");
            labelContr.Name = "labelContr";
            // 
            // labelModel
            // 
            resources.ApplyResources(labelModel, "labelModel");
            labelModel.Name = "labelModel";
            // 
            // labelModelName
            // 
            labelModelName.BackColor = System.Drawing.SystemColors.ControlLightLight;
            labelModelName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(labelModelName, "labelModelName");
            labelModelName.Name = "labelModelName";
            // 
            // labelContVersion
            // 
            labelContVersion.BackColor = System.Drawing.SystemColors.ControlLightLight;
            labelContVersion.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(labelContVersion, "labelContVersion");
            labelContVersion.Name = "labelContVersion";
            // 
            // panelCalrevelTech
            // 
            panelCalrevelTech.Controls.Add(label8);
            panelCalrevelTech.Controls.Add(pictureBoxCalrevelTech);
            resources.ApplyResources(panelCalrevelTech, "panelCalrevelTech");
            panelCalrevelTech.Name = "panelCalrevelTech";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // pictureBoxCalrevelTech
            // 
            resources.ApplyResources(pictureBoxCalrevelTech, "pictureBoxCalrevelTech");
            pictureBoxCalrevelTech.Name = "pictureBoxCalrevelTech";
            pictureBoxCalrevelTech.TabStop = false;
            // 
            // panelHeadCA
            // 
            panelHeadCA.Controls.Add(label6);
            panelHeadCA.Controls.Add(label4);
            panelHeadCA.Controls.Add(labelAppName);
            panelHeadCA.Controls.Add(pictureBoxIxralin);
            resources.ApplyResources(panelHeadCA, "panelHeadCA");
            panelHeadCA.Name = "panelHeadCA";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // labelAppName
            // 
            resources.ApplyResources(labelAppName, "labelAppName");
            labelAppName.Name = "labelAppName";
            // 
            // pictureBoxIxralin
            // 
            pictureBoxIxralin.Image = PQSmart.Properties.Resources.Logo_Ixralin;
            resources.ApplyResources(pictureBoxIxralin, "pictureBoxIxralin");
            pictureBoxIxralin.Name = "pictureBoxIxralin";
            pictureBoxIxralin.TabStop = false;
            // 
            // AboutFormCAIxralin
            // 
            resources.ApplyResources(this, "$this");
            BackColor = System.Drawing.SystemColors.ControlLight;
            Controls.Add(panelHeadCA);
            Controls.Add(panelCalrevelTech);
            Controls.Add(groupBox2);
            Controls.Add(groupBoxApp);
            Controls.Add(okButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "AboutFormCAIxralin";
            TopMost = true;
            Paint += new System.Windows.Forms.PaintEventHandler(OnPaint);
            groupBoxApp.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            panelCalrevelTech.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (pictureBoxCalrevelTech)).EndInit();
            panelHeadCA.ResumeLayout(false);
            panelHeadCA.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (pictureBoxIxralin)).EndInit();
            ResumeLayout(false);
        }


        /// <summary>
        /// Close disposes a form shown modelessly, but only hides one shown with ShowDialog.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }


        private void reqVerInfoButton_Click(object sender, EventArgs e)
        {
        }

        public delegate void ControlTextUpateMethod(Control control, string text);

        /// <summary>
        /// Its signature matches ControlTextUpateMethod, so an instance of that delegate can wrap
        /// it; it assigns the text directly and does no thread marshalling itself.
        /// </summary>
        public void SetControlText(Control control, string text)
        {
            control.Text = text;
        }


        private void OnPaint(object sender, PaintEventArgs e)
        {
        }
    }
}
