/*
 * Runs the controller's main window. On load it prepares the USB link and connects on a background
 * thread; after a successful connection a second background thread polls real-time values, shows
 * them and appends each sample to the values since connection. Unit commands from the menu run on
 * short-lived background threads through RunCommand, so the window stays responsive and failures
 * reach the common exception handler. The last real-time reply is kept in latestRealTimeData and
 * seeds the download range. Results are reported through Trace, whose listeners are tied to the
 * log box, and through the static connection and command events this window subscribes to.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BoPQSmart;
using DomainEntities;
using PQSmart.Properties;
using ZalraNo;
using ZalraNo.Utils;
using MetrumUsbHid;
using Microsoft.VisualBasic;
using PQSmart.Utilities;

namespace PQSmart
{
    /// <summary>
    /// The main window: connects to the meter over USB when it loads, shows the connected unit
    /// and logs the trace messages of categories I, W and E.
    /// </summary>
    public class Main : Form
    {
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem menuItemExit;
        private ToolStripMenuItem menuUnit;
        private ToolStripMenuItem menuItemConfiguration;
        private ToolStripMenuItem menuHelp;
        private ToolStripMenuItem menuItemAbout;
        private GroupBox groupBoxMeter;
        private Label labelModel;
        private Label labelModelName;
        private Label labelSerial;
        private Label labelSerialNumber;
        private Label labelDsp;
        private Label labelDspVersion;
        private RichTextBox richTextBoxLog;
        private ToolStripMenuItem menuItemTrendGraphs;
        private GroupBox groupBoxValues;
        private Label labelVoltageLN;
        private Label labelVoltageNEarth;
        private Label labelFrequency;
        private Label labelTHD;
        private Label labelFlicker;
        private Label labelMemoryUsed;
        private Label labelUnitTime;
        private Label labelLatestEvent;
        private Label labelSags;
        private Label labelSwells;
        private Label labelShortInterrupts;
        private Label labelLongInterrupts;
        private Label labelTransients;
        private Label labelHFTransients;
        private Label labelLeapsUstat;
        private Label labelLeapsUmax;
        private TrendGraphs trendGraphs;
        private ToolStripMenuItem menuItemDownload;
        private ToolStripMenuItem menuItemErase;
        private ToolStripMenuItem menuItemSynchronizeTime;
        private ToolStripMenuItem menuItemUpdateFirmware;
        private ToolStripMenuItem menuItemService;
        private ToolStripMenuItem menuItemSetSystemInfo;
        private ToolStripMenuItem menuItemCalibrate;
        private ProgressBar progressBarDownload;

        /// <summary>
        /// The unit's last real-time reply, null until one has come; its data start and end are
        /// the download's default range.
        /// </summary>
        private RealTimeData latestRealTimeData;

        /// <summary>
        /// Builds the window and hooks its log box to the trace.
        /// </summary>
        public Main()
        {
            InitializeComponent();
            if (Utilities.Utilities.CAMode)
            {
                this.Icon = Resources.CAIxralin;
            }
            // IPPMode picks the window title, independent of the CAMode icon choice above.
            this.Text = Utilities.Utilities.IPPMode ? "IPP Quality Home Box Controller" : "PQSmart Controller";
            this.menuFile.Text = AppTexts_PQSmart.FILE;
            this.menuItemExit.Text = AppTexts_PQSmart.EXIT;
            this.menuUnit.Text = AppTextsCalrevel.METER;
            this.menuHelp.Text = AppTexts_PQSmart.HELP;
            this.menuItemAbout.Text = AppTextsCalrevel.ABOUT;
            this.menuItemConfiguration.Text = AppTextsCalrevel.CONFIGURATION;
            this.groupBoxMeter.Text = AppTextsCalrevel.METER;
            this.labelModel.Text = AppTextsCalrevel.MODEL;
            this.labelSerial.Text = AppTextsCalrevel.SERIAL_NUMBER;
            this.labelDsp.Text = AppTextsCalrevel.DSP_VERSION;
            this.menuItemTrendGraphs.Text = AppTexts_PQSmart.TREND_GRAPHS;
            // The values group is built outside InitializeComponent, and it must come after that
            // method because it adds to this form's Controls.
            InitializeValues();
            this.menuItemDownload.Text = AppTexts_PQSmart.DOWNLOAD + "...";
            this.menuItemErase.Text = AppTextsCalrevel.ERASE + "...";
            this.menuItemSynchronizeTime.Text = AppTexts_PQSmart.SYNCHRONIZE_TIME;
            this.menuItemUpdateFirmware.Text = AppTexts_PQSmart.UPDATE_FIRMWARE + "...";
            this.menuItemService.Text = AppTexts_PQSmart.SERVICE;
            this.menuItemSetSystemInfo.Text = AppTexts_PQSmart.SET_SYSTEM_INFO + "...";
            this.menuItemCalibrate.Text = AppTexts_PQSmart.CALIBRATE;
            // The handlers for these static events are hooked once per window. The progress
            // handler moves the download bar, and the completion handler logs only successful
            // configuration writes and time synchronizations.
            BoConnection.DownloadedPercent += new UsbHidWrapper.PercentEventHandler(boConnection_DownloadedPercent);
            BoCommands.CommandCompleted += new BoCommands.CommandCompletedEventHandler(boCommands_CommandCompleted);

            // One listener per category, each showing only its own messages.
            Trace.Listeners.Add(new RichTextboxTraceListener(richTextBoxLog, "I"));
            Trace.Listeners.Add(new RichTextboxTraceListener(richTextBoxLog, "W"));
            Trace.Listeners.Add(new RichTextboxTraceListener(richTextBoxLog, "E"));
        }

        /// <summary>
        /// Unlike the other menu items, menuItemTrendGraphs is created further down, just before it
        /// is added to the unit menu, so it goes first in that menu, ahead of Configuration and the
        /// unit commands.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.menuFile = new ToolStripMenuItem();
            this.menuItemExit = new ToolStripMenuItem();
            this.menuUnit = new ToolStripMenuItem();
            this.menuItemConfiguration = new ToolStripMenuItem();
            this.menuHelp = new ToolStripMenuItem();
            this.menuItemAbout = new ToolStripMenuItem();
            this.groupBoxMeter = new GroupBox();
            this.labelModel = new Label();
            this.labelModelName = new Label();
            this.labelSerial = new Label();
            this.labelSerialNumber = new Label();
            this.labelDsp = new Label();
            this.labelDspVersion = new Label();
            this.richTextBoxLog = new RichTextBox();
            this.menuItemDownload = new ToolStripMenuItem();
            this.menuItemErase = new ToolStripMenuItem();
            this.menuItemSynchronizeTime = new ToolStripMenuItem();
            this.menuItemUpdateFirmware = new ToolStripMenuItem();
            this.menuItemService = new ToolStripMenuItem();
            this.menuItemSetSystemInfo = new ToolStripMenuItem();
            this.menuItemCalibrate = new ToolStripMenuItem();
            this.progressBarDownload = new ProgressBar();
            this.menuStrip.SuspendLayout();
            this.groupBoxMeter.SuspendLayout();
            this.SuspendLayout();
            //
            // menuStrip
            //
            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.menuFile, this.menuUnit, this.menuHelp });
            this.menuStrip.Location = new Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuFile.DropDownItems.Add(this.menuItemExit);
            this.menuFile.Name = "menuFile";
            this.menuItemExit.Name = "menuItemExit";
            this.menuItemExit.Click += new EventHandler(menuItemExit_Click);
            this.menuUnit.Name = "menuUnit";
            this.menuItemTrendGraphs = new ToolStripMenuItem();
            this.menuItemTrendGraphs.Name = "menuItemTrendGraphs";
            this.menuItemTrendGraphs.Click += new EventHandler(menuItemTrendGraphs_Click);
            this.menuUnit.DropDownItems.Add(this.menuItemTrendGraphs);
            this.menuUnit.DropDownItems.Add(this.menuItemConfiguration);
            this.menuItemConfiguration.Name = "menuItemConfiguration";
            this.menuItemConfiguration.Click += new EventHandler(menuItemConfiguration_Click);
            //
            // unit commands: enabled only while a unit is connected
            //
            this.menuUnit.DropDownItems.AddRange(new ToolStripItem[] { this.menuItemDownload, this.menuItemErase,
                this.menuItemSynchronizeTime, this.menuItemUpdateFirmware, this.menuItemService });
            this.menuUnit.DropDownOpening += new EventHandler(menuUnit_DropDownOpening);
            this.menuItemDownload.Name = "menuItemDownload";
            this.menuItemDownload.Click += new EventHandler(menuItemDownload_Click);
            this.menuItemErase.Name = "menuItemErase";
            this.menuItemErase.Click += new EventHandler(menuItemErase_Click);
            this.menuItemSynchronizeTime.Name = "menuItemSynchronizeTime";
            this.menuItemSynchronizeTime.Click += new EventHandler(menuItemSynchronizeTime_Click);
            this.menuItemUpdateFirmware.Name = "menuItemUpdateFirmware";
            this.menuItemUpdateFirmware.Click += new EventHandler(menuItemUpdateFirmware_Click);
            this.menuItemService.DropDownItems.AddRange(new ToolStripItem[] { this.menuItemSetSystemInfo, this.menuItemCalibrate });
            this.menuItemService.Name = "menuItemService";
            this.menuItemSetSystemInfo.Name = "menuItemSetSystemInfo";
            this.menuItemSetSystemInfo.Click += new EventHandler(menuItemSetSystemInfo_Click);
            this.menuItemCalibrate.Name = "menuItemCalibrate";
            this.menuItemCalibrate.Click += new EventHandler(menuItemCalibrate_Click);
            //
            // progressBarDownload
            //
            this.progressBarDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBarDownload.Location = new Point(12, 396);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new Size(760, 18);
            this.menuHelp.DropDownItems.Add(this.menuItemAbout);
            this.menuHelp.Name = "menuHelp";
            this.menuItemAbout.Name = "menuItemAbout";
            this.menuItemAbout.Click += new EventHandler(menuItemAbout_Click);
            //
            // groupBoxMeter
            //
            this.groupBoxMeter.Controls.Add(this.labelModel);
            this.groupBoxMeter.Controls.Add(this.labelModelName);
            this.groupBoxMeter.Controls.Add(this.labelSerial);
            this.groupBoxMeter.Controls.Add(this.labelSerialNumber);
            this.groupBoxMeter.Controls.Add(this.labelDsp);
            this.groupBoxMeter.Controls.Add(this.labelDspVersion);
            this.groupBoxMeter.Location = new Point(12, 32);
            this.groupBoxMeter.Name = "groupBoxMeter";
            this.groupBoxMeter.Size = new Size(560, 96);
            this.labelModel.Location = new Point(12, 22);
            this.labelModel.Size = new Size(140, 20);
            this.labelModelName.Location = new Point(160, 22);
            this.labelModelName.Size = new Size(380, 20);
            this.labelModelName.Name = "labelModelName";
            this.labelSerial.Location = new Point(12, 44);
            this.labelSerial.Size = new Size(140, 20);
            this.labelSerialNumber.Location = new Point(160, 44);
            this.labelSerialNumber.Size = new Size(380, 20);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelDsp.Location = new Point(12, 66);
            this.labelDsp.Size = new Size(140, 20);
            this.labelDspVersion.Location = new Point(160, 66);
            this.labelDspVersion.Size = new Size(380, 20);
            this.labelDspVersion.Name = "labelDspVersion";
            //
            // richTextBoxLog
            //
            this.richTextBoxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.richTextBoxLog.Location = new Point(12, 420);
            this.richTextBoxLog.Name = "richTextBoxLog";
            this.richTextBoxLog.ReadOnly = true;
            this.richTextBoxLog.Size = new Size(760, 130);
            //
            // Main
            //
            this.ClientSize = new Size(784, 562);
            this.Controls.Add(this.richTextBoxLog);
            this.Controls.Add(this.progressBarDownload);
            this.Controls.Add(this.groupBoxMeter);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "Main";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.groupBoxMeter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Builds the group of real-time values between the meter group and the log: the
        /// voltages, frequency, THD, flicker, memory, time and latest event on the left, the event
        /// counts on the right.
        /// </summary>
        private void InitializeValues()
        {
            // The group spans y 136 to 392, so it ends just above the progress bar at 396 and lies
            // between the meter group and the log.
            this.groupBoxValues = new GroupBox();
            this.groupBoxValues.Location = new Point(12, 136);
            this.groupBoxValues.Name = "groupBoxValues";
            this.groupBoxValues.Size = new Size(760, 256);
            this.groupBoxValues.Text = AppTexts_PQSmart.REAL_TIME_VALUES;
            // Left column, rows 0 to 7; the event counts below use column 1 with the same rows.
            this.labelVoltageLN = AddValueLabel(AppTextsCalrevel.VOLTAGE + " " + AppTexts_PQSmart.L_N_SHORT, 0, 0);
            this.labelVoltageNEarth = AddValueLabel(AppTextsCalrevel.VOLTAGE + " " + AppTexts_PQSmart.N_EARTH_SHORT, 0, 1);
            this.labelFrequency = AddValueLabel(AppTextsCalrevel.FREQUENCY, 0, 2);
            this.labelTHD = AddValueLabel(AppTextsCalrevel.THD + " " + AppTexts_PQSmart.L_N_SHORT, 0, 3);
            this.labelFlicker = AddValueLabel(AppTextsCalrevel.FLICKER + " Pst / Plt", 0, 4);
            this.labelMemoryUsed = AddValueLabel(AppTexts_PQSmart.MEMORY_USED, 0, 5);
            this.labelUnitTime = AddValueLabel(AppTexts_PQSmart.UNIT_TIME, 0, 6);
            this.labelLatestEvent = AddValueLabel(AppTexts_PQSmart.LATEST_EVENT, 0, 7);
            this.labelSags = AddValueLabel(AppTextsCalrevel.SAGS, 1, 0);
            this.labelSwells = AddValueLabel(AppTextsCalrevel.SWELLS, 1, 1);
            this.labelShortInterrupts = AddValueLabel(AppTexts_PQSmart.SHORT_INTERRUPTS, 1, 2);
            this.labelLongInterrupts = AddValueLabel(AppTexts_PQSmart.LONG_INTERRUPTS, 1, 3);
            this.labelTransients = AddValueLabel(AppTextsCalrevel.TRANSIENTS, 1, 4);
            this.labelHFTransients = AddValueLabel(AppTexts_PQSmart.HF_TRANSIENTS, 1, 5);
            this.labelLeapsUstat = AddValueLabel(AppTextsCalrevel.VOLTAGE_LEAPS + " Ustat", 1, 6);
            this.labelLeapsUmax = AddValueLabel(AppTextsCalrevel.VOLTAGE_LEAPS + " Umax", 1, 7);
            this.Controls.Add(this.groupBoxValues);
        }

        /// <summary>
        /// Adds a caption and an empty value label in a column and row of the values group and
        /// returns the value label.
        /// </summary>
        private Label AddValueLabel(string caption, int column, int row)
        {
            Label captionLabel = new Label();
            // Each row is 30 pixels down and each column 380 pixels across; for column 1, row 3
            // the caption sits at (392, 112) and the value at (565, 112). Row 7 lands at y 232,
            // inside the 256-pixel-high group.
            captionLabel.Location = new Point(12 + column * 380, 22 + row * 30);
            captionLabel.Size = new Size(170, 20);
            captionLabel.Text = caption;
            Label valueLabel = new Label();
            valueLabel.Location = new Point(185 + column * 380, 22 + row * 30);
            valueLabel.Size = new Size(185, 20);
            this.groupBoxValues.Controls.Add(captionLabel);
            this.groupBoxValues.Controls.Add(valueLabel);
            return valueLabel;
        }

        /// <summary>
        /// Prepares the USB link with this window's handle and connects off the UI thread, since
        /// the first command waits five seconds.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Handle already exists in OnLoad, and the link is prepared on the UI thread before
            // the connect thread starts, so Connect never runs on an unprepared link.
            BoConnection.PrepareConnection(Handle);
            Thread connectThread = new Thread(ConnectToUnit);
            // A background thread does not keep the process alive, so closing the window during a
            // slow connect still exits.
            connectThread.IsBackground = true;
            connectThread.Start();
        }

        private void ConnectToUnit()
        {
            try
            {
                // Polling is started only here, so when no unit answers at load, no real-time
                // values are ever read during this run.
                if (BoConnection.Connect())
                {
                    PQSmartUnit unit = State.ConnectedUnit;
                    ShowUnit(unit);
                    Trace.WriteLine(AppTextsCalrevel.CONNECTED + ": " + unit.ModelName + " " + unit.Serial, "I");
                    Thread pollThread = new Thread(PollValues);
                    pollThread.IsBackground = true;
                    pollThread.Start();
                }
                else
                {
                    InvokeHelper.SetText(labelModelName, AppTexts_PQSmart.NO_METER_CONNECTED);
                    Trace.WriteLine(AppTexts_PQSmart.NO_METER_CONNECTED, "W");
                }
            }
            catch (Exception exc)
            {
                // Without this catch, an exception on this thread would be unhandled and would end
                // the process.
                Utilities.Utilities.HandleException(exc);
            }
        }

        /// <summary>
        /// Shows the unit's model, serial and DSP version; called from worker threads.
        /// </summary>
        private void ShowUnit(PQSmartUnit unit)
        {
            InvokeHelper.SetText(labelModelName, unit.ModelName);
            InvokeHelper.SetText(labelSerialNumber, unit.Serial);
            InvokeHelper.SetText(labelDspVersion, unit.DSPVersion);
        }

        /// <summary>
        /// Runs on a background thread: while a unit is connected, reads its real-time values
        /// every NO_OF_SECONDS_BETWEEN_SAMPLES seconds (not while another command holds the
        /// link), shows them and adds the sample to the values since connection.
        /// </summary>
        private void PollValues()
        {
            while (true)
            {
                // The sleep below runs whether or not this block runs, so while commands are
                // blocked or no unit is connected the loop checks again after each interval.
                if (!BoCommands.DisableSendingCommands && State.ConnectedUnit != null)
                {
                    try
                    {
                        RealTimeData values = BoCommands.GetRealTimeData();
                        // Stored before display so that a later download dialog uses the newest
                        // data start and end times.
                        latestRealTimeData = values;
                        ShowValues(values);
                        ValuesOverTime allValues = State.AllValuesSinceConnection;
                        // The collection's own monitor is held for the add, so any code that locks
                        // the same object waits until the sample is fully added.
                        Monitor.Enter(allValues);
                        try
                        {
                            // The sample holds the unit's time with average, minimum and maximum,
                            // each given as an L-N and N-Earth pair.
                            allValues.Add(new ValuesAtTime(values.UnitTime,
                                values.VoltageLN_avgSinceLastCommand, values.VoltageNEarth_avgSinceLastCommand,
                                values.VoltageLN_minSinceLastCommand, values.VoltageNEarth_minSinceLastCommand,
                                values.VoltageLN_maxSinceLastCommand, values.VoltageNEarth_maxSinceLastCommand));
                        }
                        finally
                        {
                            Monitor.Exit(allValues);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failed read is handled, and the loop continues with the next interval.
                        Utilities.Utilities.HandleException(exc);
                    }
                }
                // Seconds become milliseconds, and the int cast drops any fraction; for example,
                // 2.5 s gives 2500 ms.
                Thread.Sleep((int)(ValuesOverTime.NO_OF_SECONDS_BETWEEN_SAMPLES * 1000));
            }
        }

        /// <summary>
        /// Shows one sample on the window; called from the polling thread.
        /// </summary>
        private void ShowValues(RealTimeData values)
        {
            // F1 and F2 round to one and two decimals, so 230.46 shows as 230.5 V for L-N but as
            // 230.46 V for N-Earth.
            InvokeHelper.SetText(labelVoltageLN, values.VoltageLN_10periods.ToString("F1") + " V");
            InvokeHelper.SetText(labelVoltageNEarth, values.VoltageNEarth_10periods.ToString("F2") + " V");
            InvokeHelper.SetText(labelFrequency, values.Frequency.ToString("F2") + " Hz");
            InvokeHelper.SetText(labelTHD, values.THD_LN_10periods.ToString("F1") + " %");
            InvokeHelper.SetText(labelFlicker, values.FlickerPst.ToString("F2") + " / " + values.FlickerPlt.ToString("F2"));
            // P1 multiplies by 100, so a ratio of 0.256 shows as 25.6 %, with the spacing
            // depending on the culture.
            InvokeHelper.SetText(labelMemoryUsed, values.MemoryRatio.ToString("P1"));
            InvokeHelper.SetText(labelUnitTime, values.UnitTime.ToString("G"));
            // An empty event type blanks the label. Otherwise it shows the type, two spaces and
            // the start time.
            InvokeHelper.SetText(labelLatestEvent, values.LatestEvent.EventType.Length == 0 ? ""
                : values.LatestEvent.EventType + "  " + values.LatestEvent.StartTime.ToString("G"));
            InvokeHelper.SetText(labelSags, values.NoOfSags.ToString());
            InvokeHelper.SetText(labelSwells, values.NoOfSwells.ToString());
            InvokeHelper.SetText(labelShortInterrupts, values.NoOfShortInterrupts.ToString());
            InvokeHelper.SetText(labelLongInterrupts, values.NoOfLongInterrupts.ToString());
            InvokeHelper.SetText(labelTransients, values.NoOfTransients.ToString());
            InvokeHelper.SetText(labelHFTransients, values.NoOfHFTransients.ToString());
            InvokeHelper.SetText(labelLeapsUstat, values.NoOfVoltageLeapsUstat.ToString());
            InvokeHelper.SetText(labelLeapsUmax, values.NoOfVoltageLeapsUmax.ToString());
        }

        /// <summary>
        /// Opens the trend graphs; the one window hides when closed and is shown again here.
        /// </summary>
        private void menuItemTrendGraphs_Click(object sender, EventArgs e)
        {
            // The window is created on the first click only; later clicks reuse the same instance.
            if (trendGraphs == null)
            {
                trendGraphs = new TrendGraphs();
            }
            trendGraphs.Show();
            // Activate brings the window to the front when it was already showing.
            trendGraphs.Activate();
        }

        private void menuItemAbout_Click(object sender, EventArgs e)
        {
            Form about;
            if (Utilities.Utilities.CAMode)
            {
                about = new AboutFormCAIxralin();
            }
            else
            {
                about = new AboutFormCalrevel();
            }
            about.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            about.Dispose();
        }

        /// <summary>
        /// Reads the unit's configuration and shows it for editing; the dialog writes it back.
        /// </summary>
        private void menuItemConfiguration_Click(object sender, EventArgs e)
        {
            if (State.ConnectedUnit == null)
            {
                Trace.WriteLine(AppTexts_PQSmart.NO_METER_CONNECTED, "W");
                return;
            }
            try
            {
                // The read runs before the dialog, so if it throws, the dialog is not shown and
                // the exception goes to the handler.
                BoCommands.GetConfiguration();
                using (ConfigurationForm form = new ConfigurationForm())
                {
                    form.ShowDialog(this);
                }
            }
            catch (Exception exc)
            {
                Utilities.Utilities.HandleException(exc);
            }
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region unit commands

        /// <summary>
        /// Runs a unit command off the UI thread; a failure is logged.
        /// </summary>
        private void RunCommand(ThreadStart command)
        {
            // Each command gets its own thread. An exception escaping a thread would end the
            // process, so it is caught and passed to the handler instead.
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    command();
                }
                catch (Exception exc)
                {
                    Utilities.Utilities.HandleException(exc);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void menuUnit_DropDownOpening(object sender, EventArgs e)
        {
            // This runs each time the menu opens, so these five items reflect the connection at
            // that moment. Trend graphs and Configuration stay enabled, and Configuration checks
            // the connection itself.
            bool connected = State.ConnectedUnit != null;
            menuItemDownload.Enabled = connected;
            menuItemErase.Enabled = connected;
            menuItemSynchronizeTime.Enabled = connected;
            menuItemUpdateFirmware.Enabled = connected;
            menuItemService.Enabled = connected;
        }

        private void menuItemDownload_Click(object sender, EventArgs e)
        {
            // With no real-time reply yet, the default range is the 24 hours up to now.
            DateTime stop = DateTime.Now;
            DateTime start = stop.AddDays(-1);
            if (latestRealTimeData != null)
            {
                start = latestRealTimeData.DataStartTime;
                stop = latestRealTimeData.DataEndTime;
            }
            // The default file goes in the user's Documents folder, named after the serial, an
            // underscore, a yyyyMMdd_HHmmss timestamp and .txt.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                State.ConnectedUnit.Serial + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
            using (DownloadForm form = new DownloadForm(start, stop, file))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Read while the dialog still exists; the worker thread gets only this copy and
                // never touches the form.
                DownloadArgument argument = form.Argument;
                // The bar is reset before the worker starts, so progress from this download starts
                // at zero.
                progressBarDownload.Value = 0;
                RunCommand(delegate ()
                {
                    byte[] data = BoCommands.Download(argument.Start, argument.Stop);
                    // Overwrites any existing file at that path. A write failure happens after the
                    // download and is passed to the handler.
                    File.WriteAllBytes(argument.FilePath, data);
                    Trace.WriteLine(AppTexts_PQSmart.DOWNLOADED + ": " + argument.FilePath + " (" + data.Length + " bytes)", "I");
                    if (argument.OpenFileOnCompletedDownload)
                    {
                        CommandsUtil.OpenFileDefaultApp(argument.FilePath);
                    }
                });
            }
        }

        /// <summary>
        /// Shows the progress of a download; other replies are read in parts too.
        /// </summary>
        private void boConnection_DownloadedPercent(object sender, PercentEventArgs pe)
        {
            if (BoCommands.Downloading)
            {
                // The cast drops any fraction of Percent; for example, 99.7 would set 99.
                InvokeHelper.SetProgressBarValue(progressBarDownload, (int)pe.Percent);
            }
        }

        private void menuItemErase_Click(object sender, EventArgs e)
        {
            using (EraseForm form = new EraseForm())
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Both choices are copied before the dialog is disposed. The log text below
                // depends only on recordedData.
                bool events = form.EraseEvents;
                bool recordedData = form.EraseRecordedData;
                RunCommand(delegate ()
                {
                    BoCommands.EraseData(events, recordedData);
                    Trace.WriteLine(AppTexts_PQSmart.ERASED + ": " + (recordedData ? AppTextsCalrevel.ALL_DATA : AppTextsCalrevel.EVENTS_ONLY), "I");
                });
            }
        }

        private void menuItemSynchronizeTime_Click(object sender, EventArgs e)
        {
            // DateTime.Now is taken when the worker runs, not at the click. Success is logged
            // through the completion handler.
            RunCommand(delegate () { BoCommands.SetUnitTime(DateTime.Now); });
        }

        private void boCommands_CommandCompleted(CommandCompletedEventArgs ccea)
        {
            // Only these two commands are logged here, and only on success; every other command
            // and every failure is passed over.
            switch (ccea.CompletedCommand)
            {
                case CommandCompletedEventArgs.Command.SET_CONFIGURATION:
                    if (ccea.Succeeded)
                    {
                        Trace.WriteLine(AppTexts_PQSmart.CONFIGURATION_WRITTEN, "I");
                    }
                    break;
                case CommandCompletedEventArgs.Command.SYNCHRONIZE_TIME:
                    if (ccea.Succeeded)
                    {
                        Trace.WriteLine(AppTexts_PQSmart.TIME_SYNCHRONIZED, "I");
                    }
                    break;
            }
        }

        private void menuItemUpdateFirmware_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The path is copied before the dialog is disposed. The file is read on the
                // worker, so a read error goes to the handler and nothing is sent.
                string file = dialog.FileName;
                RunCommand(delegate ()
                {
                    BoCommands.UpdateFirmware(File.ReadAllBytes(file));
                    Trace.WriteLine(AppTexts_PQSmart.FIRMWARE_UPDATED + ": " + file, "I");
                });
            }
        }

        private void menuItemSetSystemInfo_Click(object sender, EventArgs e)
        {
            PQSmartUnit unit = State.ConnectedUnit;
            // InputBox returns an empty string on Cancel. An empty answer skips the remaining
            // questions, so emptying or cancelling any one of the three stops here without sending
            // anything.
            string serial = Interaction.InputBox(AppTextsCalrevel.SERIAL_NUMBER, AppTexts_PQSmart.SERVICE, unit.Serial);
            string model = serial.Length == 0 ? "" : Interaction.InputBox(AppTextsCalrevel.MODEL, AppTexts_PQSmart.SERVICE, unit.ModelName);
            // The default is shown in the current culture and parsed back with the same culture
            // below, so a value such as 1,5 in a comma-decimal culture round-trips.
            string memory = model.Length == 0 ? "" : Interaction.InputBox(AppTexts_PQSmart.MEMORY, AppTexts_PQSmart.SERVICE, unit.MemoryMax.ToString(CultureInfo.CurrentCulture));
            if (memory.Length == 0)
            {
                return;
            }
            RunCommand(delegate ()
            {
                // Parse runs before SetSystemInfo is called, so text that is not a number throws
                // on the worker, goes to the handler, and the unit is left unchanged.
                BoCommands.SetSystemInfo(serial, model, float.Parse(memory, CultureInfo.CurrentCulture));
                // The unit's new identity, as the next identity query reads it.
                State.ConnectedUnit = BoCommands.GetSystemInfo();
                ShowUnit(State.ConnectedUnit);
                Trace.WriteLine(AppTexts_PQSmart.SET_SYSTEM_INFO + ": " + State.ConnectedUnit.Serial + " " + State.ConnectedUnit.ModelName + " " + State.ConnectedUnit.MemoryMax, "I");
            });
        }

        private void menuItemCalibrate_Click(object sender, EventArgs e)
        {
            RunCommand(delegate ()
            {
                BoCommands.Calibrate();
                // The serial is read after calibration, from the unit record held in State.
                Trace.WriteLine(AppTexts_PQSmart.CALIBRATED + ": " + State.ConnectedUnit.Serial, "I");
            });
        }

        #endregion
    }
}
