/*
 * Shows a 128-pixel dial with a pointer image rotated to reflect a value. Setting IndexValue
 * resets the shown value to 100 and starts a 10 ms timer, and each tick lowers it by one and
 * repaints until it reaches the target, so the pointer sweeps down. OnPaint turns the shown value
 * into an angle and draws the rotated pointer over the dial.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;


namespace telmeren.Ikelo.Controls {
	public class CalibrationDial : UserControl {
		private int index = 0;
		/// <summary>
		/// The value currently drawn, which counts down toward index by one per tick.
		/// </summary>
		private int current = 0;

		private Image dial, pointer;


		public int IndexValue {
			set {
				this.index = value;
				this.current = 100;

				this.Invalidate();
				this.timer.Start();
			}

			get {
				return this.index;
			}
		}


		public CalibrationDial() {
			ResourceManager resources = new ResourceManager(typeof(CalibrationDial));

			this.dial = new Bitmap((Image)resources.GetObject("wijzerplaat"), new Size(128, 128));
			this.pointer = new Bitmap((Image)resources.GetObject("wijzer"), new Size(128, 128));

			this.InitializeComponent();
		}

		/// <summary>
		/// Piecewise-linear: 100 to 75 maps to 0 to -180 degrees, 75 to 50 to -225, and 50 to 0 to
		/// -255; for example, 90 gives -(10/25*180) = -72, and values below 0 give -260.
		/// </summary>
		private float getAngleFromValue() {
			float phase1 = 75;
			float phase2 = 50;
			float phase3 = 0;

			if(current >= phase1) {
				return -((100 - current) / (100 - phase1) * 180);
			}

			if(current >= phase2) {
				return -180 - ((phase1 - current) / (phase1 - phase2) * 45);
			}

			if(current >= phase3) {
				return -225 - ((phase2 - current) / (phase2 - phase3) * 30);
			}

			return -260;
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);

			float angle = this.getAngleFromValue();

			using Bitmap tmp = new Bitmap(this.pointer.Width, this.pointer.Height);

			using Graphics graph = Graphics.FromImage(tmp);

			// Moving the origin to the bitmap centre, rotating, then moving back turns the pointer
			// about its centre.
			graph.TranslateTransform((float)this.pointer.Width / 2, (float)this.pointer.Height / 2);
			graph.RotateTransform(angle);
			graph.TranslateTransform(-(float)this.pointer.Width / 2, -(float)this.pointer.Height / 2);

			// Drawn at its size in pixels, so DrawImage does not rescale the pointer whatever its
			// resolution (a new Bitmap has none under Mono).
			graph.DrawImage(this.pointer, 0, 0, this.pointer.Width, this.pointer.Height);

			e.Graphics.DrawImage(this.dial, new Point(0, 0));
			e.Graphics.DrawImage(tmp, new Point(0, 0));
		}

		private void timer_Tick(object sender, EventArgs e) {
			// A target of 100 or more stops the timer on the first tick without moving the
			// pointer.
			if(current <= index) {
				timer.Stop();
				return;
			}

			current--;

			this.Invalidate();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			if(disposing) {
				this.dial.Dispose();
				this.pointer.Dispose();
			}

			base.Dispose(disposing);
		}

		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = 10;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// CalibrationDial
			// 
			this.BackColor = System.Drawing.Color.White;
			this.DoubleBuffered = true;
			this.Name = "ExpirationDial";
			this.Size = new System.Drawing.Size(128, 128);
			this.ResumeLayout(false);
		}
	}
}
