/*
 * A PictureBox that flips its background between a resting colour and BackColorOnFocus on each
 * tick of a WinForms timer while Blink is true. The timer runs every 200 ms unless Interval is
 * changed. The resting colour is whatever BackColor was last set to while not blinking, so the
 * timer's own BackColor changes never overwrite it. Turning Blink off stops the timer and restores
 * that colour.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace telmeren.Ikelo.Controls;

public class BlinkPanel : System.Windows.Forms.PictureBox
{
    private bool mBlink;
    /// <summary>
    /// A WinForms timer raises Tick through the message loop on the UI thread, so the handler can
    /// set BackColor directly.
    /// </summary>
    private System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer() { Interval = 200 };
    private int mInterval = 200;
    /// <summary>
    /// The resting colour, which the BackColor setter records only while the panel is not blinking.
    /// </summary>
    private Color mBackColorLostFocus;
    private Color mBackColorOnFocus;
    private System.ComponentModel.IContainer? components = null;

    public BlinkPanel()
    {
        InitializeComponent();
        this.mTimer.Tick += this.mTimer_Tick;
        if (this.Blink) this.mTimer.Start();
    }

    [Browsable(true)]
    [DefaultValue("Transparant")]
    public override Color BackColor
    {
        get { return base.BackColor; }
        set
        {
            base.BackColor = value;
            if (!this.Blink) {
                this.mBackColorLostFocus = value;
            }
        }
    }

    [Browsable(true)]
    [DefaultValue("LimeGreen")]
    public Color BackColorOnFocus
    {
        get { return this.mBackColorOnFocus; }
        set { this.mBackColorOnFocus = value; }
    }

    [Browsable(true)]
    [DefaultValue(200)]
    public int Interval
    {
        get { return this.mInterval; }
        set
        {
            // Changes the timer period at once, even while blinking.
            this.mInterval = value;
            this.mTimer.Interval = this.mInterval;
        }
    }

    [Browsable(true)]
    [DefaultValue(false)]
    public bool Blink
    {
        get { return this.mBlink; }
        set
        {
            this.mBlink = value;
            // Enabled starts or stops the timer. When blinking stops, the panel may still show the
            // highlight colour, so the resting colour is put back.
            this.mTimer.Enabled = this.mBlink;
            if (!this.mBlink) {
                this.BackColor = this.mBackColorLostFocus; // Reset
            }
        }
    }

    private void mTimer_Tick(object? sender, EventArgs e)
    {
        // Any colour other than the resting one counts as highlighted, so a BackColor set while
        // blinking is replaced on the next tick. If both colours are equal, nothing visibly
        // changes.
        if (this.BackColor == this.mBackColorLostFocus) {
            this.BackColor = this.mBackColorOnFocus;
        } else {
            this.BackColor = this.mBackColorLostFocus;
        }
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
        // The timer is no component of this control, so it is stopped and released here.
        if (disposing) {
            this.mTimer.Dispose();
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
        this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
        this.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
        this.ForeColor = System.Drawing.SystemColors.Control;
        this.Size = new System.Drawing.Size(223, 39);
        this.ResumeLayout(false);
    }

    #endregion
}
