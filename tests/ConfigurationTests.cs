/*
 * Tests how the unit's configuration moves between the meter, State.CurrentConfiguration, the
 * configuration dialog and the named report norms. Values go from the meter through
 * Parser.ParseParameters into a ParameterCollection. Utilities.UpdateControlAndChildren fills
 * tagged controls from that collection, and Utilities.GetValuesControlAndChildren reads them back
 * into it. The tests share static state through State and SimulatedMeter.Attached. The xUnit
 * "Meter" collection keeps them from running in parallel with the other tests that use the same
 * state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BoPQSmart;
using MetrumUsbHid;
using Xunit;
using ZalraNo.Model.Event;
using ZalraNo.Parsing;

namespace PQSmart.Tests
{
    /// <summary>
    /// The unit's configuration: read, shown in the dialog, norms applied, written back.
    /// </summary>
    [Collection("Meter")]
    public class ConfigurationTests
    {
        [Fact]
        public void ConfigurationWrittenToTheUnitIsReadBackUnchanged()
        {
            // The attached meter is swapped for a fresh one so this test's writes stay out of
            // later tests. The finally block puts the previous meter back, even when an assertion
            // fails.
            SimulatedMeter meter = SimulatedMeter.Attached;
            SimulatedMeter.Attached = new SimulatedMeter();
            try
            {
                BoConnection.PrepareConnection(IntPtr.Zero);
                Assert.True(BoConnection.Connect());
                BoCommands.GetConfiguration();
                // The value has a comma and a non-ASCII letter, so the round trip also checks that
                // such text survives the unit's reply format.
                State.CurrentConfiguration["AH"] = "Lab, Växjö";
                State.CurrentConfiguration["B6"] = 1 / 60.0;
                State.CurrentConfiguration["BH"] = "1";
                // Holds the collection as it was edited. The final assertion compares it with
                // whatever GetConfiguration leaves in State after the write and reread.
                ParameterCollection written = State.CurrentConfiguration;

                BoCommands.SetConfiguration();
                BoCommands.GetConfiguration();

                Assert.Equal(written, State.CurrentConfiguration);
                // The parser gives this key back as a double, not as the text of the reply.
                Assert.IsType<double>(State.CurrentConfiguration["B3"]);
            }
            finally
            {
                SimulatedMeter.Attached = meter;
            }
        }

        [Fact]
        public void DialogControlsAreReadBackIntoTheConfiguration()
        {
            // The reply format is one "key=value" line per parameter, closed by a "$" line;
            // UnreadableConfigurationIsRefused shows a reply without that closing line is refused.
            State.CurrentConfiguration = Parser.ParseParameters(Encoding.UTF8.GetBytes(
                "AH=Unit\nB3=230\nC8=USER_DEFINED\nB4=1\nBH=0\nA1=10\nA2=10\nC6=2\nC4=1\nC5=1\nA3=0\nB5=1\nBF=5\nBG=10\n" +
                "A5=1\nA6=2\nCB=20\nCA=20\nBC=1\n7D=3\nB6=10\nB9=10\nC0=10\nC1=120\nB7=10\n$"));
            ConfigurationForm form = null;
            Exception failure = null;
            // The dialog is built on its own background thread. A constructor stuck on a message
            // box then makes Join time out instead of hanging the test. A constructor exception is
            // caught into failure, because an exception on another thread would not reach xUnit.
            Thread opening = new Thread(() => { try { form = new ConfigurationForm(); } catch (Exception exc) { failure = exc; } });
            opening.IsBackground = true;
            opening.Start();
            // A value the dialog cannot show stops it on a message box.
            Assert.True(opening.Join(30000), "The dialog showed a message");
            Assert.Null(failure);
            using (form)
            {
                // The stored 10 is shown as 600, so the dialog shows this value times 60. Setting
                // 300 below is expected to come back as 300 / 60 = 5.0, and 3600 as 60.0.
                Assert.Equal(600m, ((NumericUpDown)Tagged(form, "B6")).Value);
                ((NumericUpDown)Tagged(form, "B6")).Value = 300;
                ((NumericUpDown)Tagged(form, "C1")).Value = 3600;
                ((CheckBox)Tagged(form, "B4")).Checked = false;
                Tagged(form, "AH").Text = "Renamed";
                // ToString uses the current culture, so the text has the decimal separator of the
                // machine the test runs on.
                Tagged(form, "B3").Text = (231.5).ToString();
                List<string> failedTags = new List<string>();

                // Walks the form and its children and writes each tagged control's value into
                // State.CurrentConfiguration. Tags it cannot store go into failedTags.
                Utilities.Utilities.GetValuesControlAndChildren(failedTags, form);

                Assert.Empty(failedTags);
                Assert.Equal(5.0, State.CurrentConfiguration["B6"]);
                Assert.Equal(60.0, State.CurrentConfiguration["C1"]);
                // An unchecked box is stored as the text "0", not as a number or a bool.
                Assert.Equal("0", State.CurrentConfiguration["B4"]);
                Assert.Equal("Renamed", State.CurrentConfiguration["AH"]);
                Assert.Equal(231.5, State.CurrentConfiguration["B3"]);
                // Editing controls leaves the norm name taken from C8 as it was.
                Assert.Equal("USER_DEFINED", State.CurrentConfiguration.ReportNormName);
            }
        }

        [Fact]
        public void NamedNormSetsItsValuesAndKeepsTheRest()
        {
            State.CurrentConfiguration = new ParameterCollection();
            State.CurrentConfiguration["C8"] = "USER_DEFINED";
            State.CurrentConfiguration["A1"] = 15.0;
            State.CurrentConfiguration["B6"] = 1.0;
            State.CurrentConfiguration["AH"] = "Unit";

            // Applies the named norm. The asserts expect it to overwrite the values it defines (A1
            // 15 → 10, B6 1 → 10) and its name, while keys it does not define, such as AH, keep
            // their values.
            Utilities.Utilities.GetValuesReport("EN 50160 LV");

            Assert.Equal("EN 50160 LV", State.CurrentConfiguration.ReportNormName);
            Assert.Equal(10.0, State.CurrentConfiguration["A1"]);
            Assert.Equal(10.0, State.CurrentConfiguration["A2"]);
            Assert.Equal(10.0, State.CurrentConfiguration["B6"]);
            Assert.Equal(10.0, State.CurrentConfiguration["B7"]);
            Assert.Equal(120.0, State.CurrentConfiguration["C1"]);
            Assert.Equal("Unit", State.CurrentConfiguration["AH"]);
            // State.ReportNorms also offers other norms by name.
            Assert.True(State.ReportNorms.ContainsKey("EIFS 2011 UNDER 1KV"));
            Assert.True(State.ReportNorms.ContainsKey("FOL_2014_230V_35KV"));
        }

        /// <summary>
        /// Each reply breaks one rule: an unknown key, a line without "=", text where a number is
        /// expected, and no closing "$" line.
        /// </summary>
        [Theory]
        [InlineData("B3=230\nZZ=1\n$")]
        [InlineData("B3=230\nB6\n$")]
        [InlineData("B3=two hundred\n$")]
        [InlineData("B3=230\n")]
        public void UnreadableConfigurationIsRefused(string reply)
        {
            Assert.Throws<CalrevelParsingException>(() => Parser.ParseParameters(Encoding.UTF8.GetBytes(reply)));
        }

        [Fact]
        public void ControlWithUnknownTagIsRejected()
        {
            State.CurrentConfiguration = new ParameterCollection();
            TextBox textBox = new TextBox();
            textBox.Tag = "ZZ";
            List<string> failedTags = new List<string>();

            Utilities.Utilities.GetValuesControlAndChildren(failedTags, textBox);

            // The unknown tag is reported once and is not added to the configuration.
            Assert.Single(failedTags);
            Assert.False(State.CurrentConfiguration.ContainsKey("ZZ"));
        }

        [Fact]
        public void ComboBoxOfPlainTextSelectsTheStoredValue()
        {
            State.CurrentConfiguration = new ParameterCollection();
            State.CurrentConfiguration["AH"] = "Lab";
            ComboBox comboBox = new ComboBox();
            comboBox.Items.Add("Office");
            comboBox.Items.Add("Lab");
            comboBox.Tag = "AH";
            List<string> failedTags = new List<string>();

            // Fills the control from the configuration. For a combo box of plain strings, the item
            // equal to the stored value is selected.
            Utilities.Utilities.UpdateControlAndChildren(failedTags, comboBox);

            Assert.Empty(failedTags);
            Assert.Equal("Lab", comboBox.SelectedItem);
        }

        /// <summary>
        /// Depth-first search for the first control whose Tag equals the text, in Controls order;
        /// null when there is none. tag.Equals(object) matches string tags only.
        /// </summary>
        private static Control Tagged(Control parent, string tag)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = tag.Equals(child.Tag) ? child : Tagged(child, tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
