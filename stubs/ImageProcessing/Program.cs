// Plain stand-in for the outside image-processing program that LabviewProcessing starts
// (Ikelo.LabVIEW.ImageProcessing.exe); the real program is not available here.
// It reads input.json from the LabView folder, measures the dark silhouette (pixels darker than
// mid-grey) of the front and side images, writes the result file that input.json names and then
// waits until it is stopped. A missing file, or an image without a silhouette, gives an Error.
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

string workingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "norbevik", "Ikelo", "LabView");
var input = JObject.Parse(File.ReadAllText(Path.Combine(workingDir, "input.json")));
string resultPath = Path.Combine(workingDir, (string)input["Result"] ?? "results.json");

object result;
string missing = new[] { "FrontLeft", "FrontRight", "SideLeft", "Calibration" }
    .Select(key => Path.Combine(workingDir, (string)input[key] ?? ""))
    .FirstOrDefault(path => !File.Exists(path));
if (missing != null)
{
    result = new { Error = new { status = "error", code = "7", source = "file not found: " + missing } };
}
else
{
    var front = Silhouette.Read(Path.Combine(workingDir, (string)input["FrontLeft"]));
    var side = Silhouette.Read(Path.Combine(workingDir, (string)input["SideLeft"]));
    if (front.Height == 0 || side.Height == 0)
        result = new { Error = new { status = "error", code = "1", source = "no silhouette found" } };
    else
        result = new
        {
            Shoulder = front.Level(0.82),
            Sternum = front.Level(0.72),
            Waist = front.Level(0.62),
            Hip = front.Level(0.52),
            Buttocks = front.Level(0.48),
            Kyphosis = 0.0,
            Lordosis = 0.0,
            PolyFront = front.Polynome(),
            PolySide = side.Polynome()
        };
}
File.WriteAllText(resultPath, JsonConvert.SerializeObject(result, Formatting.Indented));

// LabviewProcessing stops the program once the result file is there.
while (true)
    Thread.Sleep(1000);

/// <summary>
/// The dark pixels of each row of an image, from the top row that has any to the bottom one.
/// </summary>
class Silhouette
{
    private readonly int[] widths;

    private Silhouette(int[] widths)
    {
        this.widths = widths;
    }

    public static Silhouette Read(string path)
    {
        using var image = new Bitmap(path);
        var rows = new List<int>();
        for (int y = 0; y < image.Height; y++)
        {
            int dark = 0;
            for (int x = 0; x < image.Width; x++)
                if (image.GetPixel(x, y).GetBrightness() < 0.5f)
                    dark++;
            rows.Add(dark);
        }
        int top = rows.FindIndex(w => w > 0);
        int bottom = rows.FindLastIndex(w => w > 0);
        return new Silhouette(top < 0 ? new int[0] : rows.GetRange(top, bottom - top + 1).ToArray());
    }

    public int Height => widths.Length;

    /// <summary>
    /// The row at that fraction of the height: pixels from the bottom and dark pixels in it.
    /// </summary>
    public object Level(double fraction)
    {
        int height = (int)System.Math.Round(fraction * Height);
        int row = Height - 1 - height;
        return new { Height = (double)height, Width = (double)(row >= 0 && row < Height ? widths[row] : 0) };
    }

    public object Polynome() => new { Min = 0.0, Max = (double)Height, Coefficients = new[] { Height == 0 ? 0 : widths.Average() } };
}
