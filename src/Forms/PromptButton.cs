/*
 * Two button choices with fixed values: YesNo as 0 and OK as 1.
 */
using System.Windows.Forms;

namespace telmeren.Ikelo.Forms
{
    public enum PromptButton
    {
        YesNo = 0,
        OK = 1
    }
}
