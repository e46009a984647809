/*
 * Provides tool strip items whose Text or Value can be used from any thread. When the owning strip
 * reports InvokeRequired, the access is marshalled to its UI thread with a synchronous Invoke;
 * otherwise the base property is used directly. Failures of the marshalled call are swallowed, so
 * a read then yields a default and a write is dropped.
 */
using System;
using System.Windows.Forms;

namespace telmeren.Ikelo.Controls
{
    public class SafeToolStripLabel : ToolStripStatusLabel
    {
        private delegate void SetText(string text);
        private delegate string GetString();

        public override string Text
        {
            get
            {
                // With no Parent there is no control to marshal through, so base.Text is read on
                // the calling thread.
                if ((Parent != null) && Parent.InvokeRequired)
                {
                    GetString d = delegate ()
                    {
                        return base.Text;
                    };
                    // This empty value is returned if Invoke throws.
                    String text = String.Empty;
                    try
                    {
                        text = (string)Parent.Invoke(d);
                    }
                    catch { }
                    return text;
                }
                else
                {
                    return base.Text;
                }
            }
            set
            {

                if ((Parent != null) && Parent.InvokeRequired)
                {
                    SetText d = delegate (string text)
                    {
                        base.Text = text;
                    };
                    try
                    {
                        Parent.Invoke(d, new object[] { value });
                        Invalidate();
                    }
                    catch { }
                }
                else
                {
                    base.Text = value;
                    Invalidate();
                }
            }
        }
    }
    public class SafeToolStripProgressBar : ToolStripProgressBar
    {
        private delegate void SetValue(int v);
        private delegate int GetValue();

        /// <summary>
        /// Value is declared with new rather than override, so the marshalling applies only when
        /// the item is accessed through this type. A ToolStripProgressBar reference reaches
        /// base.Value directly.
        /// </summary>
        public new int Value
        {
            get
            {
                if ((Parent != null) && Parent.InvokeRequired)
                {
                    GetValue d = delegate ()
                    {
                        return base.Value;
                    };
                    // A failed Invoke makes the getter report 0.
                    int value = 0;
                    try
                    {
                        value = (int)Parent.Invoke(d);
                    }
                    catch { }
                    return value;
                }
                else
                {
                    return base.Value;
                }
            }
            set
            {
                if ((Parent != null) && Parent.InvokeRequired)
                {
                    SetValue d = delegate (int v)
                    {
                        base.Value = v;
                    };
                    try
                    {
                        Parent.Invoke(d, new object[] { value });
                    }
                    catch { }
                }
                else
                {
                    base.Value = value;
                }
            }
        }

    }
}
