/*
 * Scores how far the two cameras have drifted from calibration by photographing a reference logo
 * with each one, finding it by image correlation and comparing the match position with the stored
 * reference position. Check fills the images, positions and correlation scores, and the score and
 * overlay properties read them afterwards.
 */
using AForge.Imaging.Filters;
using telmeren.Hardware.Webcam;
using telmeren.Ikelo.Core;
using System;
using System.Drawing;

namespace telmeren.Ikelo.Hardware;

public class CameraCalirationCheck(ConfigFile config) : IDisposable
{
    /// <summary>
    /// Counted from config.CalibrationDate to today at construction, and negative if that date is
    /// in the future; CalibValue reads it and it can be overwritten.
    /// </summary>
    public int DaysSinceLastCalibration
    {
        get => daysSinceLastCalibration;
        set => daysSinceLastCalibration = value;
    }

    /// <summary>
    /// RL/RR hold the correlation scores and CoorL/CoorR the match positions of the last Check; DL
    /// and DR are only refreshed when CamCalibValue is read.
    /// </summary>
    public double RL => rl;
    public double RR => rr;
    public double DL => dl;
    public double DR => dr;
    public Point CoorL => coordL;
    public Point CoorR => coordR;
    public Bitmap ImgLeft => imgLeft;
    public Bitmap ImgRight => imgRight;

    /// <summary>
    /// Needs a prior Check, since imgLeft is null until then. Red marks the found position and
    /// green the stored reference, each as a top-left corner with the logo's size; the caller owns
    /// the returned clone.
    /// </summary>
    public Bitmap ImgLeftWithRectangle
    {
        get
        {
            var tmpimg = (Bitmap)imgLeft.Clone();
            using var referencePen = new Pen(Color.Green, 2);
            using var foundPen = new Pen(Color.Red, 2);
            using var graphics = Graphics.FromImage(tmpimg);
            var camRef = config.CameraCalibrationReferenceLeft;
            var logo = camRef.Logo;

            graphics.DrawRectangle(foundPen, CoorL.X, CoorL.Y, logo.Width, logo.Height);
            graphics.DrawRectangle(referencePen, camRef.Center.X, camRef.Center.Y, logo.Width, logo.Height);
            return tmpimg;
        }
    }

    public Bitmap ImgRightWithRectangle
    {
        get
        {
            var tmpimg = (Bitmap)imgRight.Clone();
            using var referencePen = new Pen(Color.Green, 2);
            using var foundPen = new Pen(Color.Red, 2);
            using var graphics = Graphics.FromImage(tmpimg);

            var camRef = config.CameraCalibrationReferenceRight;
            var logo = camRef.Logo;
            graphics.DrawRectangle(foundPen, CoorR.X, CoorR.Y, logo.Width, logo.Height);
            graphics.DrawRectangle(referencePen, camRef.Center.X, camRef.Center.Y, logo.Width, logo.Height);
            return tmpimg;
        }
    }

    /// <summary>
    /// Each side scores Normalize(offset, 20), which is 1 at 0 px, 0.5 at 20 px, 0 at 40 px and
    /// negative beyond. A correlation under 0.5 scales that side by 0.8, so 20 px with r = 0.4
    /// gives 0.4. The weaker side decides the result.
    /// </summary>
    public double CamCalibValue
    {
        get
        {
            dl = Geometry.Distance(config.CameraCalibrationReferenceLeft.Center, coordL);
            dr = Geometry.Distance(config.CameraCalibrationReferenceRight.Center, coordR);
            return System.Math.Min(((rl >= 0.50) ? 1 : 0.8) * Normalize(dl, HalveIndexCalibValue), ((rr >= 0.50) ? 1 : 0.8) * Normalize(dr, HalveIndexCalibValue));
        }
    }

