/*
 * A UserControl that draws its own square box, with a cross when checked, and toggles on a mouse
 * click or the space key. The Checked setter raises CheckValueChanged and repaints only when the
 * value actually changes. Enter and Leave repaint so that the border colour follows focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace telmeren.Ikelo.Controls;

public class CheckBox : System.Windows.Forms.UserControl
{
    private bool checkState;
    private System.ComponentModel.IContainer? components = null;

    public CheckBox()
    {
        InitializeComponent();
    }

    public delegate void CheckValueChanged_Delegate(object sender, EventArgs e);

    public event CheckValueChanged_Delegate? CheckValueChanged;

    protected void OnCheckValueChanged()
    {
        if (CheckValueChanged != null) CheckValueChanged(this, EventArgs.Empty);
    }

    public bool Checked
    {
        get { return this.checkState; }
        set
        {
            // Setting the same value again raises nothing. The event fires before the repaint is
            // queued, and handlers already see the new Checked value.
            if (this.checkState != value) {
                this.checkState = value;
                OnCheckValueChanged();
                this.Invalidate();
            }
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        // The 2 px border is black while the control has focus and gray otherwise. The rectangle
        // is inset by 1 and shrunk by 3, so the centred stroke stays inside the client area.
        using (Pen border = new Pen(this.Focused ? Color.Black : Color.Gray, 2.0f))
            g.DrawRectangle(border, new Rectangle(1, 1, this.Width - 3, this.Height - 3));

        if (Checked) {
            using Pen cross = new Pen(this.ForeColor, 2.5f);
            // The cross runs corner to corner, 4 pixels in from each edge, in ForeColor; at the
            // default 26 by 26 size it spans 4 to 21.
            g.DrawLine(cross, new Point(4, 4), new Point((this.Width - 5), (this.Height - 5)));
            g.DrawLine(cross, new Point((this.Width - 5), 4), new Point(4, this.Height - 5));
        }
    }

    private void CheckBox_Click(object? sender, EventArgs e)
    {
        this.Checked = !this.Checked;
    }

    private void CheckBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Only Space toggles the check, but every key press repaints at once.
        if (e.KeyCode == Keys.Space) this.Checked = !this.Checked;
        this.Refresh();
    }

    private void CheckBox_Enter(object? sender, EventArgs e)
    {
        this.Invalidate();
    }

    private void CheckBox_Leave(object? sender, EventArgs e)
    {
        this.Invalidate();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) {
            components.Dispose();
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
        this.SuspendLayout();
        //
        // CheckBox
        //
        this.Name = "CheckBox";
        this.Size = new System.Drawing.Size(26, 26);
        this.Click += new System.EventHandler(this.CheckBox_Click);
        this.Enter += new System.EventHandler(this.CheckBox_Enter);
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CheckBox_KeyDown);
        this.Leave += new System.EventHandler(this.CheckBox_Leave);
        this.ResumeLayout(false);
    }

    #endregion
}
