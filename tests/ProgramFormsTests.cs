/*
 * Opens the program's Windows Forms and checks them through their named controls: the main
 * window's log of Trace output, the trend graphs' context menu and drawing thread, and the About
 * windows. Find locates a control by name anywhere below a form. The tests set static state such
 * as State.AllValuesSinceConnection, State.ConnectedUnit and Utilities.IPPMode before building a
 * form. Trace listeners and mode flags are reset in finally blocks so that other tests see the
 * defaults. The "Meter" collection keeps these tests from running in parallel with the other tests
 * of that collection.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BoPQSmart;
using DomainEntities;
using Xunit;
using ZedGraphControl = ZedGraph.ZedGraphControl;
using Label = System.Windows.Forms.Label;

namespace PQSmart.Tests
{
    /// <summary>
    /// The program's windows: the main window's log, the trend graphs' context menu and About.
    /// </summary>
    [Collection("Meter")]
    public class ProgramFormsTests
    {
        private static T Find<T>(Control form, string name) where T : Control
        {
            // Controls.Find with true searches all nested controls and the first match is taken; a
            // name that is not found makes the [0] index throw IndexOutOfRangeException.
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void MainWindowLogsEachTraceCategoryOnce()
        {
            using (Main main = new Main())
            {
                try
                {
                    Trace.WriteLine("info line", "I");
                    Trace.WriteLine("warning line", "W");
                    Trace.WriteLine("error line", "E");
                    Trace.WriteLine("debug line", "D");
                    // Creating Main adds a RichTextboxTraceListener, which writes into this box.
                    string log = Find<RichTextBox>(main, "richTextBoxLog").Text;
                    // Each line is the message after '>'; the "D" category leaves nothing in the
                    // log.
                    Assert.Equal(new[] { ">info line", ">warning line", ">error line" },
                        log.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
                finally
                {
                    // The listeners are removed so that later Trace output does not go to the
                    // disposed window.
                    foreach (TraceListener listener in Trace.Listeners.OfType<RichTextboxTraceListener>().ToList())
                    {
                        Trace.Listeners.Remove(listener);
                    }
                }
            }
        }

        [Fact]
        public void TrendGraphsContextMenuClearsTheValuesSinceConnection()
        {
            // The list is static and shared, so the added value is still there when the form is
            // built.
            State.AllValuesSinceConnection.Add(new ValuesAtTime(DateTime.Now, 230, 1, 229, 0.5, 231, 1.5));
            using (TrendGraphs graphs = new TrendGraphs())
            {
                ContextMenuStrip menu = Find<ZedGraphControl>(graphs, "zedGraphControlLN").ContextMenuStrip;
                // OnOpening is protected and is raised only when the menu opens, so reflection
                // calls it to run the opening handlers without showing the menu.
                typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(menu, new object[] { new CancelEventArgs() });
                Assert.False(menu.Items["show_val"].Visible);
                // The item is found by its text and clicked, which empties the static list.
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == ZalraNo.AppTextsCalrevel.CLEAR).PerformClick();
                Assert.Empty(State.AllValuesSinceConnection);
            }
        }

        [Fact]
        public void TrendGraphsRedrawOnTheWindowsThread()
        {
            State.AllValuesSinceConnection.Add(new ValuesAtTime(DateTime.Now, 230, 1, 229, 0.5, 231, 1.5));
            using (TrendGraphs graphs = new TrendGraphs())
            {
                System.Collections.Generic.List<int> drawingThreads = new System.Collections.Generic.List<int>();
                // The handler records the id of each thread that changes the axes; the lock is
                // there because the handler may run on any thread.
                Find<ZedGraphControl>(graphs, "zedGraphControlLN").GraphPane.AxisChangeEvent +=
                    pane => { lock (drawingThreads) { drawingThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); } };
                graphs.Show();
                // Pumps messages for about 15 × 100 ms = 1.5 s so that redraws queued to the
                // window's thread can run.
                for (int i = 0; i < 15; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                lock (drawingThreads)
                {
                    Assert.NotEmpty(drawingThreads);
                    // Every recorded axis change must have run on this test thread, which created
                    // and shows the form.
                    Assert.All(drawingThreads, id => Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, id));
                }
            }
        }

        [Fact]
        public void AboutShowsTheConnectedUnitAndTheModesName()
        {
            PQSmartUnit unit = new PQSmartUnit();
            unit.ModelName = "PQSmart 400";
            unit.Serial = "4D5E6F";
            unit.DSPVersion = "3.0";
            State.ConnectedUnit = unit;
            try
            {
                using (AboutFormCAIxralin about = new AboutFormCAIxralin())
                {
                    Assert.Equal("PQSmart 400", Find<Label>(about, "labelModelName").Text);
                    Assert.Equal("4D5E6F", Find<Label>(about, "labelSerialNumber").Text);
                }
                // IPPMode is static and changes the application name the About window shows; it is
                // reset in finally.
                Utilities.Utilities.IPPMode = true;
                using (AboutFormCalrevel about = new AboutFormCalrevel())
                {
                    Assert.Equal("IPP Quality Home Box Controller", Find<Label>(about, "labelAppName").Text);
                    Assert.Equal("3.0", Find<Label>(about, "labelDspVersion").Text);
                }
            }
            finally
            {
                Utilities.Utilities.IPPMode = false;
                State.ConnectedUnit = null;
            }
        }
    }
}
