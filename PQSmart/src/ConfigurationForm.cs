/*
 * Edits a measurement unit's configuration in a dialog and writes it back to the unit. The
 * constructor builds the control tree, relabels it from the text tables, fills the norm list and
 * the interval presets, and then loads values from State.CurrentConfiguration through the
 * Utilities helpers. Five storage-interval rows each pair a preset combo with a seconds box
 * through two parallel lists, and two handlers keep each pair in step. Choosing the user-defined
 * norm shows the interval tab, and any other norm hides it. OK asks for confirmation, copies the
 * control values into the shared configuration, applies the chosen norm's report values, sends the
 * configuration and closes. Cancel sets DialogResult.Cancel and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel; 
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZalraNo;
using BoPQSmart;
using PQSmart.Properties;
using PQSmart.Utilities;
using PQSmart.ViewObjects;
using DomainEntities;

namespace PQSmart
{
    /// <summary>
    /// The dialog reads from and writes to State.CurrentConfiguration directly and holds no copy of
    /// its own, so values are only committed by the OK path.
    /// </summary>
    public class ConfigurationForm : Form
    {
        /// <summary>
        /// These are const so that both interval handlers can use them as switch case labels. Each
        /// names a duration that the combo handler turns into seconds, for example "30 min" gives
        /// 1800.
        /// </summary>
        public const String CB_5H = "5 h";
        public const String CB_2H = "2 h";
        public const String CB_1H = "1 h";
        public const String CB_30MIN = "30 min";
        public const String CB_10MIN = "10 min";
        public const String CB_5MIN = "5 min";
        public const String CB_1MIN = "1 min";
        public const String CB_30S = "30 s";
        public const String CB_10S = "10 s";
        public const String CB_5S = "5 s";
        public const String CB_1S = "1 s";

        private IContainer components;
        private TabControl tabControlConfiguration;
        private TabPage tabPageGeneral;
        private ComboBox comboBoxNorm;
        private Button buttonOK;
        private Button buttonCancel;
        private Label label2;
        private Label label1;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label label4;
        private Label label3;
        private NumericUpDown numericUpDownPosttrig;
        private NumericUpDown numericUpDownHysteresis;
        private NumericUpDown numericUpDownPretrig;
        private NumericUpDown numericUpDownSwellLimit;
        private NumericUpDown numericUpDownSagLimit;
        private PQSmart.Utilities.NumericTextBox numericTextBoxNominalVoltage;
        private PictureBox pictureBox1;
        private CheckBox checkBoxSlidingReference;
        private Label label8;
        private Label labelName;
        private TextBox textBoxUnitName;
        private TabControl tabControlEvents;
        private TabPage tabPageSagSwell;
        private TabPage tabPageTransients;
        private TabPage tabPageVoltageLeaps;
        private NumericUpDown numericUpDown11;
        private Label labelPretrigWavf;
        private NumericUpDown numericUpDown12;
        private Label labelPosttrigWavf;
        private NumericUpDown numericUpDown2;
        private Label labelPretrigTrans;
        private NumericUpDown numericUpDown3;
        private Label labelPosttrigTrans;
        private CheckBox checkBox2;
        private Label labelRecAsEvent;
        private Label labelSteadyStateLevel;
        private GroupBox groupBoxSagSwellWaveForm;
        private CheckBox checkBox3;
        private Label labelRecWavef;
        private NumericUpDown numericUpDown1;
        private Label labelTriglevelTrans;
        private PQSmart.Utilities.NumericTextBox numericTextBox1;
        private TabPage tabPageIntervals;
        private Label labelIntPlt;
        private Label labelIntPst;
        private Label labelIntTHD;
        private Label labelIntFreq;
        private Label labelIntVolt;
        private Label labelNoReport;
        private NumericUpDown numericUpDown8;
        private NumericUpDown numericUpDown7;
        private NumericUpDown numericUpDown6;
        private NumericUpDown numericUpDown5;
        private NumericUpDown numericUpDown4;
        private ComboBox comboBox5;
        private ComboBox comboBox4;
        private ComboBox comboBox3;
        /// <summary>
        /// This is the second row, frequency. Its combo lacks the 5 s and 1 s presets, and its
        /// paired box starts at a minimum of 10.
        /// </summary>
        private ComboBox cbIntervFreq;
        private ComboBox comboBox1;
        private Label lblFlags;
        private CheckBox checkBox1;
        /// <summary>
        /// Both radio buttons sit directly on tabPageGeneral, so checking one unchecks the other,
        /// and 50 Hz starts checked. Only r60Hz carries a Tag value.
        /// </summary>
        private RadioButton r60Hz;
        private RadioButton r50Hz;

        /// <summary>
        /// Filled in the constructor. An index into one list is used directly on the other.
        /// </summary>
        private List<ComboBox> cbListStorageIntervals = new List<ComboBox>();
        /// <summary>
        /// This holds the seconds boxes in the same row order as cbListStorageIntervals, and the
        /// two interval handlers look each box up by that shared index.
        /// </summary>
        private List<NumericUpDown> numUDListStorageIntervals = new List<NumericUpDown>();
        /// <summary>
        /// Preset labels in descending order. The same strings are the case labels in both interval
        /// handlers, so they must stay identical.
        /// </summary>
        private List<String> stringsPresetStInt = new List<String>();

        /// <summary>
        /// Standard designer disposal. Components are released only on an explicit Dispose, not
        /// when called from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is checked for null because Dispose can run before or without it ever
            // being set.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control, puts it into its container and sets fixed texts that the
        /// constructor later replaces. Layout stays suspended, and each NumericUpDown stays between
        /// BeginInit and EndInit, until all properties are set, so Minimum, Maximum and Value are
        /// applied together. The interval boxes accept 1 to 100000 seconds, or 10 to 100000 for
        /// frequency. The other numeric boxes keep the NumericUpDown defaults of 0 to 100 with no
        /// decimals. The interval and norm handlers are attached here, so they can already fire
        /// while the constructor loads values.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurationForm));
            this.tabControlConfiguration = new TabControl();
            this.tabPageGeneral = new TabPage();
            this.r60Hz = new RadioButton();
            this.r50Hz = new RadioButton();
            this.lblFlags = new Label();
            this.checkBox1 = new CheckBox();
            this.tabControlEvents = new TabControl();
            this.tabPageSagSwell = new TabPage();
            this.label6 = new Label();
            this.groupBoxSagSwellWaveForm = new GroupBox();
            this.checkBox3 = new CheckBox();
            this.numericUpDown11 = new NumericUpDown();
            this.labelRecWavef = new Label();
            this.labelPosttrigWavf = new Label();
            this.labelPretrigWavf = new Label();
            this.numericUpDown12 = new NumericUpDown();
            this.checkBoxSlidingReference = new CheckBox();
            this.numericUpDownHysteresis = new NumericUpDown();
            this.label8 = new Label();
            this.label3 = new Label();
            this.numericUpDownPosttrig = new NumericUpDown();
            this.label4 = new Label();
            this.label5 = new Label();
            this.numericUpDownPretrig = new NumericUpDown();
            this.numericUpDownSwellLimit = new NumericUpDown();
            this.label7 = new Label();
            this.numericUpDownSagLimit = new NumericUpDown();
            this.tabPageTransients = new TabPage();
            this.numericUpDown1 = new NumericUpDown();
            this.labelTriglevelTrans = new Label();
            this.numericUpDown2 = new NumericUpDown();
            this.labelPretrigTrans = new Label();
            this.numericUpDown3 = new NumericUpDown();
            this.labelPosttrigTrans = new Label();
            this.tabPageVoltageLeaps = new TabPage();
            this.numericTextBox1 = new PQSmart.Utilities.NumericTextBox();
            this.checkBox2 = new CheckBox();
            this.labelRecAsEvent = new Label();
            this.labelSteadyStateLevel = new Label();
            this.tabPageIntervals = new TabPage();
            this.comboBox5 = new ComboBox();
            this.comboBox4 = new ComboBox();
            this.comboBox3 = new ComboBox();
            this.cbIntervFreq = new ComboBox();
            this.comboBox1 = new ComboBox();
            this.numericUpDown8 = new NumericUpDown();
            this.numericUpDown7 = new NumericUpDown();
            this.numericUpDown6 = new NumericUpDown();
            this.numericUpDown5 = new NumericUpDown();
            this.numericUpDown4 = new NumericUpDown();
            this.labelNoReport = new Label();
            this.labelIntPlt = new Label();
            this.labelIntPst = new Label();
            this.labelIntTHD = new Label();
            this.labelIntFreq = new Label();
            this.labelIntVolt = new Label();
            this.labelName = new Label();
            this.textBoxUnitName = new TextBox();
            this.numericTextBoxNominalVoltage = new PQSmart.Utilities.NumericTextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.comboBoxNorm = new ComboBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.pictureBox1 = new PictureBox();
            this.tabControlConfiguration.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabControlEvents.SuspendLayout();
            this.tabPageSagSwell.SuspendLayout();
            this.groupBoxSagSwellWaveForm.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDown11)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown12)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownHysteresis)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownPosttrig)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownPretrig)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownSwellLimit)).BeginInit();
            ((ISupportInitialize)(this.numericUpDownSagLimit)).BeginInit();
            this.tabPageTransients.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown2)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown3)).BeginInit();
            this.tabPageVoltageLeaps.SuspendLayout();
            this.tabPageIntervals.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDown8)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown7)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown6)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown5)).BeginInit();
            ((ISupportInitialize)(this.numericUpDown4)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();

            this.tabControlConfiguration.Controls.Add(this.tabPageGeneral);
            this.tabControlConfiguration.Location = new Point(15, 12);
            this.tabControlConfiguration.Name = "tabControlConfiguration";
            this.tabControlConfiguration.SelectedIndex = 0;
            this.tabControlConfiguration.Size = new Size(373, 551);
            this.tabControlConfiguration.TabIndex = 0;

            this.tabPageGeneral.Controls.Add(this.r60Hz);
            this.tabPageGeneral.Controls.Add(this.r50Hz);
            this.tabPageGeneral.Controls.Add(this.lblFlags);
            this.tabPageGeneral.Controls.Add(this.checkBox1);
            this.tabPageGeneral.Controls.Add(this.tabControlEvents);
            this.tabPageGeneral.Controls.Add(this.labelName);
            this.tabPageGeneral.Controls.Add(this.textBoxUnitName);
            this.tabPageGeneral.Controls.Add(this.numericTextBoxNominalVoltage);
            this.tabPageGeneral.Controls.Add(this.label2);
            this.tabPageGeneral.Controls.Add(this.label1);
            this.tabPageGeneral.Controls.Add(this.comboBoxNorm);
            this.tabPageGeneral.Location = new Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new Padding(3);
            this.tabPageGeneral.Size = new Size(365, 525);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;

            this.r60Hz.AutoSize = true;
            this.r60Hz.Location = new Point(283, 171);
            this.r60Hz.Name = "r60Hz";
            this.r60Hz.Size = new Size(53, 17);
            this.r60Hz.TabIndex = 11;
            this.r60Hz.Tag = "BH";
            this.r60Hz.Text = "60 Hz";
            this.r60Hz.UseVisualStyleBackColor = true;

            this.r50Hz.AutoSize = true;
            this.r50Hz.Checked = true;
            this.r50Hz.Location = new Point(283, 149);
            this.r50Hz.Name = "r50Hz";
            this.r50Hz.Size = new Size(53, 17);
            this.r50Hz.TabIndex = 10;
            this.r50Hz.TabStop = true;
            this.r50Hz.Text = "50 Hz";
            this.r50Hz.UseVisualStyleBackColor = true;

            this.lblFlags.Location = new Point(35, 143);
            this.lblFlags.Name = "lblFlags";
            this.lblFlags.Size = new Size(123, 23);
            this.lblFlags.TabIndex = 9;
            this.lblFlags.Text = "flagging";
            this.lblFlags.TextAlign = ContentAlignment.MiddleRight;

            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(164, 148);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(15, 14);
            this.checkBox1.TabIndex = 8;
            this.checkBox1.Tag = "B4";
            this.checkBox1.UseVisualStyleBackColor = true;

            this.tabControlEvents.Controls.Add(this.tabPageSagSwell);
            this.tabControlEvents.Controls.Add(this.tabPageTransients);
            this.tabControlEvents.Controls.Add(this.tabPageVoltageLeaps);
            this.tabControlEvents.Controls.Add(this.tabPageIntervals);
            this.tabControlEvents.Location = new Point(6, 195);
            this.tabControlEvents.Name = "tabControlEvents";
            this.tabControlEvents.SelectedIndex = 0;
            this.tabControlEvents.Size = new Size(353, 314);
            this.tabControlEvents.TabIndex = 4;

            this.tabPageSagSwell.Controls.Add(this.label6);
            this.tabPageSagSwell.Controls.Add(this.groupBoxSagSwellWaveForm);
            this.tabPageSagSwell.Controls.Add(this.checkBoxSlidingReference);
            this.tabPageSagSwell.Controls.Add(this.numericUpDownHysteresis);
            this.tabPageSagSwell.Controls.Add(this.label8);
            this.tabPageSagSwell.Controls.Add(this.label3);
            this.tabPageSagSwell.Controls.Add(this.numericUpDownPosttrig);
            this.tabPageSagSwell.Controls.Add(this.label4);
            this.tabPageSagSwell.Controls.Add(this.label5);
            this.tabPageSagSwell.Controls.Add(this.numericUpDownPretrig);
            this.tabPageSagSwell.Controls.Add(this.numericUpDownSwellLimit);
            this.tabPageSagSwell.Controls.Add(this.label7);
            this.tabPageSagSwell.Controls.Add(this.numericUpDownSagLimit);
            this.tabPageSagSwell.Location = new Point(4, 22);
            this.tabPageSagSwell.Name = "tabPageSagSwell";
            this.tabPageSagSwell.Padding = new Padding(3);
            this.tabPageSagSwell.Size = new Size(345, 288);
            this.tabPageSagSwell.TabIndex = 0;
            this.tabPageSagSwell.Text = "tabPage1";
            this.tabPageSagSwell.UseVisualStyleBackColor = true;

            this.label6.Location = new Point(6, 87);
            this.label6.Name = "label6";
            this.label6.Size = new Size(259, 38);
            this.label6.TabIndex = 10;
            this.label6.Text = "Sag/swell posttrig (s)";
            this.label6.TextAlign = ContentAlignment.MiddleRight;

            this.groupBoxSagSwellWaveForm.Controls.Add(this.checkBox3);
            this.groupBoxSagSwellWaveForm.Controls.Add(this.numericUpDown11);
            this.groupBoxSagSwellWaveForm.Controls.Add(this.labelRecWavef);
            this.groupBoxSagSwellWaveForm.Controls.Add(this.labelPosttrigWavf);
            this.groupBoxSagSwellWaveForm.Controls.Add(this.labelPretrigWavf);
            this.groupBoxSagSwellWaveForm.Controls.Add(this.numericUpDown12);
            this.groupBoxSagSwellWaveForm.Location = new Point(28, 182);
            this.groupBoxSagSwellWaveForm.Name = "groupBoxSagSwellWaveForm";
            this.groupBoxSagSwellWaveForm.Size = new Size(304, 100);
            this.groupBoxSagSwellWaveForm.TabIndex = 23;
            this.groupBoxSagSwellWaveForm.TabStop = false;
            this.groupBoxSagSwellWaveForm.Text = "Waveforms";

            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new Point(243, 23);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new Size(15, 14);
            this.checkBox3.TabIndex = 25;
            this.checkBox3.Tag = "B5";
            this.checkBox3.UseVisualStyleBackColor = true;

            this.numericUpDown11.Location = new Point(243, 76);
            this.numericUpDown11.Name = "numericUpDown11";
            this.numericUpDown11.Size = new Size(55, 20);
            this.numericUpDown11.TabIndex = 22;
            this.numericUpDown11.Tag = "BG";

            this.labelRecWavef.Location = new Point(45, 18);
            this.labelRecWavef.Name = "labelRecWavef";
            this.labelRecWavef.Size = new Size(192, 23);
            this.labelRecWavef.TabIndex = 24;
            this.labelRecWavef.Text = "Record waveforms";
            this.labelRecWavef.TextAlign = ContentAlignment.MiddleRight;

            this.labelPosttrigWavf.Location = new Point(45, 73);
            this.labelPosttrigWavf.Name = "labelPosttrigWavf";
            this.labelPosttrigWavf.Size = new Size(192, 23);
            this.labelPosttrigWavf.TabIndex = 20;
            this.labelPosttrigWavf.Text = "Posttrig (cycles)";
            this.labelPosttrigWavf.TextAlign = ContentAlignment.MiddleRight;

            this.labelPretrigWavf.Location = new Point(48, 47);
            this.labelPretrigWavf.Name = "labelPretrigWavf";
            this.labelPretrigWavf.Size = new Size(189, 23);
            this.labelPretrigWavf.TabIndex = 19;
            this.labelPretrigWavf.Text = "Pretrig (cycles)";
            this.labelPretrigWavf.TextAlign = ContentAlignment.MiddleRight;

            this.numericUpDown12.Location = new Point(243, 50);
            this.numericUpDown12.Name = "numericUpDown12";
            this.numericUpDown12.Size = new Size(55, 20);
            this.numericUpDown12.TabIndex = 21;
            this.numericUpDown12.Tag = "BF";

            this.checkBoxSlidingReference.AutoSize = true;
            this.checkBoxSlidingReference.Location = new Point(271, 159);
            this.checkBoxSlidingReference.Name = "checkBoxSlidingReference";
            this.checkBoxSlidingReference.Size = new Size(15, 14);
            this.checkBoxSlidingReference.TabIndex = 18;
            this.checkBoxSlidingReference.Tag = "A3";
            this.checkBoxSlidingReference.UseVisualStyleBackColor = true;

            this.numericUpDownHysteresis.Location = new Point(271, 124);
            this.numericUpDownHysteresis.Name = "numericUpDownHysteresis";
            this.numericUpDownHysteresis.Size = new Size(55, 20);
            this.numericUpDownHysteresis.TabIndex = 15;
            this.numericUpDownHysteresis.Tag = "C6";

            this.label8.Location = new Point(73, 154);
            this.label8.Name = "label8";
            this.label8.Size = new Size(192, 23);
            this.label8.TabIndex = 17;
            this.label8.Text = "Sliding reference";
            this.label8.TextAlign = ContentAlignment.MiddleRight;

            this.label3.Location = new Point(82, 17);
            this.label3.Name = "label3";
            this.label3.Size = new Size(183, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "Trig level (%) - sags";
            this.label3.TextAlign = ContentAlignment.MiddleRight;

            this.numericUpDownPosttrig.Location = new Point(271, 98);
            this.numericUpDownPosttrig.Name = "numericUpDownPosttrig";
            this.numericUpDownPosttrig.Size = new Size(55, 20);
            this.numericUpDownPosttrig.TabIndex = 16;
            this.numericUpDownPosttrig.Tag = "C5";

            this.label4.Location = new Point(79, 43);
            this.label4.Name = "label4";
            this.label4.Size = new Size(186, 23);
            this.label4.TabIndex = 8;
            this.label4.Text = "Trig level (%) - swells";
            this.label4.TextAlign = ContentAlignment.MiddleRight;

            this.label5.Location = new Point(6, 58);
            this.label5.Name = "label5";
            this.label5.Size = new Size(259, 44);
            this.label5.TabIndex = 9;
            this.label5.Text = "Sag/swell pretrig (s)";
            this.label5.TextAlign = ContentAlignment.MiddleRight;

            this.numericUpDownPretrig.Location = new Point(271, 72);
            this.numericUpDownPretrig.Name = "numericUpDownPretrig";
            this.numericUpDownPretrig.Size = new Size(55, 20);
            this.numericUpDownPretrig.TabIndex = 14;
            this.numericUpDownPretrig.Tag = "C4";

            this.numericUpDownSwellLimit.Location = new Point(271, 46);
            this.numericUpDownSwellLimit.Name = "numericUpDownSwellLimit";
            this.numericUpDownSwellLimit.Size = new Size(55, 20);
            this.numericUpDownSwellLimit.TabIndex = 13;
            this.numericUpDownSwellLimit.Tag = "A2";

            this.label7.Location = new Point(82, 121);
            this.label7.Name = "label7";
            this.label7.Size = new Size(183, 23);
            this.label7.TabIndex = 11;
            this.label7.Text = "Hysteresis (%)";
            this.label7.TextAlign = ContentAlignment.MiddleRight;

            this.numericUpDownSagLimit.Location = new Point(271, 20);
            this.numericUpDownSagLimit.Name = "numericUpDownSagLimit";
            this.numericUpDownSagLimit.Size = new Size(54, 20);
            this.numericUpDownSagLimit.TabIndex = 12;
            this.numericUpDownSagLimit.Tag = "A1";

            this.tabPageTransients.Controls.Add(this.numericUpDown1);
            this.tabPageTransients.Controls.Add(this.labelTriglevelTrans);
            this.tabPageTransients.Controls.Add(this.numericUpDown2);
            this.tabPageTransients.Controls.Add(this.labelPretrigTrans);
            this.tabPageTransients.Controls.Add(this.numericUpDown3);
            this.tabPageTransients.Controls.Add(this.labelPosttrigTrans);
            this.tabPageTransients.Location = new Point(4, 22);
            this.tabPageTransients.Name = "tabPageTransients";
            this.tabPageTransients.Padding = new Padding(3);
            this.tabPageTransients.Size = new Size(345, 288);
            this.tabPageTransients.TabIndex = 1;
            this.tabPageTransients.Text = "tabPage2";
            this.tabPageTransients.UseVisualStyleBackColor = true;

            this.numericUpDown1.Location = new Point(173, 131);
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new Size(55, 20);
            this.numericUpDown1.TabIndex = 30;
            this.numericUpDown1.Tag = "CB";

            this.labelTriglevelTrans.Location = new Point(-25, 128);
            this.labelTriglevelTrans.Name = "labelTriglevelTrans";
            this.labelTriglevelTrans.Size = new Size(192, 23);
            this.labelTriglevelTrans.TabIndex = 29;
            this.labelTriglevelTrans.Text = "Trig level (%)";
            this.labelTriglevelTrans.TextAlign = ContentAlignment.MiddleRight;

            this.numericUpDown2.Location = new Point(173, 91);
            this.numericUpDown2.Name = "numericUpDown2";
            this.numericUpDown2.Size = new Size(55, 20);
            this.numericUpDown2.TabIndex = 28;
            this.numericUpDown2.Tag = "A6";

            this.labelPretrigTrans.Location = new Point(-22, 62);
            this.labelPretrigTrans.Name = "labelPretrigTrans";
            this.labelPretrigTrans.Size = new Size(189, 23);
            this.labelPretrigTrans.TabIndex = 21;
            this.labelPretrigTrans.Text = "Pretrig (cycles)";
            this.labelPretrigTrans.TextAlign = ContentAlignment.MiddleRight;

            this.numericUpDown3.Location = new Point(173, 65);
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new Size(55, 20);
            this.numericUpDown3.TabIndex = 26;
            this.numericUpDown3.Tag = "A5";

            this.labelPosttrigTrans.Location = new Point(-25, 88);
            this.labelPosttrigTrans.Name = "labelPosttrigTrans";
            this.labelPosttrigTrans.Size = new Size(192, 23);
            this.labelPosttrigTrans.TabIndex = 22;
            this.labelPosttrigTrans.Text = "Posttrig (cycles)";
            this.labelPosttrigTrans.TextAlign = ContentAlignment.MiddleRight;

            this.tabPageVoltageLeaps.Controls.Add(this.numericTextBox1);
            this.tabPageVoltageLeaps.Controls.Add(this.checkBox2);
            this.tabPageVoltageLeaps.Controls.Add(this.labelRecAsEvent);
            this.tabPageVoltageLeaps.Controls.Add(this.labelSteadyStateLevel);
            this.tabPageVoltageLeaps.Location = new Point(4, 22);
            this.tabPageVoltageLeaps.Name = "tabPageVoltageLeaps";
            this.tabPageVoltageLeaps.Padding = new Padding(3);
            this.tabPageVoltageLeaps.Size = new Size(345, 288);
            this.tabPageVoltageLeaps.TabIndex = 2;
            this.tabPageVoltageLeaps.Text = "tabPage1";
            this.tabPageVoltageLeaps.UseVisualStyleBackColor = true;

            this.numericTextBox1.Location = new Point(173, 106);
            this.numericTextBox1.Name = "numericTextBox1";
            this.numericTextBox1.Size = new Size(55, 20);
            this.numericTextBox1.TabIndex = 31;
            this.numericTextBox1.Tag = "7D";

            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(174, 80);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(15, 14);
            this.checkBox2.TabIndex = 30;
            this.checkBox2.Tag = "BC";
            this.checkBox2.UseVisualStyleBackColor = true;

            this.labelRecAsEvent.Location = new Point(6, 75);
            this.labelRecAsEvent.Name = "labelRecAsEvent";
            this.labelRecAsEvent.Size = new Size(162, 23);
            this.labelRecAsEvent.TabIndex = 29;
            this.labelRecAsEvent.Text = "Record as event";
            this.labelRecAsEvent.TextAlign = ContentAlignment.MiddleRight;

            this.labelSteadyStateLevel.Location = new Point(3, 106);
            this.labelSteadyStateLevel.Name = "labelSteadyStateLevel";
            this.labelSteadyStateLevel.Size = new Size(164, 23);
            this.labelSteadyStateLevel.TabIndex = 19;
            this.labelSteadyStateLevel.Text = "Steady-state level (%)";
            this.labelSteadyStateLevel.TextAlign = ContentAlignment.MiddleRight;

            this.tabPageIntervals.Controls.Add(this.comboBox5);
            this.tabPageIntervals.Controls.Add(this.comboBox4);
            this.tabPageIntervals.Controls.Add(this.comboBox3);
            this.tabPageIntervals.Controls.Add(this.cbIntervFreq);
            this.tabPageIntervals.Controls.Add(this.comboBox1);
            this.tabPageIntervals.Controls.Add(this.numericUpDown8);
            this.tabPageIntervals.Controls.Add(this.numericUpDown7);
            this.tabPageIntervals.Controls.Add(this.numericUpDown6);
            this.tabPageIntervals.Controls.Add(this.numericUpDown5);
            this.tabPageIntervals.Controls.Add(this.numericUpDown4);
            this.tabPageIntervals.Controls.Add(this.labelNoReport);
            this.tabPageIntervals.Controls.Add(this.labelIntPlt);
            this.tabPageIntervals.Controls.Add(this.labelIntPst);
            this.tabPageIntervals.Controls.Add(this.labelIntTHD);
            this.tabPageIntervals.Controls.Add(this.labelIntFreq);
            this.tabPageIntervals.Controls.Add(this.labelIntVolt);
            this.tabPageIntervals.Location = new Point(4, 22);
            this.tabPageIntervals.Name = "tabPageIntervals";
            this.tabPageIntervals.Padding = new Padding(3);
            this.tabPageIntervals.Size = new Size(345, 288);
            this.tabPageIntervals.TabIndex = 3;
            this.tabPageIntervals.Text = "intervals";
            this.tabPageIntervals.UseVisualStyleBackColor = true;

            this.comboBox5.FormattingEnabled = true;
            this.comboBox5.Location = new Point(230, 154);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new Size(68, 21);
            this.comboBox5.TabIndex = 56;
            this.comboBox5.SelectedIndexChanged += new EventHandler(this.comboBoxStorageIntervals_SelectedIndexChanged);

            this.comboBox4.FormattingEnabled = true;
            this.comboBox4.Location = new Point(230, 128);
            this.comboBox4.Name = "comboBox4";
            this.comboBox4.Size = new Size(68, 21);
            this.comboBox4.TabIndex = 55;
            this.comboBox4.SelectedIndexChanged += new EventHandler(this.comboBoxStorageIntervals_SelectedIndexChanged);

            this.comboBox3.FormattingEnabled = true;
            this.comboBox3.Location = new Point(230, 102);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new Size(68, 21);
            this.comboBox3.TabIndex = 54;
            this.comboBox3.SelectedIndexChanged += new EventHandler(this.comboBoxStorageIntervals_SelectedIndexChanged);

            this.cbIntervFreq.FormattingEnabled = true;
            this.cbIntervFreq.Location = new Point(230, 76);
            this.cbIntervFreq.Name = "cbIntervFreq";
            this.cbIntervFreq.Size = new Size(68, 21);
            this.cbIntervFreq.TabIndex = 53;
            this.cbIntervFreq.SelectedIndexChanged += new EventHandler(this.comboBoxStorageIntervals_SelectedIndexChanged);

            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(230, 50);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(68, 21);
            this.comboBox1.TabIndex = 52;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBoxStorageIntervals_SelectedIndexChanged);

            this.numericUpDown8.Location = new Point(169, 155);
            this.numericUpDown8.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDown8.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown8.Name = "numericUpDown8";
            this.numericUpDown8.Size = new Size(55, 20);
            this.numericUpDown8.TabIndex = 51;
            this.numericUpDown8.Tag = "C1";
            this.numericUpDown8.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown8.ValueChanged += new EventHandler(this.numericUpDownStorageIntervals_ValueChanged);

            this.numericUpDown7.Location = new Point(169, 129);
            this.numericUpDown7.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDown7.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown7.Name = "numericUpDown7";
            this.numericUpDown7.Size = new Size(55, 20);
            this.numericUpDown7.TabIndex = 50;
            this.numericUpDown7.Tag = "C0";
            this.numericUpDown7.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown7.ValueChanged += new EventHandler(this.numericUpDownStorageIntervals_ValueChanged);

            this.numericUpDown6.Location = new Point(169, 103);
            this.numericUpDown6.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDown6.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown6.Name = "numericUpDown6";
            this.numericUpDown6.Size = new Size(55, 20);
            this.numericUpDown6.TabIndex = 49;
            this.numericUpDown6.Tag = "B9";
            this.numericUpDown6.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown6.ValueChanged += new EventHandler(this.numericUpDownStorageIntervals_ValueChanged);

            this.numericUpDown5.Location = new Point(169, 77);
            this.numericUpDown5.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDown5.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericUpDown5.Name = "numericUpDown5";
            this.numericUpDown5.Size = new Size(55, 20);
            this.numericUpDown5.TabIndex = 48;
            this.numericUpDown5.Tag = "B7";
            this.numericUpDown5.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericUpDown5.ValueChanged += new EventHandler(this.numericUpDownStorageIntervals_ValueChanged);

            this.numericUpDown4.Location = new Point(169, 51);
            this.numericUpDown4.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDown4.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown4.Name = "numericUpDown4";
            this.numericUpDown4.Size = new Size(55, 20);
            this.numericUpDown4.TabIndex = 47;
            this.numericUpDown4.Tag = "B6";
            this.numericUpDown4.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown4.ValueChanged += new EventHandler(this.numericUpDownStorageIntervals_ValueChanged);

            this.labelNoReport.BorderStyle = BorderStyle.FixedSingle;
            this.labelNoReport.Location = new Point(19, 199);
            this.labelNoReport.Name = "labelNoReport";
            this.labelNoReport.Size = new Size(279, 72);
            this.labelNoReport.TabIndex = 46;
            this.labelNoReport.Text = "labelNoReport";

            this.labelIntPlt.Location = new Point(25, 152);
            this.labelIntPlt.Name = "labelIntPlt";
            this.labelIntPlt.Size = new Size(138, 23);
            this.labelIntPlt.TabIndex = 42;
            this.labelIntPlt.Text = "plt";
            this.labelIntPlt.TextAlign = ContentAlignment.MiddleRight;

            this.labelIntPst.Location = new Point(25, 126);
            this.labelIntPst.Name = "labelIntPst";
            this.labelIntPst.Size = new Size(138, 23);
            this.labelIntPst.TabIndex = 40;
            this.labelIntPst.Text = "pst";
            this.labelIntPst.TextAlign = ContentAlignment.MiddleRight;

            this.labelIntTHD.Location = new Point(25, 100);
            this.labelIntTHD.Name = "labelIntTHD";
            this.labelIntTHD.Size = new Size(138, 23);
            this.labelIntTHD.TabIndex = 38;
            this.labelIntTHD.Text = "övert";
            this.labelIntTHD.TextAlign = ContentAlignment.MiddleRight;

            this.labelIntFreq.Location = new Point(25, 74);
            this.labelIntFreq.Name = "labelIntFreq";
            this.labelIntFreq.Size = new Size(138, 23);
            this.labelIntFreq.TabIndex = 34;
            this.labelIntFreq.Text = "fre";
            this.labelIntFreq.TextAlign = ContentAlignment.MiddleRight;

            this.labelIntVolt.Location = new Point(25, 48);
            this.labelIntVolt.Name = "labelIntVolt";
            this.labelIntVolt.Size = new Size(138, 23);
            this.labelIntVolt.TabIndex = 32;
            this.labelIntVolt.Text = "spä";
            this.labelIntVolt.TextAlign = ContentAlignment.MiddleRight;

            this.labelName.Location = new Point(18, 15);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(123, 23);
            this.labelName.TabIndex = 7;
            this.labelName.Text = "Unit name";
            this.labelName.TextAlign = ContentAlignment.MiddleRight;

            this.textBoxUnitName.Location = new Point(147, 17);
            this.textBoxUnitName.Name = "textBoxUnitName";
            this.textBoxUnitName.Size = new Size(195, 20);
            this.textBoxUnitName.TabIndex = 6;
            this.textBoxUnitName.Tag = "AH";

            this.numericTextBoxNominalVoltage.Location = new Point(147, 43);
            this.numericTextBoxNominalVoltage.Name = "numericTextBoxNominalVoltage";
            this.numericTextBoxNominalVoltage.Size = new Size(56, 20);
            this.numericTextBoxNominalVoltage.TabIndex = 5;
            this.numericTextBoxNominalVoltage.Tag = "B3";

            this.label2.Location = new Point(51, 75);
            this.label2.Name = "label2";
            this.label2.Size = new Size(64, 23);
            this.label2.TabIndex = 4;
            this.label2.Text = "Norm";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;

            this.label1.Location = new Point(18, 41);
            this.label1.Name = "label1";
            this.label1.Size = new Size(123, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "Nominal voltage (V)";
            this.label1.TextAlign = ContentAlignment.MiddleRight;

            this.comboBoxNorm.FormattingEnabled = true;
            this.comboBoxNorm.Location = new Point(54, 101);
            this.comboBoxNorm.Name = "comboBoxNorm";
            this.comboBoxNorm.Size = new Size(288, 21);
            this.comboBoxNorm.TabIndex = 1;
            this.comboBoxNorm.Tag = "C8";
            this.comboBoxNorm.SelectedIndexChanged += new EventHandler(this.comboBoxNorm_SelectedIndexChanged);

            this.buttonOK.Location = new Point(230, 587);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(311, 587);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;

            this.pictureBox1.Image = Resources.Calrevel_logga;
            this.pictureBox1.Location = new Point(13, 569);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(85, 41);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;

            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(398, 622);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.tabControlConfiguration);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigurationForm";
            this.Text = "Configuration";
            this.tabControlConfiguration.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabControlEvents.ResumeLayout(false);
            this.tabPageSagSwell.ResumeLayout(false);
            this.tabPageSagSwell.PerformLayout();
            this.groupBoxSagSwellWaveForm.ResumeLayout(false);
            this.groupBoxSagSwellWaveForm.PerformLayout();
            ((ISupportInitialize)(this.numericUpDown11)).EndInit();
            ((ISupportInitialize)(this.numericUpDown12)).EndInit();
            ((ISupportInitialize)(this.numericUpDownHysteresis)).EndInit();
            ((ISupportInitialize)(this.numericUpDownPosttrig)).EndInit();
            ((ISupportInitialize)(this.numericUpDownPretrig)).EndInit();
            ((ISupportInitialize)(this.numericUpDownSwellLimit)).EndInit();
            ((ISupportInitialize)(this.numericUpDownSagLimit)).EndInit();
            this.tabPageTransients.ResumeLayout(false);
            ((ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((ISupportInitialize)(this.numericUpDown2)).EndInit();
            ((ISupportInitialize)(this.numericUpDown3)).EndInit();
            this.tabPageVoltageLeaps.ResumeLayout(false);
            this.tabPageVoltageLeaps.PerformLayout();
            this.tabPageIntervals.ResumeLayout(false);
            ((ISupportInitialize)(this.numericUpDown8)).EndInit();
            ((ISupportInitialize)(this.numericUpDown7)).EndInit();
            ((ISupportInitialize)(this.numericUpDown6)).EndInit();
            ((ISupportInitialize)(this.numericUpDown5)).EndInit();
            ((ISupportInitialize)(this.numericUpDown4)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Controls are first laid out with fixed texts, then relabelled from the language tables.
        /// </summary>
        public ConfigurationForm()
        {
            // Every step below touches controls, so they must exist before anything else runs.
            InitializeComponent();
            if (Utilities.Utilities.CAMode)
            {
                // In CA mode the logo is hidden and the icon loaded from the form resources is
                // replaced.
                this.Icon = Resources.CAIxralin;
                this.pictureBox1.Visible = false;
            }
            // This check runs after the CA check, so if both modes are set, the icon ends up null.
            if (Utilities.Utilities.IPPMode)
            {
                this.Icon = null;
                this.pictureBox1.Visible = false;
            }
            this.Text = AppTextsCalrevel.CONFIGURATION;

            // Each designer text is overwritten from the text tables. A control left out here
            // keeps its fixed designer text, such as the "spä" or "övert" interval labels if their
            // lines were removed.
            this.buttonOK.Text = AppTextsCalrevel.OK;
            this.buttonCancel.Text = AppTextsCalrevel.CANCEL;
            this.tabPageGeneral.Text = AppTextsCalrevel.GENERAL;
            this.label1.Text = AppTextsCalrevel.NOMINAL_VOLTAGE + " (V)";
            this.labelName.Text = AppTextsCalrevel.UNIT_NAME;
            this.label2.Text = AppTextsCalrevel.NORM;
            // ToLower uses the current culture, so the swell word is lowercased by the active
            // language's rules.
            this.tabPageSagSwell.Text = AppTextsCalrevel.SAGS + "/" + AppTextsCalrevel.SWELLS.ToLower();
            this.label7.Text = AppTextsCalrevel.HYSTERESIS + " (%)";
            this.label6.Text = AppTextsCalrevel.POSTTRIG + " (s) - " + AppTextsCalrevel.SAGS + "/" + AppTextsCalrevel.SWELLS.ToLower();
            this.label5.Text = AppTextsCalrevel.PRETRIG + " (s) - " + AppTextsCalrevel.SAGS + "/" + AppTextsCalrevel.SWELLS.ToLower();
            this.label4.Text = AppTextsCalrevel.TRIG_LEVEL + " (%) - " + AppTextsCalrevel.SWELLS;
            this.label3.Text = AppTextsCalrevel.TRIG_LEVEL + " (%) - " + AppTextsCalrevel.SAGS;
            this.label8.Text = AppTextsCalrevel.SLIDING_REFERENCE;
            // Unlike the other labels, the flagging label and the no-report notice come from
            // AppTexts_PQSmart.
            this.lblFlags.Text = AppTexts_PQSmart.FLAGGING;
            this.groupBoxSagSwellWaveForm.Text = AppTextsCalrevel.WAVEFORMS;
            this.labelRecWavef.Text = AppTextsCalrevel.RECORD_WAVEFORMS;
            this.labelPretrigWavf.Text = AppTextsCalrevel.PRETRIG + " (" + AppTextsCalrevel.CYCLES.ToLower() + ")";
            this.labelPosttrigWavf.Text = AppTextsCalrevel.POSTTRIG + " (" + AppTextsCalrevel.CYCLES.ToLower() + ")";

            this.tabPageTransients.Text = AppTextsCalrevel.TRANSIENTS;
            this.labelTriglevelTrans.Text = AppTextsCalrevel.TRIG_LEVEL + " (%)";
            this.labelPretrigTrans.Text = AppTextsCalrevel.PRETRIG + " (" + AppTextsCalrevel.CYCLES.ToLower() + ")";
            this.labelPosttrigTrans.Text = AppTextsCalrevel.POSTTRIG + " (" + AppTextsCalrevel.CYCLES.ToLower() + ")";

            this.tabPageVoltageLeaps.Text = AppTextsCalrevel.VOLTAGE_LEAPS;
            this.labelRecAsEvent.Text = AppTextsCalrevel.RECORD_AS_EVENT;
            this.labelSteadyStateLevel.Text = AppTextsCalrevel.STEADY_STATE_LEVEL + " (%)";

            this.tabPageIntervals.Text = AppTextsCalrevel.STORAGE_INTERVALS;
            this.labelIntVolt.Text = AppTextsCalrevel.VOLTAGE + " (s)";
            this.labelIntFreq.Text = AppTextsCalrevel.FREQUENCY + " (s)";
            this.labelIntTHD.Text = AppTextsCalrevel.THD + " (s)";
            this.labelIntPst.Text = AppTextsCalrevel.FLICKER + ", Pst (s)";
            this.labelIntPlt.Text = AppTextsCalrevel.FLICKER + ", Plt (s)";
            this.labelNoReport.Text = AppTexts_PQSmart.W_NO_REPORT;
            
            // German texts are longer, so the two pretrig and posttrig labels get a 7 pt font to
            // fit.
            if (Settings.Default.Language.StartsWith("de"))
            {
                // Both labels take the family of label5's font, and the same new 7 pt Font object
                // is assigned to both.
                Font f = this.label5.Font;
                this.label5.Font = this.label6.Font = new Font(f.FontFamily, 7);
            }
            // This replaces the longer labels set above, so it must stay after them.
            if (Utilities.Utilities.DanskSpecial)
            {
                label6.Text = AppTextsCalrevel.POSTTRIG + " (s)";
                label5.Text = AppTextsCalrevel.PRETRIG + " (s)";
                // This tab title is a literal and does not come from the text tables.
                tabPageSagSwell.Text = "Over-/Undersp.";
            }

            // Row order is voltage, frequency, THD, Pst, Plt, matching the labels from top to
            // bottom.
            cbListStorageIntervals.Add(comboBox1);
            // The frequency combo sits at index 1, so its numeric box must also sit at index 1,
            // here numericUpDown5.
            cbListStorageIntervals.Add(cbIntervFreq);
            cbListStorageIntervals.Add(comboBox3);
            cbListStorageIntervals.Add(comboBox4);
            cbListStorageIntervals.Add(comboBox5);
            numUDListStorageIntervals.Add(numericUpDown4);
            numUDListStorageIntervals.Add(numericUpDown5);
            numUDListStorageIntervals.Add(numericUpDown6);
            numUDListStorageIntervals.Add(numericUpDown7);
            numUDListStorageIntervals.Add(numericUpDown8);
            // Presets are added from longest to shortest, which is the order every combo shows
            // them in.
            stringsPresetStInt.Add(CB_5H);
            stringsPresetStInt.Add(CB_2H);
            stringsPresetStInt.Add(CB_1H);
            stringsPresetStInt.Add(CB_30MIN);
            stringsPresetStInt.Add(CB_10MIN);
            stringsPresetStInt.Add(CB_5MIN);
            stringsPresetStInt.Add(CB_1MIN);
            stringsPresetStInt.Add(CB_30S);
            stringsPresetStInt.Add(CB_10S);
            stringsPresetStInt.Add(CB_5S);
            stringsPresetStInt.Add(CB_1S);
            // Each of the five combos gets all eleven presets, and the frequency combo then loses
            // two of them.
            foreach (ComboBox cb in cbListStorageIntervals)
            {
                foreach (String s in stringsPresetStInt)
                {
                    cb.Items.Add(s);
                }
            }
            // The frequency interval offers no 5 s or 1 s preset. This matches numericUpDown5's
            // minimum of 10, so its ValueChanged handler never reaches the 5 or 1 case for this
            // combo.
            cbIntervFreq.Items.Remove(CB_5S);
            // Remove matches by string equality against the const, so these strings must stay
            // identical to the ones added above.
            cbIntervFreq.Items.Remove(CB_1S);


            // The first norm entry is left out in CA and IPP modes, so item indices differ between
            // modes. Selection goes by the ViewReportNorm item, not by its index.
            if (!Utilities.Utilities.CAMode && !Utilities.Utilities.IPPMode)
            {
                // The string passed in is the internal norm name that later code compares against,
                // for example "USER_DEFINED".
                this.comboBoxNorm.Items.Add(new ViewReportNorm("EIFS 2011 UNDER 1KV"));
            }
            this.comboBoxNorm.Items.Add(new ViewReportNorm("EN 50160 LV"));
            this.comboBoxNorm.Items.Add(new ViewReportNorm("FOL_2014_230V_35KV"));
            this.comboBoxNorm.Items.Add(new ViewReportNorm("USER_DEFINED"));
            // The storage-interval tab is shown only for the user-defined norm. While the page is
            // removed it is outside this.Controls, so UpdateGui below does not fill it.
            if (!State.CurrentConfiguration.ReportNormName.Equals("USER_DEFINED"))
            {
                // Removing the page does not dispose it. The tabPageIntervals field keeps it alive
                // for re-adding later.
                tabControlEvents.TabPages.Remove(tabPageIntervals);
                this.Refresh();
            }
            // Runs after the combo items exist, so the norm and interval combos can be matched
            // against the configuration.
            UpdateGui();


        }

        /// <summary>
        /// Walks the whole control tree and fills each control from the current configuration. Any
        /// mismatches are collected and shown in one message box.
        /// </summary>
        private void UpdateGui()
        {
            // Mismatch strings come from the helper, and an empty list means every control matched
            // and no box is shown.
            List<String> notMatchList = new List<String>();
            foreach (Control c in this.Controls)
            {
                Utilities.Utilities.UpdateControlAndChildren(notMatchList, c);
            }
            if (notMatchList.Count > 0)
            {
                StringBuilder strMessage = new StringBuilder();
                foreach (String notMatch in notMatchList)
                {
                    // Entries are appended with no separator added here, so any line breaks must
                    // already be in the strings.
                    strMessage.Append(notMatch);
                }
                MessageBox.Show(strMessage.ToString());
            }
        }

        /// <summary>
        /// Reads every tagged control back into State.CurrentConfiguration. Any mismatches are
        /// collected and shown together in one message box.
        /// </summary>
        private void UpdateConfiguration()
        {
            List<String> notMatchList = new List<String>();
            ViewReportNorm vrn;
            // this.Controls holds four controls, in this order: pictureBox1, buttonCancel,
            // buttonOK and tabControlConfiguration. The body runs once for each, so the CA copy
            // and, for a named norm, GetValuesReport run four times. The last pass comes right
            // after reading the tab control, so the norm's report values end on top of the user's
            // entries.
            foreach (Control c in this.Controls)
            {
                Utilities.Utilities.GetValuesControlAndChildren(notMatchList, c);
                try
                {
                    // Runs after the controls are read, so "CA" takes the transient trig level
                    // just entered under "CB". A failure is reported but does not stop the rest of
                    // the update.
                    State.CurrentConfiguration["CA"] = State.CurrentConfiguration["CB"]; // synchronize transient trig levels
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to synchronize transient trig levels - " + ex.ToString());
                }
                vrn = (ViewReportNorm)this.comboBoxNorm.SelectedItem;
                // For a named norm, the report values for that norm are applied on top of what the
                // user entered. The user-defined norm keeps the entered values.
                if (!vrn.NormNameInternal.Equals("USER_DEFINED")) Utilities.Utilities.GetValuesReport(vrn.NormNameInternal);
            }
            if (notMatchList.Count > 0)
            {
                StringBuilder strMessage = new StringBuilder();
                foreach (String notMatch in notMatchList)
                {
                    strMessage.Append(notMatch);
                }
                MessageBox.Show(strMessage.ToString());
            }
        }


        /// <summary>
        /// Two confirmations are shown. A norm change first warns about storage intervals, and
        /// cancelling there leaves the dialog open with nothing written.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Comparing the internal name with the stored ReportNormName detects a norm change. An
            // unchanged norm skips the first prompt.
            ViewReportNorm vrn = (ViewReportNorm)this.comboBoxNorm.SelectedItem;
            if (!vrn.NormNameInternal.Equals(State.CurrentConfiguration.ReportNormName))
            {
                DialogResult dialogResult2 = MessageBox.Show(AppTexts_PQSmart.W_CHANGE_STORAGE_INTERVALS, "", MessageBoxButtons.OKCancel);
                // Cancel or closing the box returns here before anything is written, and the
                // dialog stays open.
                if (dialogResult2 != System.Windows.Forms.DialogResult.OK) return;
            }
            DialogResult dialogResult = MessageBox.Show(AppTexts_PQSmart.W_WRITE_CONFIG_TO_UNIT, "", MessageBoxButtons.OKCancel);
            // Declining this second prompt also leaves the configuration untouched and the dialog
            // open.
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Values are copied into the configuration before it is sent to the unit.
                    // Close runs only if both steps succeed, so a failure keeps the dialog open
                    // for another try.
                    UpdateConfiguration();
                    BoCommands.SetConfiguration();
                    Close();
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, and the
                    // SET_CONFIG_FAILED text is its message.
                    Utilities.Utilities.HandleException(new Exception(AppTextsCalrevel.SET_CONFIG_FAILED, ex));
                }
            }
        }

        /// <summary>
        /// Adds or removes the interval tab to follow the chosen norm. A page already present or
        /// absent is left as is, so repeated selections are harmless.
        /// </summary>
        private void comboBoxNorm_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is cast without a null check, so this assumes a norm is selected
            // whenever the index changes.
            ViewReportNorm vrn = (ViewReportNorm)this.comboBoxNorm.SelectedItem;
            // The same "USER_DEFINED" literal is used in the constructor, in UpdateConfiguration
            // and here, so all of them must match the name given to the norm item.
            if (vrn.NormNameInternal.Equals("USER_DEFINED"))
            {
                if (!tabControlEvents.TabPages.Contains(tabPageIntervals))
                {
                    // Add appends the page at the end, which matches its place as the last tab in
                    // the designer layout.
                    tabControlEvents.TabPages.Add(tabPageIntervals);
                    // The page was outside the control tree when UpdateGui ran, so its controls
                    // are filled now, on re-adding. Mismatches reported here are discarded.
                    Utilities.Utilities.UpdateControlAndChildren(new List<String>(), tabPageIntervals);
                    // Switching to the tab shows the user the intervals that the new norm lets
                    // them edit.
                    tabControlEvents.SelectedTab = tabPageIntervals;
                }
            }
            else
            {
                if (tabControlEvents.TabPages.Contains(tabPageIntervals))
                {
                    // The page is detached but kept, so choosing USER_DEFINED again re-adds the
                    // same page with its controls.
                    tabControlEvents.TabPages.Remove(tabPageIntervals);
                }
            }
        }

        /// <summary>
        /// Maps a preset label to seconds in the numeric box at the same list index. For example,
        /// "5 h" gives 5 * 3600 = 18000.
        /// </summary>
        private void comboBoxStorageIntervals_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the five interval combos are wired to this handler, and an unknown sender would
            // give IndexOf -1 and throw on the list index.
            ComboBox cb = (ComboBox)sender;
            // cbListStorageIntervals and numUDListStorageIntervals are parallel lists. The combo
            // at index i drives the numeric box at index i, so both lists must be filled in the
            // same order.
            int i = cbListStorageIntervals.IndexOf(cb);
            NumericUpDown nud = numUDListStorageIntervals[i];
            switch ((String)cb.SelectedItem)
            {
                // 5 h is 5 * 3600 = 18000 seconds, and every case writes whole seconds into the
                // paired box.
                case CB_5H: nud.Value = 18000; break;
                case CB_2H: nud.Value = 7200; break;
                case CB_1H: nud.Value = 3600; break;
                // 30 min gives 30 * 60 = 1800. If the box already holds 1800, no ValueChanged
                // event follows.
                case CB_30MIN: nud.Value = 30 * 60; break;
                case CB_10MIN: nud.Value = 10 * 60; break;
                case CB_5MIN: nud.Value = 5 * 60; break;
                case CB_1MIN: nud.Value = 60; break;
                case CB_30S: nud.Value = 30; break;
                case CB_10S: nud.Value = 10; break;
                case CB_5S: nud.Value = 5; break;
                case CB_1S: nud.Value = 1; break;
                // A cleared selection (SelectedItem null) lands here and leaves the value
                // untouched.
                default: break;
            }
        }

        /// <summary>
        /// Keeps the preset combo in step with a typed value. Setting SelectedItem here raises
        /// SelectedIndexChanged, which writes the same value back. That does not loop, because an
        /// unchanged index raises no further event.
        /// </summary>
        private void numericUpDownStorageIntervals_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown nud = (NumericUpDown)sender;
            // This is the reverse lookup of the combo handler: the box's index picks its combo in
            // the parallel list.
            int i = numUDListStorageIntervals.IndexOf(nud);
            ComboBox cb = cbListStorageIntervals[i];
            // Values that are not presets (for example 45) fall to the default and clear the combo
            // to index -1. The value stays as typed.
            switch ((int)nud.Value)
            {
                // The cast drops any fraction, but the interval boxes keep the default of no
                // decimals, so the values are whole seconds. For example, 7200 selects "2 h".
                case 5 * 60 * 60: cb.SelectedItem = CB_5H; break;
                case 2 * 60 * 60: cb.SelectedItem = CB_2H; break;
                case 1 * 60 * 60: cb.SelectedItem = CB_1H; break;
                case 30 * 60: cb.SelectedItem = CB_30MIN; break;
                case 10 * 60: cb.SelectedItem = CB_10MIN; break;
                case 5 * 60: cb.SelectedItem = CB_5MIN; break;
                case 1 * 60: cb.SelectedItem = CB_1MIN; break;
                case 30: cb.SelectedItem = CB_30S; break;
                case 10: cb.SelectedItem = CB_10S; break;
                case 5: cb.SelectedItem = CB_5S; break;
                case 1: cb.SelectedItem = CB_1S; break;
                // An index that is already -1 raises no event. Otherwise the combo handler runs
                // with no item and leaves the typed value in place.
                default: cb.SelectedIndex = -1; break;
            }
        }

        /// <summary>
        /// A disabled 60 Hz button counts as 50 Hz even if it is checked.
        /// </summary>
        internal Boolean Is60Hz { get { return r60Hz.Enabled && r60Hz.Checked; } }

        
    }
}
