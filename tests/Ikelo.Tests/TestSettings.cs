namespace telmeren.Ikelo.Tests;

/// <summary>
/// Program settings whose data and settings folders lie in a temporary folder, holding the
/// config.xml and calibration file that ship with the library.
/// </summary>
public class TestSettings : Settings
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "ikelo-tests-" + Guid.NewGuid().ToString("N"));

    private static readonly object gate = new();

    protected override void InitializeDefaultFolders()
    {
        base.InitializeDefaultFolders();
        DataFolder = Path.Combine(Root, "Data");
        ErrorFolder = Path.Combine(Root, "Error");
        SettingsFolder = Path.Combine(Root, "Settings");
    }

    /// <summary>
    /// Makes these settings the program's, puts the shipped files back in the settings folder
    /// and sets Ikelo.Config from them.
    /// </summary>
    public static Settings Use()
    {
        lock (gate)
        {
            if (defaultInstance is not TestSettings)
                defaultInstance = new TestSettings();
            Core.LabviewProcessing.PathExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Labview", "ImageProcessing", "Ikelo.LabVIEW.ImageProcessing.exe");
            foreach (var name in new[] { "config.xml", "calibration.cal" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Default.SettingsFolder, name), true);
            Ikelo.Config = Default.Config;
            return Default;
        }
    }

    /// <summary>
    /// A bitmap of one colour.
    /// </summary>
    public static Bitmap Solid(int width, int height, Color color)
    {
        var b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        using (var g = Graphics.FromImage(b))
            g.Clear(color);
        return b;
    }

    /// <summary>
    /// A new, empty folder under the test root.
    /// </summary>
    public static string NewFolder()
    {
        string path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
