/*
 * Exercises the image code. Drawing makes white bitmaps with black rectangles as test silhouettes.
 * The facts check edge polylines, colour statistics of a rectangular region, conversion to byte
 * arrays, silhouette processing that fills the body dimensions and edges, the calibration score,
 * and correlation limited to grey images. The processing and calibration tests call
 * TestSettings.Use first, so Settings.Default points at the test folders before any Measurement is
 * made.
 */
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using telmeren.Ikelo.Core;
using telmeren.Ikelo.Data;
using telmeren.Ikelo.Exceptions;
using telmeren.Ikelo.Hardware;

namespace telmeren.Ikelo.Tests;

public class ImageTests
{
    /// <summary>
    /// A white image with black rectangles (x, y, width, height).
    /// </summary>
    internal static Bitmap Drawing(int width, int height, params Rectangle[] dark)
    {
        var b = TestSettings.Solid(width, height, Color.White);
        using (var g = Graphics.FromImage(b))
            foreach (var r in dark)
                g.FillRectangle(Brushes.Black, r);
        return b;
    }

    [Fact]
    public void EdgePolyLineSamplesTheNegatedHalvedPolynomial()
    {
        // The range ends are given as 100 then 0, yet Range has Min 0 and Max 100.
        var edge = new EdgePolyLine(new[] { 0.2, 1.0 }, 100, 0);
        Assert.Equal(0, edge.Range.Min);
        Assert.Equal(100, edge.Range.Max);
        // p(-0.5) = 0.2 - 0.5, halved, in thousandths.
        Assert.Equal(-150, edge.getValueX(500), 9);
        // Five samples cover the range evenly with both ends included: step 100 / 4 = 25, so Y is
        // 0, 25, 50, 75, 100, each X comes from getValueX, and zero samples give an empty result.
        var points = edge.getPoints(5);
        Assert.Equal(new[] { 0f, 25f, 50f, 75f, 100f }, points.Select(p => p.Y).ToArray());
        Assert.Equal((float)edge.getValueX(75), points[3].X);
        Assert.Empty(edge.getPoints(0));
    }

    [Fact]
    public void ImagePropertiesDescribeTheRegion()
    {
        var image = TestSettings.Solid(100, 100, Color.FromArgb(200, 40, 40));
        using (var g = Graphics.FromImage(image))
            g.FillRectangle(Brushes.Blue, 0, 0, 100, 10);
        // The rectangle is the centre minus half the size: (50 - 10, 60 - 20) with size 20 by 40,
        // which lies wholly in the red area below the blue band.
        var p = new ImagePropertiesLeft { Center = new Point(50, 60), Width = 20, Height = 40, FactorHueMin = 8, FactorSatMin = -1, FactorLumMax = 3 };
        // Nothing has been measured before Apply, so the automatic threshold is 0.
        Assert.Equal(0, p.BinaryThresholdAuto);
        p.Apply(image);

        Assert.Equal(0, p.Hue.Median);
        Assert.Equal(0, p.Hue.StdDev);
        // For RGB (200, 40, 40), lightness is (200 + 40) / 510 ≈ 0.47 and saturation is 160 / 240
        // ≈ 0.67.
        Assert.InRange(p.Sat.Mean, 0.66f, 0.68f);
        Assert.InRange(p.Lum.Mean, 0.47f, 0.49f);
        Assert.Equal(new Rectangle(40, 40, 20, 40), p.Rectangle);
        // Zero spread: the half-width is at least 40; the factors are clamped to 0..1.
        Assert.Equal(-40, p.HueThreshold.Min);
        Assert.Equal(40, p.HueThreshold.Max);
        Assert.Equal(0, p.SatThreshold.Min);
        Assert.Equal(1, p.LumThreshold.Max);
        Assert.Equal(0.2f, p.LumThreshold.Min);
        Assert.InRange(p.BinaryThresholdAuto, 35, 45);
        // Moved onto the blue band, the region is measured again.
        p.Center = new Point(50, 5);
        p.Height = 10;
        Assert.Equal(240, p.Hue.Median);

        // A spread of hues: the limits follow the factors, the spread counted up to 8.
        var mixed = TestSettings.Solid(100, 100, Color.FromArgb(255, 0, 0));
        using (var g = Graphics.FromImage(mixed))
            g.FillRectangle(new SolidBrush(Color.FromArgb(0, 255, 0)), 0, 0, 50, 100);
        var wide = new ImagePropertiesRight { Center = new Point(50, 50), Width = 100, Height = 100, FactorHueMin = 10, FactorHueMax = 2 };
        wide.Apply(mixed);
        // The region is half green (hue 120) and half red (hue 0); an even two-value split has a
        // standard deviation of half the difference, 60.
        Assert.Equal(60, wide.Hue.StdDev, 6);
        Assert.Equal(wide.Hue.Median - 80, wide.HueThreshold.Min);
        Assert.Equal(wide.Hue.Median + 40, wide.HueThreshold.Max);

        // The copy keeps the geometry and the factors but not the image or the measured automatic
        // threshold.
        var copy = new ImagePropertiesLeft(p);
        Assert.Equal(p.Rectangle, copy.Rectangle);
        Assert.Equal(8, copy.FactorHueMin);
        Assert.Null(copy.Image);
        Assert.Equal(0, copy.BinaryThresholdAuto);
    }

