/*
 * Tests the shared utility library the way callers use it. It covers cross-thread control updates,
 * the file logger, application folders and a registry path, and command helpers for channels,
 * packet info, baud rates, versions and system-info bytes. It also covers opening a file through
 * xdg-open, the picture panel, the numeric text boxes and the model and serial rules. Several
 * tests change process-wide state (log flags, the registry, PATH) and restore it in finally
 * blocks. The "Logger" collection keeps them from running in parallel with other classes in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZalraNo.Utils;

namespace PQSmart.Tests
{
    /// <summary>
    /// The ZalraNo utilities, called the way other programs call them.
    /// </summary>
    [Collection("Logger")]
    public class UtilitiesTests
    {
        [Fact]
        public void InvokeHelperUpdatesControlsFromAWorkerThread()
        {
            // The form runs on its own STA thread through Application.Run. Once it is shown, a
            // worker thread calls each InvokeHelper method and then checks the results on the UI
            // thread through form.Invoke.
            Form form = new Form();
            Label label = new Label();
            ComboBox combo = new ComboBox();
            CheckBox check = new CheckBox();
            ProgressBar progress = new ProgressBar();
            TabControl tabs = new TabControl();
            RichTextBox rich = new RichTextBox();
            NumericUpDown upDown = new NumericUpDown();
            PictureBox picture = new PictureBox();
            BorderSettableTextBox border = new BorderSettableTextBox();
            // Placed below the other controls so its top edge can be sampled from the screen
            // without overlap.
            border.Location = new Point(0, 100);
            border.Width = 120;
            form.Controls.AddRange(new Control[] { label, combo, check, progress, tabs, rich, upDown, picture, border });
            Bitmap image = new Bitmap(4, 4);
            Exception error = null;
            // The work starts only on Shown, so the window handles exist before any Invoke is
            // made.
            form.Shown += delegate
            {
                new Thread(delegate()
                {
                    try
                    {
                        InvokeHelper.SetText(label, "hello");
                        InvokeHelper.SetBackColor(label, Color.Blue);
                        InvokeHelper.AddItem(combo, "a");
                        InvokeHelper.AddItem(combo, "b");
                        InvokeHelper.SetSelectedIndex(combo, 1);
                        InvokeHelper.SetCheckedValue(check, true);
                        InvokeHelper.SetEnabledValue(check, false);
                        InvokeHelper.SetProgressBarValue(progress, 42);
                        InvokeHelper.AddTabPage(tabs, new TabPage("p"));
                        InvokeHelper.SetSelectionColorRichTextBox(rich, Color.Red);
                        InvokeHelper.AppendTextRichTextBox(rich, "red\n");
                        InvokeHelper.SetNumericUpDownValue(upDown, 7);
                        InvokeHelper.SetPictureBoxImage(picture, image);
                        InvokeHelper.SetBorderColorTextBox(border, Color.Red);
                        // This is read from the worker thread: after "a" and "b" are added, index
                        // 1 is "b".
                        Assert.Equal("b", InvokeHelper.GetSelectedItem(combo));
                        // Redraws the box so its red border is on screen before the capture below.
                        InvokeHelper.Refresh(border);
                        // The control properties are read on the thread that owns the controls.
                        form.Invoke(new MethodInvoker(delegate
                        {
                            Assert.Equal("hello", label.Text);
                            Assert.Equal(Color.Blue, label.BackColor);
                            Assert.True(check.Checked && !check.Enabled);
                            Assert.Equal(42, progress.Value);
                            Assert.Equal("p", tabs.TabPages[0].Text);
                            // Selects the first three characters, "red", to read the colour they
                            // were appended with.
                            rich.Select(0, 3);
                            Assert.Equal(Color.Red.ToArgb(), rich.SelectionColor.ToArgb());
                            Assert.Equal(7, upDown.Value);
                            Assert.Same(image, picture.Image);
                            // The border colour is really drawn on screen.
                            Rectangle r = border.RectangleToScreen(border.ClientRectangle);
                            using (Bitmap shot = new Bitmap(r.Width, r.Height))
                            {
                                using (Graphics g = Graphics.FromImage(shot))
                                {
                                    g.CopyFromScreen(r.Location, Point.Empty, r.Size);
                                }
                                // The pixel in the middle of the top row of the client area must
                                // be the red border colour.
                                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(r.Width / 2, 0).ToArgb());
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        // A failed assertion on the worker thread would not reach xUnit, so it is
                        // stored and checked after the UI thread ends.
                        error = ex;
                    }
                    // Closing through BeginInvoke ends Application.Run even after an error, so the
                    // UI thread can finish.
                    form.BeginInvoke(new MethodInvoker(form.Close));
                }).Start();
            };
            Thread ui = new Thread(delegate() { Application.Run(form); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits up to 30 seconds for the UI thread, so a hang fails the test instead of
            // blocking the run.
            Assert.True(ui.Join(30000));
            Assert.Null(error);
        }

        [Fact]
        public void LoggerWritesTextAndBytesToTheFileSetByPath()
        {
            // The current flags are saved so the finally block can hand them back to other tests.
            bool doLog = Logger.DoLog;
            bool doLogPackage = Logger.DoLogPackage;
            // A new folder under the temp path for each run. It is deleted afterwards with both
            // log files.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "run.txt");
            try
            {
                Logger.SetLogPath(path);
                Logger.ForceEnableLog(true);
                Logger.ForceEnablePackageLog(false);
                Logger.Log("text line");
                // Package logging is off at this point, so this line must not reach the file.
                Logger.LogPackage("not logged");
                Logger.LogBytes(new byte[] { 1, 2, 3 });
                Logger.ForceEnablePackageLog(true);
                Logger.LogPackage("package line");
                // The first value is thrown away; only the read after the 50 ms sleep is checked,
                // against a range of 40 to 5000.
                int unused = Logger.Tick;
                Thread.Sleep(50);
                Assert.InRange(Logger.Tick, 40, 5000);

                string text = File.ReadAllText(path);
                // Each text line carries a ">" directly before the message.
                Assert.Contains(">text line", text);
                Assert.Contains(">package line", text);
                Assert.DoesNotContain("not logged", text);
                // Bytes go to a second file in the same folder, named after the log file with
                // "_bytes" before the extension.
                byte[] bytes = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(path), "run_bytes.txt"));
                // The last five bytes must be the logged bytes followed by a CR LF pair.
                Assert.Equal(new byte[] { 1, 2, 3, 0xD, 0xA }, new ArraySegment<byte>(bytes, bytes.Length - 5, 5));
            }
            finally
            {
                Logger.ForceEnableLog(doLog);
                Logger.ForceEnablePackageLog(doLogPackage);
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void AppInfoGivesFoldersNamesAndTheInstalledPathFromTheRegistry()
        {
            string common = CalrevelAppInfoHelper.GetCommonAppDir(true);
            Assert.True(Directory.Exists(common));
            // The common application folder must exist and end in "CA Ixralin", with the license
            // file directly inside it.
            Assert.Equal("CA Ixralin", Path.GetFileName(common));
            Assert.Equal(Path.Combine(common, "gd.txt"), CalrevelAppInfoHelper.GetLicenseFilePath(true));
            Assert.True(Directory.Exists(CalrevelAppInfoHelper.GetLocalAppDir(false)));
            Assert.Equal("Qual-View", CalrevelAppInfoHelper.GetCAIxralinName(CalrevelAppInfoHelper.VIEWER_NAME));
            // Assert.Throws matches the exact type, so an unknown name must throw a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => CalrevelAppInfoHelper.GetCAIxralinName("unknown"));

            // Recorded so the finally block deletes the key only when this test created it.
            bool existed = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calrevel") != null;
            // Writing under HKEY_LOCAL_MACHINE needs the rights to create or open that key for
            // writing.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Calrevel"))
            {
                key.SetValue("MPQController path", "/opt/test-controller");
            }
            try
            {
                Assert.Equal("/opt/test-controller", CalrevelAppInfoHelper.GetInstalledPathFromRegistry(CalrevelAppInfoHelper.MPQCONTROLLER_EXE));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calrevel", true))
                {
                    // The value is always removed; the key itself is removed only when it did not
                    // exist before.
                    key.DeleteValue("MPQController path");
                }
                if (!existed)
                {
                    Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Calrevel");
                }
            }
        }

        [Fact]
        public void CommandsUtilBuildsChannelArgumentsAndPacketInfo()
        {
            Assert.Equal("3020", CommandsUtil.GetChannelArgumentString(new[] { "U1", "I1", "I3" }));
            // The expected order puts channel 1 before channel 3, and within a channel V before I.
            Assert.Equal(new[] { "V1", "I1", "V3", "I3" }, CommandsUtil.SortChannelArguments(new List<string> { "I3", "V3", "V1", "I1" }));
            byte info = CommandsUtil.MakeIdentifierPacketInfo(3, true, 8);
            // The getters below must each read their input back from the single byte: type 3,
            // acknowledgements on and 8 packets between them.
            Assert.Equal(0x6B, info);
            Assert.Equal(3, CommandsUtil.GetType(info));
            Assert.True(CommandsUtil.GetIsAckOn(info));
            Assert.Equal(8, CommandsUtil.GetNoOfPacketsBetweenAcks(info));
        }

        [Fact]
        public void OpenFileDefaultAppHandsTheFileToXdgOpen()
        {
            // A stand-in xdg-open on PATH copies the file it is given.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "my data.txt");
            File.WriteAllText(file, "data");
            // A shell script that copies its first argument to the same name plus ".opened". This
            // shows which file was passed, and the quotes keep a name with a space in one piece.
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\ncp \"$1\" \"$1.opened\"\n");
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // chmod makes the script executable so it can be run when found on PATH.
                System.Diagnostics.Process.Start("chmod", "+x \"" + dir + "/xdg-open\"").WaitForExit();
                // Putting the folder first in PATH makes this script win over any other xdg-open.
                // The original PATH comes back in finally.
                Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
                CommandsUtil.OpenFileDefaultApp(file);
                Assert.Equal("data", File.ReadAllText(file + ".opened"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PicturePanelFitsTheImageToThePanel()
        {
            PicturePanel panel = new PicturePanel();
            panel.Size = new Size(400, 200);
            panel.AddImage(new Bitmap(100, 100), PicturePanel.PicturePanelAlign.LEFT);
            panel.AddImage(new Bitmap(400, 50), PicturePanel.PicturePanelAlign.TOP);
            // On a panel 200 high, the 100 by 100 image docked left is expected at width 200. The
            // 400 by 50 image docked top is expected to keep its height of 50.
            Assert.Equal(200, panel.Controls[0].Width);
            Assert.Equal(DockStyle.Left, panel.Controls[0].Dock);
            Assert.Equal(50, panel.Controls[1].Height);
        }

        [Theory]
        [InlineData(300)]
        [InlineData(19200)]
        [InlineData(921600)]
        public void BaudRateGoesToUartAndBack(int baudRate)
        {
            // Converting to UART bytes and back must give the same rate for a low, a common and a
            // high rate.
            Assert.Equal(baudRate, CommandsUtil.UartToBaudRate(CommandsUtil.BaudRateToUart(baudRate)));
        }

        [Fact]
        public void UnknownBaudRateOrUartCodeIsRefused()
        {
            Assert.Throws<Exception>(() => CommandsUtil.BaudRateToUart(1234));
            // Byte patterns that match no rate give -1 instead of throwing, unlike an unknown rate
            // going the other way.
            Assert.Equal(-1, CommandsUtil.UartToBaudRate(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(-1, CommandsUtil.UartToBaudRate(new byte[4]));
            Assert.Equal(new byte[] { 0xFE, 0x01, 0x9D, 0 }, CommandsUtil.BaudRateToUart(19200));
        }

        [Theory]
        [InlineData(new[] { 1, 2, 0, 5 }, new[] { 1, 2, 0, 5 }, true)]
        [InlineData(new[] { 1, 3, 0, 0 }, new[] { 1, 2, 9, 9 }, true)]
        [InlineData(new[] { 1, 2, 0, 4 }, new[] { 1, 2, 0, 5 }, false)]
        [InlineData(new[] { 0, 9, 9, 9 }, new[] { 1, 0, 0, 0 }, false)]
        public void VersionIsComparedPartByPart(int[] compare, int[] reference, bool expected)
        {
            Assert.Equal(expected, CommandsUtil.IsVersionHigherOrEqualTo(compare, reference));
        }

        [Fact]
        public void VersionsOfOtherLengthsAreRefused()
        {
            // Both arrays must have four parts; three or five throw.
            Assert.Throws<Exception>(() => CommandsUtil.IsVersionHigherOrEqualTo(new[] { 1, 2, 0 }, new[] { 1, 2, 0, 5 }));
            Assert.Throws<Exception>(() => CommandsUtil.IsVersionHigherOrEqualTo(new[] { 1, 2, 0, 5 }, new[] { 1, 2, 0, 5, 0 }));
        }

        [Fact]
        public void SystemInfoBytesFollowTheLayout()
        {
            // Sixteen strings in a fixed order; the null entries sit where the checks below read
            // no bytes.
            string[] s = { "192.168.1.10", "255.255.255.0", "10.0.0.1", "502", "1.2.3.4", "65535", "0011223344AA",
                "9600", "115200", null, "300", "SERIAL", null, "MODEL", null, "7F" };
            byte[] admin = CommandsUtil.GetSystemInfoBytes(s, true);
            // The layout is 177 bytes long, and the last string, "7F", becomes the single byte at
            // index 176.
            Assert.Equal(177, admin.Length);
            Assert.Equal(new byte[] { 192, 168, 1, 10 }, new ArraySegment<byte>(admin, 0, 4));
            Assert.Equal(new byte[] { 0x01, 0xF6, 1, 2, 3, 4, 0xFF, 0xFF, 0x00, 0x11, 0x22, 0x33, 0x44, 0xAA }, new ArraySegment<byte>(admin, 12, 14));
            Assert.Equal(new byte[] { 4, 0, 12, 0, 0xFD, 0, 0x83, 0, 0, 0, 0, 0, 4, 1, 0xA0, 0 }, new ArraySegment<byte>(admin, 26, 16));
            // The serial string starts at index 42 and the model string at index 165.
            Assert.Equal("SERIAL", System.Text.Encoding.ASCII.GetString(admin, 42, 6));
            Assert.Equal("MODEL", System.Text.Encoding.ASCII.GetString(admin, 165, 5));
            Assert.Equal(0x7F, admin[176]);
            // Without admin the MAC, the strings and the last byte stay zero.
            byte[] user = CommandsUtil.GetSystemInfoBytes(s, false);
            Assert.Equal(new byte[6], new ArraySegment<byte>(user, 20, 6));
            Assert.Equal(0, user[42] | user[165] | user[176]);
            // Twelve strings are too few for the layout, and the call throws.
            Assert.Throws<Exception>(() => CommandsUtil.GetSystemInfoBytes(new string[12], true));
        }

        /// <summary>
        /// Presses each key on the box; a key its filter lets through is typed at the end.
        /// </summary>
        private static void Press(TextBox box, string keys)
        {
            // OnKeyPress is protected, so reflection calls it directly. This runs the box's own
            // key handling without a window or focus.
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char key in keys)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(key);
                onKeyPress.Invoke(box, new object[] { e });
                if (!e.Handled)
                {
                    // A key left unhandled is applied the way typing would: a backspace removes
                    // the last character, and any other key is appended.
                    box.Text = key == '\b' ? box.Text.Substring(0, box.Text.Length - 1) : box.Text + key;
                }
            }
        }

        [Theory]
        [InlineData("0x5a.3,4", "5#34")]
        [InlineData("00,7q.1\b", "00#7")]
        [InlineData("-1e2", "-12")]
        public void NumericTextBoxFiltersKeys(string keys, string expected)
        {
            // "#" in the expected text stands for the current culture's decimal separator, so the
            // cases hold in any locale.
            expected = expected.Replace("#", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            ZalraNo.Utils.NumericTextBox library = new ZalraNo.Utils.NumericTextBox();
            PQSmart.Utilities.NumericTextBox program = new PQSmart.Utilities.NumericTextBox();
            Press(library, keys);
            // The library box and the program's own box get the same keys and must end with the
            // same text.
            Press(program, keys);
            Assert.Equal(expected, library.Text);
            Assert.Equal(expected, program.Text);
        }

        [Theory]
        [InlineData("1058000001", true)]
        [InlineData("0508010001", true)]
        [InlineData("105800001", false)]
        [InlineData("2058000001", false)]
        public void CalrevelSerialRule(string serial, bool expected)
        {
            // A nine-digit serial fails, and so does the ten-digit serial starting with 2. The
            // ten-digit ones starting with 1 and 0 pass.
            Assert.Equal(expected, HelperCalrevel.IsProbablyCalrevelDevice(serial));
        }

        [Theory]
        [InlineData("map612-nix", "SVQx", false, true)]
        [InlineData("MAP607", "PQSmart", true, true)]
        [InlineData("MAP610", "VQ100", true, false)]
        [InlineData("MAPCompact", "SC", true, false)]
        [InlineData("mapcompact", "mapcompact", false, false)]
        public void CaModelRules(string model, string mapped, bool isCa, bool portable)
        {
            // Lower-case "map612-nix" still maps to "SVQx" but does not count as a CA model.
            // Lower-case "mapcompact" maps to itself and counts as neither CA nor portable.
            Assert.Equal(mapped, HelperCalrevel.MapCAModelToModel(model));
            Assert.Equal(isCa, HelperCalrevel.IsCaModel(model));
            Assert.Equal(portable, HelperCalrevel.IsPortable(model));
        }
    }
}
