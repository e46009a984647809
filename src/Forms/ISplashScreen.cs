/*
 * Extends the WinForms splash screen contract with setters for an ID, top-most state, calibration
 * days and a coloured remark.
 */
namespace telmeren.Ikelo.Forms
{
    public interface ISplashScreen : WinForms.ISplashScreen
    {
        void SetID(string id);
        void SetTopMostValue(bool topMost); 
        void SetCalibrationDays(int days); 
        void SetRemark(string txt, System.Drawing.Color color);
    }
}
