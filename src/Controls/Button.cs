/*
 * A flat button that shows highlight fore and back colours while the mouse is over it, and returns
 * to its resting colours when the mouse leaves or the button is disabled. The hidden BackColor and
 * ForeColor setters record the resting colours. The Focus property writes the highlight through
 * the base setters, so those records stay intact.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace telmeren.Ikelo.Controls;

public class Button : System.Windows.Forms.Button
{
    private bool mFocus;
    private Color mForeColorLostFocus;
    private Color mForeColorOnFocus = Color.LimeGreen;
    private Color mBackColorLostFocus;
    private Color mBackColorOnFocus = Color.FromArgb(224, 224, 224);

    private System.ComponentModel.IContainer? components = null;

    public Button()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Hides the inherited property, so the resting colour is recorded only when it is set through
    /// a Button reference. InitializeComponent sets it through this, so the designer's black
    /// becomes the resting back colour.
    /// </summary>
    public new Color BackColor
    {
        get { return base.BackColor; }
        set
        {
            base.BackColor = value;
            this.mBackColorLostFocus = value;
        }
    }

    public new Color ForeColor
    {
        get { return base.ForeColor; }
        set
        {
            base.ForeColor = value;
            this.mForeColorLostFocus = value;
        }
    }

    [Browsable(true)]
    [DefaultValue("DarkOliveGreen")]
    public Color ForeColorOnFocus
    {
        get { return this.mForeColorOnFocus; }
        set { this.mForeColorOnFocus = value; }
    }

    [Browsable(true)]
    [DefaultValue("224;224,224")]
    public Color BackColorOnFocus
    {
        get { return this.mBackColorOnFocus; }
        set { this.mBackColorOnFocus = value; }
    }

    /// <summary>
    /// Hides the inherited Focus method with a property that changes colours only; it does not move
    /// input focus.
    /// </summary>
    public new bool Focus
    {
        get { return this.mFocus; }
        set
        {
            this.mFocus = value;
            if (this.mFocus) {
                // On entering, the current colours are taken as the resting ones, so a colour
                // changed while the button is not highlighted is kept.
                this.mForeColorLostFocus = this.ForeColor;
                this.mBackColorLostFocus = this.BackColor;
                // The base setters are used so the highlight does not overwrite the recorded
                // resting colours.
                base.ForeColor = this.mForeColorOnFocus;
                base.BackColor = this.mBackColorOnFocus;
            } else {
                base.ForeColor = this.mForeColorLostFocus;
                base.BackColor = this.mBackColorLostFocus;
            }
        }
    }

    private void ButtonMouseEnter(object? sender, EventArgs e)
    {
        this.Focus = true;
    }

    private void ButtonMouseLeave(object? sender, EventArgs e)
    {
        this.Focus = false;
    }

    private void Button_EnabledChanged(object? sender, EventArgs e)
    {
        // This handler is attached only to the button's own EnabledChanged, so sender is this
        // instance. A disabled button receives no mouse events, so the highlight is cleared here
        // rather than by MouseLeave.
        Button B = (Button)sender;
        if (!B.Enabled) {
            B.Focus = false;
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
        this.BackColor = System.Drawing.Color.Black;
        this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
        this.ForeColor = System.Drawing.Color.PaleGreen;
        this.Size = new System.Drawing.Size(223, 39);
        this.UseVisualStyleBackColor = false;
        this.MouseLeave += new System.EventHandler(this.ButtonMouseLeave);
        this.EnabledChanged += new System.EventHandler(this.Button_EnabledChanged);
        this.MouseEnter += new System.EventHandler(this.ButtonMouseEnter);
        this.ResumeLayout(false);
    }

    #endregion
}
