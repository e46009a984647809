/*
 * Draws a dial image with a pointer image rotated over it, and sweeps the pointer from the top of
 * a 0 to 100 scale down to a target value. Setting IndexValue resets current to 100 and starts a
 * 10 ms timer. Each tick lowers current by one and repaints until it reaches index. OnPaint turns
 * current into an angle through getAngleFromValue.
 */
using System;
using System.Drawing;
using System.Resources;

using System.ComponentModel;
using System.Windows.Forms;

namespace telmeren.Ikelo.Controls
{
    public class ExpirationDial : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Target the sweep stops at; current is the value the pointer shows now.
        /// </summary>
        private int index;
        private int current;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer;
        private Image dial;
        private Image pointer;

        public int IndexValue
        {
            get { return index; }
            // Restarts the sweep from 100 on every set, even with an unchanged value; a value of
            // 100 or more stops the timer on its first tick.
            set
            {
                index = value;
                current = 100;
                Invalidate();
                timer.Start();
            }
        }

        public ExpirationDial()
        {
            // Both images are scaled to 128 by 128, the control's own size, so they line up at the
            // origin.
            ResourceManager manager = new ResourceManager(typeof(ExpirationDial));
            dial = new Bitmap((Image)manager.GetObject("wijzerplaat"), new Size(128, 128));
            pointer = new Bitmap((Image)manager.GetObject("wijzer"), new Size(128, 128));
            InitializeComponent();
        }

        /// <summary>
        /// Maps current to degrees in linear pieces, negative meaning counterclockwise: 100 to 75
        /// spans 0 to -180, 75 to 50 spans -180 to -225, 50 to 0 spans -225 to -255, and below 0
        /// gives -260. For example 60 gives -180 - (15/25)*45 = -207.
        /// </summary>
        private float getAngleFromValue()
        {
            float max = 75f;
            float med = 50f;
            float min = 0f;

            if (current >= max)
            {
                return -((100f - current) / (100f - max) * (180f));
            }
            else if (current >= med)
            {
                return -180f - (max - current) / (max - med) * 45f;
            }
            else if (current >= min)
            {
                return -225f - (med - current) / (med - min) * 30f;
            }
            else
            {
                return -260;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            float angle = getAngleFromValue();
            using Bitmap tmp = new Bitmap(pointer.Width, pointer.Height);
            using Graphics graph = Graphics.FromImage(tmp);
            // Moves the origin to the centre, rotates, then moves it back, so the pointer spins
            // about its centre.
            graph.TranslateTransform(pointer.Width / 2f, pointer.Height / 2f);
            graph.RotateTransform(angle);
            graph.TranslateTransform(-pointer.Width / 2f, -pointer.Height / 2f);
            // Drawn at its size in pixels, whatever its resolution.
            graph.DrawImage(pointer, 0, 0, pointer.Width, pointer.Height);
            // The dial goes first so the rotated pointer lands on top.
            e.Graphics.DrawImage(this.dial, new Point(0, 0));
            e.Graphics.DrawImage(tmp, new Point(0, 0));
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
            // One unit per tick, so a sweep from 100 to 40 takes 60 ticks.
            if (current <= index)
            {
                timer.Stop();
            }
            else
            {
                current--;
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The constructor created both bitmaps, so this control disposes them.
            if (disposing)
            {
                dial.Dispose();
                pointer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.timer.Interval = 10;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            this.BackColor = System.Drawing.Color.Transparent;
            this.DoubleBuffered = true;
            this.Name = "ExpirationDial";
            this.Size = new System.Drawing.Size(128, 128);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
