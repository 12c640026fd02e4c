namespace PQSmart
{
	partial class TrendGraphs
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PQSmart.TrendGraphs));
            this.zedGraphControlLN = new ZedGraph.ZedGraphControl();
            this.zedGraphControlNEarth = new ZedGraph.ZedGraphControl();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // zedGraphControlLN
            // 
            this.zedGraphControlLN.IsAutoScrollRange = false;
            this.zedGraphControlLN.IsEnableHPan = true;
            this.zedGraphControlLN.IsEnableHZoom = true;
            this.zedGraphControlLN.IsEnableVPan = true;
            this.zedGraphControlLN.IsEnableVZoom = true;
            this.zedGraphControlLN.IsPrintFillPage = true;
            this.zedGraphControlLN.IsPrintKeepAspectRatio = true;
            this.zedGraphControlLN.IsScrollY2 = false;
            this.zedGraphControlLN.IsShowContextMenu = true;
            this.zedGraphControlLN.IsShowCopyMessage = true;
            this.zedGraphControlLN.IsShowCursorValues = false;
            this.zedGraphControlLN.IsShowHScrollBar = false;
            this.zedGraphControlLN.IsShowPointValues = false;
            this.zedGraphControlLN.IsShowVScrollBar = false;
            this.zedGraphControlLN.IsZoomOnMouseCenter = false;
            this.zedGraphControlLN.Location = new System.Drawing.Point(13, 38);
            this.zedGraphControlLN.Name = "zedGraphControlLN";
            this.zedGraphControlLN.PanButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControlLN.PanButtons2 = System.Windows.Forms.MouseButtons.Middle;
            this.zedGraphControlLN.PanModifierKeys2 = System.Windows.Forms.Keys.None;
            this.zedGraphControlLN.PointDateFormat = "g";
            this.zedGraphControlLN.PointValueFormat = "G";
            this.zedGraphControlLN.ScrollMaxX = 0;
            this.zedGraphControlLN.ScrollMaxY = 0;
            this.zedGraphControlLN.ScrollMaxY2 = 0;
            this.zedGraphControlLN.ScrollMinX = 0;
            this.zedGraphControlLN.ScrollMinY = 0;
            this.zedGraphControlLN.ScrollMinY2 = 0;
            this.zedGraphControlLN.Size = new System.Drawing.Size(837, 150);
            this.zedGraphControlLN.TabIndex = 0;
            this.zedGraphControlLN.ZoomButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControlLN.ZoomButtons2 = System.Windows.Forms.MouseButtons.None;
            this.zedGraphControlLN.ZoomModifierKeys = System.Windows.Forms.Keys.None;
            this.zedGraphControlLN.ZoomModifierKeys2 = System.Windows.Forms.Keys.None;
            this.zedGraphControlLN.ZoomStepFraction = 0.1;
            // 
            // zedGraphControlNEarth
            // 
            this.zedGraphControlNEarth.IsAutoScrollRange = false;
            this.zedGraphControlNEarth.IsEnableHPan = true;
            this.zedGraphControlNEarth.IsEnableHZoom = true;
            this.zedGraphControlNEarth.IsEnableVPan = true;
            this.zedGraphControlNEarth.IsEnableVZoom = true;
            this.zedGraphControlNEarth.IsPrintFillPage = true;
            this.zedGraphControlNEarth.IsPrintKeepAspectRatio = true;
            this.zedGraphControlNEarth.IsScrollY2 = false;
            this.zedGraphControlNEarth.IsShowContextMenu = true;
            this.zedGraphControlNEarth.IsShowCopyMessage = true;
            this.zedGraphControlNEarth.IsShowCursorValues = false;
            this.zedGraphControlNEarth.IsShowHScrollBar = false;
            this.zedGraphControlNEarth.IsShowPointValues = false;
            this.zedGraphControlNEarth.IsShowVScrollBar = false;
            this.zedGraphControlNEarth.IsZoomOnMouseCenter = false;
            this.zedGraphControlNEarth.Location = new System.Drawing.Point(12, 239);
            this.zedGraphControlNEarth.Name = "zedGraphControlNEarth";
            this.zedGraphControlNEarth.PanButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControlNEarth.PanButtons2 = System.Windows.Forms.MouseButtons.Middle;
            this.zedGraphControlNEarth.PanModifierKeys2 = System.Windows.Forms.Keys.None;
            this.zedGraphControlNEarth.PointDateFormat = "g";
            this.zedGraphControlNEarth.PointValueFormat = "G";
            this.zedGraphControlNEarth.ScrollMaxX = 0;
            this.zedGraphControlNEarth.ScrollMaxY = 0;
            this.zedGraphControlNEarth.ScrollMaxY2 = 0;
            this.zedGraphControlNEarth.ScrollMinX = 0;
            this.zedGraphControlNEarth.ScrollMinY = 0;
            this.zedGraphControlNEarth.ScrollMinY2 = 0;
            this.zedGraphControlNEarth.Size = new System.Drawing.Size(837, 150);
            this.zedGraphControlNEarth.TabIndex = 1;
            this.zedGraphControlNEarth.ZoomButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControlNEarth.ZoomButtons2 = System.Windows.Forms.MouseButtons.None;
            this.zedGraphControlNEarth.ZoomModifierKeys = System.Windows.Forms.Keys.None;
            this.zedGraphControlNEarth.ZoomModifierKeys2 = System.Windows.Forms.Keys.None;
            this.zedGraphControlNEarth.ZoomStepFraction = 0.1;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(10, 217);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(178, 19);
            this.label2.TabIndex = 6;
            this.label2.Text = "N-Earth";
            this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(178, 19);
            this.label1.TabIndex = 7;
            this.label1.Text = "L-N";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.zedGraphControlNEarth);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.zedGraphControlLN);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(862, 401);
            this.panel1.TabIndex = 8;
            // 
            // TrendGraphs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(862, 401);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "TrendGraphs";
            this.Text = "TrendGraphs";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        #endregion

        private System.Drawing.Color darkerScreen = System.Drawing.Color.FromArgb(255, 212, 214, 186);
        private System.Drawing.Color lighterScreen = System.Drawing.Color.FromArgb(255, 225, 225, 200);
        private string nerdyFont = "Courier New";
        private System.TimeSpan visibleSpan = new System.TimeSpan(0, 2, 0);
        System.Collections.Generic.Dictionary<ZedGraph.ZedGraphControl, ZedGraph.ZoomState> zoomStates = new System.Collections.Generic.Dictionary<ZedGraph.ZedGraphControl, ZedGraph.ZoomState>();
        private System.Threading.Thread updateThread;
        private System.Drawing.Bitmap bufferLN;
        private System.Drawing.Bitmap bufferNEarth;
        private ZedGraph.ZedGraphControl zedGraphControlLN;
        private ZedGraph.ZedGraphControl zedGraphControlNEarth;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private ZedGraph.ZedGraphControl zgCMightBePanned;
        private ZedGraph.ZedGraphControl zgCThatIsPanned;
	}
}
