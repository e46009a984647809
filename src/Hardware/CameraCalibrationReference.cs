using System.Drawing;
using System.IO;

namespace telmeren.Ikelo.Hardware;

public class CameraCalibrationReference
{
    private string path;
    private Point center;
    private Bitmap logo;

    /// <summary>
    /// Setting the path loads the logo at once; any failure to read it leaves Logo null instead of
    /// throwing.
    /// </summary>
    public string Path
    {
        get => path;
        set
        {
            path = value;
            try
            {
                // The decoded image needs its stream, so a copy is kept and the stream is closed
                // with the decoded image; the file stays unlocked.
                using (var input = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var decoded = Image.FromStream(input))
                {
                    logo = new Bitmap(decoded);
                }
            }
            catch
            {
                logo = null;
            }
        }
    }

    public Point Center { get => center; set => center = value; }

    public Bitmap Logo => logo;

    public CameraCalibrationReference()
    {
    }

    public CameraCalibrationReference(string path, Point center)
    {
        Path = path;
        this.center = center;
    }
}