    [Fact]
    public void ImageToolsGiveOneBytePerPixelRowByRow()
    {
        // The grey level 10*y + x encodes each pixel's row and column, so any misplaced byte shows
        // up.
        var grey = new Bitmap(5, 3, PixelFormat.Format24bppRgb);
        for (int y = 0; y < 3; y++)
            for (int x = 0; x < 5; x++)
                grey.SetPixel(x, y, Color.FromArgb(10 * y + x, 10 * y + x, 10 * y + x));

        // The vector is read row by row: index i is row i / 5, column i % 5; for example, i = 13
        // is row 2, column 3, value 23.
        var vector = ImageTools.ToByteVector(grey);
        Assert.Equal(Enumerable.Range(0, 15).Select(i => (byte)(10 * (i / 5) + i % 5)).ToArray(), vector);

        // The array is indexed [row, column], 3 by 5; BT709 keeps equal RGB values, so [2, 4] is
        // 24 and [1, 3] is 13.
        var array = ImageTools.ToByteArray(Grayscale.CommonAlgorithms.BT709.Apply(grey));
        Assert.Equal(3, array.GetLength(0));
        Assert.Equal(5, array.GetLength(1));
        Assert.Equal(24, array[2, 4]);
        Assert.Equal(13, array[1, 3]);
    }

    /// <summary>
    /// The same front drawing serves both front edge images; the side silhouette covers columns
    /// 10..25 and rows 20..79.
    /// </summary>
    private static Measurement Silhouettes(Bitmap front)
    {
        TestSettings.Use();
        var m = new Measurement();
        m.BodyDimensions.Weight = 70;
        m.ImageFrontLeftEdge = front;
        m.ImageFrontRightEdge = front;
        // Side: 16 wide, 60 high.
        m.ImageSideLeftEdge = Drawing(40, 100, new Rectangle(10, 20, 16, 60));
        return m;
    }

