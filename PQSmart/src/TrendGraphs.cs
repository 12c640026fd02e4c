/*
 * Window showing two live trend graphs, L-N and N-Earth, each as an average curve with dotted min
 * and max curves. A background thread runs every 500 ms: it copies the shared
 * State.AllValuesSinceConnection list into point lists while holding that list's monitor, then
 * hands the drawing to the UI thread. A user's zoom is stored per control in zoomStates and
 * reapplied on each redraw. While Shift is held over a graph, that graph is not redrawn, so a pan
 * is not overwritten. Closing only hides the window.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Drawing;
using System.Threading;
using ZedGraph ;
using ZalraNo;
using ZalraNo.Utils;
using System.Drawing.Drawing2D;
using BoPQSmart;
using DomainEntities;
using PQSmart.Utilities;
using PQSmart.Properties;

namespace PQSmart
{
	public partial class TrendGraphs : Form
	{
		/// <summary>
		/// Both controls must be in zoomStates before the thread starts, because DrawGraph indexes
		/// the dictionary by control. The thread is started last, so every buffer and handler
		/// exists before the first update.
		/// </summary>
		public TrendGraphs()
		{
			InitializeComponent();

            if (Utilities.Utilities.CAMode)
            {
                this.Icon = Resources.CAIxralin;
            }
            // If both modes are set, this check runs second, so the window ends up with no icon.
            if (Utilities.Utilities.IPPMode)
            {
                this.Icon = null;
            }

            this.BackColor = darkerScreen;
            this.Text = AppTexts_PQSmart.TREND_GRAPHS;
            label1.Text = AppTexts_PQSmart.L_N_SHORT;
            label2.Text = AppTexts_PQSmart.N_EARTH_SHORT;

            // Null means no user zoom, and DrawGraph then shows its default x window.
            zoomStates.Add(zedGraphControlLN, null);
            zoomStates.Add(zedGraphControlNEarth, null);

            
            // Off-screen bitmaps at the controls' initial size; each graph is rendered into one
            // and then copied onto the control.
            bufferLN = new Bitmap(zedGraphControlLN.Width, zedGraphControlLN.Height);
            bufferNEarth = new Bitmap(zedGraphControlNEarth.Width, zedGraphControlNEarth.Height);

            // ZedGraph draws the drag-zoom frame through gdi32, which Mono lacks, and the program
            // ends; there the mouse wheel zooms instead.
            if (Type.GetType("Mono.Runtime") != null)
            {
                zedGraphControlLN.ZoomButtons = zedGraphControlNEarth.ZoomButtons = MouseButtons.None;
            }

            // Both controls share each handler, and the sender tells them apart.
            zedGraphControlLN.ZoomEvent += new ZedGraphControl.ZoomEventHandler(zedGraphControl_ZoomEvent);
            zedGraphControlNEarth.ZoomEvent += new ZedGraphControl.ZoomEventHandler(zedGraphControl_ZoomEvent);

            zedGraphControlLN.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(zedGraphControl_ContextMenuBuilder);
            zedGraphControlNEarth.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(zedGraphControl_ContextMenuBuilder);

            zedGraphControlLN.MouseEnter += new EventHandler(zedGraphControl_MouseEnter);
            zedGraphControlNEarth.MouseEnter += new EventHandler(zedGraphControl_MouseEnter);

            zedGraphControlLN.MouseLeave += new EventHandler(zedGraphControl_MouseLeave);
            zedGraphControlNEarth.MouseLeave += new EventHandler(zedGraphControl_MouseLeave);


            // Only direct children get these handlers, which here is the panel. A repeated call
            // for the same key only reassigns the same field.
            foreach (Control control in Controls)
            {
                control.KeyDown += new KeyEventHandler(TrendGraphs_KeyDown);
                control.KeyUp += new KeyEventHandler(TrendGraphs_KeyUp);
            }

            this.KeyDown += new KeyEventHandler(TrendGraphs_KeyDown);
            this.KeyUp += new KeyEventHandler(TrendGraphs_KeyUp);

            updateThread = new System.Threading.Thread(UpdateLoop);
            // The ':' in the HH:mm:ss time labels is the culture's time separator, so the worker
            // formats times with the UI culture.
            updateThread.CurrentCulture = updateThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // A background thread does not keep the process alive, and UpdateLoop never returns on
            // its own.
            updateThread.IsBackground = true;

            updateThread.Start();

		}

        /// <summary>
        /// The new state is kept because DrawGraph rebuilds the pane each time and would otherwise
        /// lose the zoom.
        /// </summary>
        private void zedGraphControl_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            zoomStates[sender] = newState;
        }


        private void zedGraphControl_ContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menu, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            // ZedGraph names its built-in entries; "undo_all" is treated as the undo-zoom entry.
            menu.Items["show_val"].Visible = menu.Items["unzoom"].Visible = menu.Items["set_default"].Visible = false;

            // Tag carries the graph, so the shared click handler knows which zoom to drop.
            menu.Items["undo_all"].Tag = sender;
            menu.Items["undo_all"].Click += new EventHandler(UndoZoom_Click);

            ToolStripMenuItem clear = new ToolStripMenuItem(ZalraNo.AppTextsCalrevel.CLEAR);
            menu.Items.Add(clear);
            clear.Click += new EventHandler(clearItem_Click);
        }

        private void UndoZoom_Click(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            ZedGraphControl zgc = (ZedGraphControl)item.Tag;
            // The next redraw, about 500 ms later, falls back to the default window of recent
            // values.
            zoomStates[zgc] = null;
        }

        private void clearItem_Click(object sender, EventArgs e)
        {
            // Takes the same lock that UpdateGraphs holds while copying, so the list is never
            // cleared in the middle of a copy.
            Monitor.Enter(State.AllValuesSinceConnection);
            State.AllValuesSinceConnection.Clear();
            Monitor.Exit(State.AllValuesSinceConnection);
        }

        /// <summary>
        /// Releasing any key ends the pan mark, and both graphs update again.
        /// </summary>
        private void TrendGraphs_KeyUp(object sender, KeyEventArgs e) { zgCThatIsPanned = null; }

        private void zedGraphControl_MouseLeave(object sender, EventArgs e) { zgCMightBePanned = null; }
        private void zedGraphControl_MouseEnter(object sender, EventArgs e)
        {
            ZedGraphControl zgc = (ZedGraphControl)sender;
            zgCMightBePanned = zgc;
        }

        /// <summary>
        /// Shift pressed while the pointer is over a graph marks that graph as being panned, and
        /// UpdateGraphs skips it until a key is released.
        /// </summary>
        private void TrendGraphs_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Shift && zgCMightBePanned != null)
            {
                zgCThatIsPanned = zgCMightBePanned;
            }
        }

        private void UpdateLoop()
        {
            while (true)
            {
                UpdateGraphs();
                System.Threading.Thread.Sleep(500);
            }
        }


        /// <summary>
        /// Builds six point lists, using the sample index as x and the sample's time as the tag,
        /// and draws only once the window handle exists. For example, with 150 samples x runs from
        /// 0 to 149 and lastIndex is 149. Nothing happens while the shared list is null.
        /// </summary>
        private void UpdateGraphs()
        {
            if (State.AllValuesSinceConnection != null)
            {
                try
                {
                    PointPairList allValues_LN = new PointPairList();
                    PointPairList allValues_NEarth = new PointPairList();

                    PointPairList allValues_LN_min = new PointPairList();
                    PointPairList allValues_NEarth_min = new PointPairList();

                    PointPairList allValues_LN_max = new PointPairList();
                    PointPairList allValues_NEarth_max = new PointPairList();

                    Monitor.Enter(State.AllValuesSinceConnection);
                    ValuesOverTime allValues = State.AllValuesSinceConnection;

                    for (int i = 0; i < allValues.Count; i++)
                    {
                        allValues_LN.Add(new PointPair(i, allValues[i].LN, allValues[i].Time.ToString("HH:mm:ss")));
                        allValues_NEarth.Add(new PointPair(i, allValues[i].NEarth, allValues[i].Time.ToString("HH:mm:ss")));

                        allValues_LN_min.Add(new PointPair(i, allValues[i].LN_min, allValues[i].Time.ToString("HH:mm:ss")));
                        allValues_NEarth_min.Add(new PointPair(i, allValues[i].NEarth_min, allValues[i].Time.ToString("HH:mm:ss")));

                        allValues_LN_max.Add(new PointPair(i, allValues[i].LN_max, allValues[i].Time.ToString("HH:mm:ss")));
                        allValues_NEarth_max.Add(new PointPair(i, allValues[i].NEarth_max, allValues[i].Time.ToString("HH:mm:ss")));

                    }

                    // This is -1 for an empty list, and DrawGraph then clamps the axis start to 0.
                    int lastIndex = allValues.Count - 1;

                    // The lock is released before Invoke because the UI thread's Clear handler
                    // takes the same lock. Holding it while waiting on the UI thread could
                    // deadlock.
                    Monitor.Exit(State.AllValuesSinceConnection);

                    // Drawn on the UI thread, which also paints, zooms and pans the same panes;
                    // until the window exists there is nothing to draw on.
                    if (IsHandleCreated)
                    {
                        // Invoke blocks the worker until drawing is done, so the 500 ms sleep
                        // starts after each redraw.
                        Invoke(new MethodInvoker(delegate
                        {
                            // A graph marked as being panned is skipped, so the new data does not
                            // reset the user's pan; the other graph still updates.
                            if (zgCThatIsPanned == null || zedGraphControlLN != zgCThatIsPanned)
                            {
                                DrawGraph(allValues_LN, allValues_LN_min, allValues_LN_max, lastIndex, zedGraphControlLN, bufferLN, Color.Black);
                            }
                            if (zgCThatIsPanned == null || zedGraphControlNEarth != zgCThatIsPanned)
                            {
                                DrawGraph(allValues_NEarth, allValues_NEarth_min, allValues_NEarth_max, lastIndex, zedGraphControlNEarth, bufferNEarth, Color.Green);
                            }
                        }));
                    }
                }
                catch (System.Threading.ThreadAbortException) { } // Thrown when the thread is aborted while the program closes; can be ignored.
                catch (Exception ex) { MessageBox.Show(ex.ToString()); }
                finally
                {
                    // Releases the lock if an exception left it held. If it was already released
                    // above, Exit throws SynchronizationLockException, which is ignored here.
                    try { Monitor.Exit(State.AllValuesSinceConnection); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Rebuilds the pane on each call. It clears the curves, adds the average curve (solid, 2
        /// px) and the min and max curves (dotted, 1 px) in one color, sets the styling and the
        /// default x window, then applies any saved zoom on top of that window.
        /// </summary>
        private void DrawGraph(PointPairList pp_avg, PointPairList pp_min, PointPairList pp_max, int lastIndex, ZedGraphControl zgc, Bitmap buffer, Color c)
        {
            zgc.GraphPane.CurveList.Clear();
            GraphPane gp = zgc.GraphPane;

            LineItem avgGraph = gp.AddCurve("", pp_avg, c, SymbolType.None);
            LineItem minGraph = gp.AddCurve("", pp_min, c, SymbolType.None);
            LineItem maxGraph = gp.AddCurve("", pp_max, c, SymbolType.None);

            avgGraph.Label.IsVisible = minGraph.Label.IsVisible = maxGraph.Label.IsVisible = false;

            avgGraph.Line.Width = 2F;
            minGraph.Line.Width = maxGraph.Line.Width = 1F;
            minGraph.Line.Style = maxGraph.Line.Style = DashStyle.Dot;

            // Background color of the plot area:
            gp.Fill = new Fill(lighterScreen, lighterScreen, 45.0F);
            gp.YAxis.MajorGrid.IsVisible = gp.XAxis.MajorGrid.IsVisible = true;

            // Graph text fonts: 
            gp.YAxis.Title.FontSpec.Family = gp.YAxis.Scale.FontSpec.Family = gp.XAxis.Scale.FontSpec.Family = gp.Title.FontSpec.Family = nerdyFont;
            gp.YAxis.Title.FontSpec.Size = gp.YAxis.Scale.FontSpec.Size = gp.XAxis.Scale.FontSpec.Size = gp.Title.FontSpec.Size = 22F;

            gp.Legend.IsVisible = false;
            gp.Title.IsVisible = false;

            // Y-axis
            gp.YAxis.Title.Text = AppTextsCalrevel.VOLTAGE + " (V)";
            gp.YAxis.IsVisible = true;

            // X-axis
            gp.XAxis.Title.IsVisible = false;

            // Show the last half of visibleSpan up to 'now'. If there are fewer values
            // since start, the graph starts at the first value:
            int idxOfMiddleOfSpan = lastIndex - (int)(visibleSpan.TotalSeconds / 2.0);
            // One index is counted per second of visibleSpan, so 60 indices are shown. With
            // lastIndex 149, Min is max(0, 89) = 89 and Max is 149, with the newest value at the
            // right edge. With lastIndex 20, Min is 0 and Max is 60, so values fill in from the
            // left.
            gp.XAxis.Scale.Min = Math.Max(0, idxOfMiddleOfSpan);
            gp.XAxis.Scale.Max = gp.XAxis.Scale.Min + (int)(visibleSpan.TotalSeconds / 2.0);

            gp.XAxis.Scale.IsVisible = true;
            gp.XAxis.Type = AxisType.Text;

            gp.Chart.Fill.IsVisible = false; // Don't show panel area outside graphs

            // Applied after the defaults so that a saved zoom replaces the computed x range.
            if (zoomStates[zgc] != null) { zoomStates[zgc].ApplyState(gp); }

            // See the stacktrace here, http://sourceforge.net/forum/message.php?msg_id=4981503 for some feedback
            // on why this is necessary:
            Graphics graphicsObj = Graphics.FromImage(buffer);
            // Scales are recomputed against the buffer's Graphics, and the pane is then drawn into
            // the buffer rather than onto the control.
            gp.AxisChange(graphicsObj);
            gp.YAxis.ResetAutoScale(gp, graphicsObj);

            gp.Draw(graphicsObj);
            graphicsObj.Dispose();
            // Draws straight onto the control's surface, copying the buffer at 0,0 without
            // scaling.
            Graphics zgcGraphics = InvokeHelper.GetGraphics(zgc);
            zgcGraphics.DrawImageUnscaled(buffer, 0, 0);
            zgcGraphics.Dispose();
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance, its update thread and the saved
        /// zooms alive, so the same window can be shown again.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
	}
}
