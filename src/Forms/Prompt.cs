using System;
using System.Windows.Forms;
using NLog;

namespace telmeren.Ikelo.Forms
{
    public partial class Prompt :
        Form
    {
        public Prompt(string message) : this (message, PromptButton.OK) { }

        public Prompt(string message, PromptButton buttons)
        {
            
            InitializeComponent();
            // Turns the two-character sequence \n into a real line break, so stored texts can span
            // lines.
            lblMessage.Text = message.Replace("\\n", "\n");
            switch (buttons)
            {
                case PromptButton.YesNo:
                    btnNo.Visible = true;
                    btnYes.Visible = true;
                    btnOK.Visible = false;
                    break;
                case PromptButton.OK:
                    btnNo.Visible = false;
                    btnYes.Visible = false;
                    btnOK.Visible = true;
                    break;
            }

            TopMost = true;
        }

        /// <summary>
        /// Runs whenever the label resizes. The form grows to fit the text, but is never narrower
        /// than its MinimumSize (room for both buttons), and the buttons sit 20 px above the bottom
        /// edge. Yes and No stand 6 px apart about the centre.
        /// </summary>
        private void lblMessage_Resize(object sender, EventArgs e)
        {
            this.Width = System.Math.Max(lblMessage.Width + 30, MinimumSize.Width);
            this.Height = 130 + lblMessage.Height;

            lblMessage.Left = Width / 2 - lblMessage.Width / 2;

            btnYes.Left = (this.Width / 2) + 3;
            btnYes.Top = (this.Height - btnYes.Height - 20);

            btnNo.Left = (this.Width / 2) - 3 - btnNo.Width;
            btnNo.Top = btnYes.Top;

            btnOK.Top = btnYes.Top;
            btnOK.Left = this.Width / 2 - btnOK.Width / 2;
        }

        public static DialogResult Show(string message)
        {
            return Show(message, PromptButton.OK);
        }

        public static DialogResult Show(string message, PromptButton buttons)
        {
            using Prompt prompt = new Prompt(message, buttons);
            // Blocks until a button closes the form. The result is Yes, No or OK, as set on each
            // button.
            return prompt.ShowDialog();
        }
    }

    public class Error : 
        Prompt
    {
        /// <summary>
        /// An Error always shows only the OK button.
        /// </summary>
        public Error(string message) : base(message, PromptButton.OK)
        {
            TopMost = true;
        }
    }
}