    [Fact]
    public void ImageProcessingFillsTheBodyDimensionsAndEdges()
    {
        // Front: 30 wide over the upper 40 rows, 10 wide over the lower 40.
        var m = Silhouettes(Drawing(60, 100, new Rectangle(10, 10, 30, 40), new Rectangle(20, 50, 10, 40)));
        // The folder count lets the test check later that processing leaves no new folders behind.
        Assert.True(LabviewProcessing.CheckStatus());
        int before = Directory.GetDirectories(Settings.Default.LabViewFolder).Length;

        var processing = new LabviewProcessing(m);
        // Apply fills the dimensions and edges on the measurement it was given and returns that
        // same object.
        Assert.Same(m, processing.Apply());

        // The widths come from the rectangles: 30 from the upper one and 10 from the lower one.
        Assert.Equal(30, m.BodyDimensions.ShoulderWidth);
        Assert.Equal(66, m.BodyDimensions.ShoulderHeight);
        Assert.Equal(58, m.BodyDimensions.SternumHeight);
        Assert.Equal(30, m.BodyDimensions.WaistWidth);
        Assert.Equal(42, m.BodyDimensions.HipHeight);
        Assert.Equal(10, m.BodyDimensions.ButtocksWidth);
        Assert.Equal(38, m.BodyDimensions.ButtocksHeight);
        Assert.Equal(0, m.BodyDimensions.Kyphosis);
        // Length is built from shoulder height 66, sternum height 58 and weight 70 with fixed
        // coefficients, then multiplied by 10.
        Assert.Equal((4.1162 + 0.0603846 * 66 + 0.0614865 * 58 + 0.0744869 * 70) * 10, m.BodyDimensions.Length, 9);
        Assert.Equal(20, m.DataFile.CoronalEdge.PolyLine.Evaluate(-0.5));
        Assert.Equal(80, m.DataFile.CoronalEdge.Range.Max);
        Assert.Equal(16, processing.SagittalEdge.PolyLine.Evaluate(0));
        Assert.Equal(LabviewProcessing.Version.ToString(), m.DataFile.LabviewVersion);
        Assert.Equal(before, Directory.GetDirectories(Settings.Default.LabViewFolder).Length);
    }

    [Fact]
    public void ImageProcessingErrors()
    {
        // No silhouette: the program answers with an Error.
        var blank = Silhouettes(TestSettings.Solid(60, 100, Color.White));
        // An all-white front has no silhouette, and the error message says so.
        var error = Assert.Throws<LabviewException>(() => new LabviewProcessing(blank).Apply());
        Assert.Contains("no silhouette", error.Message);

        // The result file cannot be made: MeasurementException.
        string result = Path.Combine(Settings.Default.LabViewFolder, "results.json");
        File.Delete(result);
        Directory.CreateDirectory(result);
        try
        {
            Assert.Throws<MeasurementException>(() => new LabviewProcessing(Silhouettes(ImageTests.Drawing(10, 10, new Rectangle(2, 2, 5, 5)))).Apply());
        }
        finally
        {
            Directory.Delete(result);
        }
    }

    [Fact]
    public void CalibrationScoreFollowsAgeAndDistance()
    {
        TestSettings.Use();
        var config = Settings.Default.Config;
        // Calibration is 400 days old; the right reference at (12, 16) is sqrt(144 + 256) = 20
        // pixels from the origin.
        config.CalibrationDate = DateTime.Today.AddDays(-400);
        config.PerformCameraCalibration = true;
        config.CameraCalibrationReferenceLeft = new CameraCalibrationReference { Center = new Point(0, 0) };
        config.CameraCalibrationReferenceRight = new CameraCalibrationReference { Center = new Point(12, 16) };
        using var check = new CameraCalirationCheck(config);

        Assert.Equal(400, check.DaysSinceLastCalibration);
        // Nothing found yet: both logos at (0, 0) with correlation 0, so each score is scaled
        // by 0.8; the right one is 20 pixels off, halfway.
        Assert.Equal(0.4, check.CamCalibValue, 9);
        Assert.Equal(20, check.DR);
        // The combined value is 20 when the calibration is 400 days old and 40 when it is 0 days
        // old.
        Assert.Equal(20, check.CalibValue);

        check.DaysSinceLastCalibration = 0;
        Assert.Equal(40, check.CalibValue);

        // With camera calibration turned off, all twenty reads fall between 96 and 100.
        config.PerformCameraCalibration = false;
        var values = Enumerable.Range(0, 20).Select(_ => check.CalibValue).ToArray();
        Assert.All(values, v => Assert.InRange(v, 96, 100));
    }

    [Fact]
    public void CorrelationTakesOnlyGreyImages()
    {
        // A colour bitmap is refused; after BT709 conversion the image is 8bpp indexed and
        // accepted, and a uniform image gives correlation 0.
        Assert.Throws<Exception>(() => new ImageCorrelation(TestSettings.Solid(4, 4, Color.Gray)));
        var grey = Grayscale.CommonAlgorithms.BT709.Apply(TestSettings.Solid(4, 4, Color.Gray));
        Assert.Equal(PixelFormat.Format8bppIndexed, grey.PixelFormat);
        Assert.Equal(0, new ImageCorrelation(grey).Correlation);
    }
}
