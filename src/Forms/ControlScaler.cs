/*
 * Resizes a control and its direct children from one screen resolution to another with a single
 * ratio. The constructor picks whichever of the width or height ratio is closer to 1. Scale then
 * resizes the control and moves its position about the screen centre, so it keeps its offset from
 * the middle. Each direct child is resized and repositioned relative to its parent, and fonts are
 * scaled by the same ratio.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace telmeren.Ikelo.Forms
{
    public class ControlScaler
    {
        private Size originalResolution;
        private Size newResolution;
        private double ratio;

        public ControlScaler(Size originalResolution, Size newResolution)
        {
            this.originalResolution = originalResolution;
            this.newResolution = newResolution;

            double rw = (double)newResolution.Width / originalResolution.Width;
            double rh = (double)newResolution.Height / originalResolution.Height;
            // For 1920x1080 to 1280x1024, rw is about 0.667 and rh about 0.948; rh is closer to 1,
            // so the ratio is 0.948.
            ratio = System.Math.Abs(rw - 1) < System.Math.Abs(rh - 1) ? rw : rh;

        }

        public void Scale(Control c, bool recursive = true)
        {
            c.Width = (int)(ratio * c.Width);
            c.Height = (int)(ratio * c.Height);

            // The offset from the old centre is scaled and then added to the new centre. At 1920
            // to 1280 wide, a Left of 960 becomes (960 - 960) * r + 640 = 640.
            c.Left = (int)((c.Left - originalResolution.Width / 2) * ratio + newResolution.Width / 2);
            c.Top = (int)((c.Top - originalResolution.Height / 2) * ratio + newResolution.Height / 2);

            if (recursive)
            {
                foreach (Control child in c.Controls)
                {
                    // Children keep parent-relative coordinates, so they are scaled from the
                    // parent's origin and are not recentred. Only one level of children is
                    // visited.
                    child.Width = (int)(child.Width * ratio);
                    child.Height = (int)(child.Height * ratio);
                    child.Left = (int)(child.Left * ratio);
                    child.Top = (int)(child.Top * ratio);

                    child.Font = new Font(child.Font.Name, (float)ratio * child.Font.SizeInPoints, child.Font.Style);
                }
            }

            // Scaled after the children, so a child that takes its font from this control is not
            // scaled twice.
            c.Font = new Font(c.Font.Name, (float)ratio * c.Font.SizeInPoints, c.Font.Style);
        }
    }
}
