/*
 * A panel that fits an image into a PictureBox sized from the panel and docks it to one side.
 * AddImage compares the width-to-height ratios of the panel and the image to size the box, then
 * adds it. Each call adds another box beside the earlier ones.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalraNo.Utils
{
    public class PicturePanel : Panel
    {
        private double panelRatio;
        private double imageRatio;

        private System.ComponentModel.IContainer components;

        public enum PicturePanelAlign { LEFT, RIGHT, TOP, BOTTOM };

        public PicturePanel()
            : base()
        {
            InitializeComponent();
        }

        public void AddImage(Image image, PicturePanelAlign align)
        {
            panelRatio = ((double)this.Width) / ((double)this.Height);
            imageRatio = ((double)image.Width) / ((double)image.Height);

            PictureBox picBox = new PictureBox();
            picBox.Image = image;
            picBox.SizeMode = PictureBoxSizeMode.Zoom;

            // A relatively narrower image fills the height: a 400×200 panel (ratio 2) with a
            // 300×300 image (ratio 1) gives a 200×200 box. Otherwise the image fills the width, so
            // an 800×200 image in that panel gives a 400×100 box.
            if (imageRatio < panelRatio) //image width is less than panel width
            {
                picBox.Width = (int)Math.Floor(this.Height * imageRatio);
                picBox.Height = this.Height;
            }
            else
            {
                picBox.Height = (int)Math.Floor(image.Height / ((double)image.Width) * this.Width);
                picBox.Width = this.Width;
            }

            switch (align)
            {
                case PicturePanelAlign.LEFT:
                    picBox.Dock = DockStyle.Left;
                    break;
                case PicturePanelAlign.RIGHT:
                    picBox.Dock = DockStyle.Right;
                    break;
                case PicturePanelAlign.TOP:
                    picBox.Dock = DockStyle.Top;
                    break;
                case PicturePanelAlign.BOTTOM:
                    picBox.Dock = DockStyle.Bottom;
                    break;
            }

            this.Controls.Add(picBox);
            this.Refresh();
        }

        /// <summary>
        /// Disposes the components container created in InitializeComponent, then the panel itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

    }

}