    public int CalibValue
    {
        get
        {
            // With calibration on, 400 days (day score 0.5) and a camera score of 0.8 give 40;
            // otherwise only the day score counts, capped at 100.
            if (config.PerformCameraCalibration)
                return (int)(Normalize(DaysSinceLastCalibration, HalveIndexDaysValue) * CamCalibValue * 100);
            else
                return (int)System.Math.Min(100, Normalize(DaysSinceLastCalibration + new Random(DateTime.Now.Millisecond).Next(-30, 30), HalveIndexDaysValue) * 100);
        }
    }

    private ConfigFile config = config;
    private int daysSinceLastCalibration = (DateTime.Today - config.CalibrationDate).Days;

    private VideoSourceControl camLeft = new(config.CameraLeft.DevicePath)
    {
        FrameSize = config.CameraLeft.FrameSize,
        RotateFlip = config.CameraLeft.RotateFlipType,
        Preview = false,
        Visible = false
    };

    private VideoSourceControl camRight = new(config.CameraRight.DevicePath)
    {
        FrameSize = config.CameraRight.FrameSize,
        RotateFlip = config.CameraRight.RotateFlipType,
        Preview = false,
        Visible = false
    };

    private double rl, rr;
    private double dl, dr;
    private Point coordL;
    private Point coordR;
    private Bitmap imgLeft;
    private Bitmap imgRight;

    private double HalveIndexDaysValue = 400;
    private double HalveIndexCalibValue = 20;

    /// <summary>
    /// Does nothing when camera calibration is off in the config, so the results keep their earlier
    /// or default values.
    /// </summary>
    public void Check()
    {
        if (config.PerformCameraCalibration)
        {
            camLeft.Start();
            camRight.Start();

            var logoLeft = config.CameraCalibrationReferenceLeft.Logo;
            var logoRight = config.CameraCalibrationReferenceRight.Logo;

            // A reference's Logo is null when its image file could not be loaded.
            if (logoLeft == null || logoRight == null)
                throw new NullReferenceException("No Logo Bitmaps available");
            Check(logoLeft, logoRight);
        }
    }

    /// <summary>
    /// Does not start the cameras, so callers must start them first. Each side pauses 300 ms before
    /// and after capturing and searches for the logo in a BT709 greyscale copy of the image.
    /// </summary>
    public void Check(Bitmap logoLeft, Bitmap logoRight)
    {
        camLeft.Preview = false;
        System.Threading.Thread.Sleep(300);
        imgLeft = camLeft.CaptureImage();
        System.Threading.Thread.Sleep(300);
        using var greyLeft = Grayscale.CommonAlgorithms.BT709.Apply(imgLeft);
        var correlationLeft = new ImageCorrelation(greyLeft);
        correlationLeft.Apply(logoLeft);
        coordL = correlationLeft.Coordinates;
        rl = correlationLeft.Correlation;

        camRight.Visible = false;
        System.Threading.Thread.Sleep(300);
        imgRight = camRight.CaptureImage();
        System.Threading.Thread.Sleep(300);
        using var greyRight = Grayscale.CommonAlgorithms.BT709.Apply(imgRight);
        var correlationRight = new ImageCorrelation(greyRight);
        correlationRight.Apply(logoRight);
        coordR = correlationRight.Coordinates;
        rr = correlationRight.Correlation;
    }

    public void Dispose()
    {
        camLeft.Dispose();
        camLeft = null;
        camRight.Dispose();
        camRight = null;
    }

    private double ASinH(double x) => System.Math.Log(x + System.Math.Sqrt(x * x + 1));
    /// <summary>
    /// Uses the inverse hyperbolic sine from ASinH. For distance d and half-value H,
    /// (asinh(H-d)+asinh(H))/(2·asinh(H)) falls from 1 at d=0 through 0.5 at d=H to 0 at d=2H.
    /// </summary>
    private double Normalize(double d, double HalveIndexValue) => (ASinH(HalveIndexValue - d) + ASinH(HalveIndexValue)) / (2 * ASinH(HalveIndexValue));
}
