/*
 * Holds one camera's device path and capture settings: rotate/flip, auto-focus and auto-calibrate
 * flags, four 0..255 levels and a 640x480 frame size. It asks VideoSourceControl whether the
 * device is connected or which devices exist. The left and right subclasses differ only in the
 * rotation they set when built.
 */
using System;
using System.Drawing;

namespace telmeren.Ikelo.Hardware
{
    /// <summary>
    /// Camera class, it has the attributes from the cameras and is used to link the cameras with the settings.
    /// </summary>
    public abstract class Camera
    {
        #region Attributes
        private bool autoCalibrate = true;
        private string devicePath;
        private bool autoFocus = true;
        /// <summary>
        /// These defaults are written straight to the fields, so they skip the setters' clamping;
        /// each already lies inside 0..255.
        /// </summary>
        private int brightness = 127;
        private int contrast = 32;
        private int saturation = 52;
        private int optimalValue = 110;
        private RotateFlipType rotateFlipType;
        private Size frameSize = new Size(640, 480);
        #endregion

        #region Properties

        public RotateFlipType RotateFlipType
        {
            get { return rotateFlipType; }
            set { rotateFlipType = value; }
        }

        public bool AutoFocus
        {
            get { return autoFocus; }
            set { autoFocus = value; }
        }

        /// <summary>
        /// Automatically analyze and set camera parameters at start of program
        /// </summary>
        public bool AutoCalibrate
        {
            get { return autoCalibrate; }
            set { autoCalibrate = value; }
        }

        public string DevicePath
        {
            get { return devicePath; }
            set { devicePath = value; }
        }

        /// <summary>
        /// Clamps the value into 0..255 before storing it: 300 stores 255 and -5 stores 0.
        /// </summary>
        public int Brightness
        {
            get { return brightness; }
            set { brightness = System.Math.Min(255, System.Math.Max(0, value)); }
        }

        public int Contrast
        {
            get { return contrast; }
            set { contrast = System.Math.Min(255, System.Math.Max(0, value)); }
        }

        public int Saturation
        {
            get { return saturation; }
            set { saturation = System.Math.Min(255, System.Math.Max(0, value)); }
        }

        /// <summary>
        /// Clamped into 0..255 like Brightness, Contrast and Saturation.
        /// </summary>
        public int OptimalValue
        {
            get { return optimalValue; }
            set { optimalValue = System.Math.Min(255, System.Math.Max(0, value)); }
        }

        public Size FrameSize
        {
            get { return frameSize; }
            set { frameSize = value; }
        }
        #endregion

        #region Constructors
        public Camera() { }

        public Camera(string DevicePath)
        {
            devicePath = DevicePath;
        }
        #endregion

        #region Methods
        /// <summary>
        /// A null or empty path returns false without calling the device layer. This is the case
        /// for a Camera built with the parameterless constructor whose DevicePath was never set.
        /// </summary>
        public bool IsConnected()
        {
            if (string.IsNullOrEmpty(devicePath))
                return false;
            else
                return telmeren.Hardware.Webcam.VideoSourceControl.IsConnected(devicePath);
        }

        /// <summary>
        /// Static, so it lists device paths without needing a Camera instance.
        /// </summary>
        public static string[] ConnectedCameras()
        {
            return telmeren.Hardware.Webcam.VideoSourceControl.ListDevicesPaths();
        }

        #endregion
    }

    /// <summary>
    /// The base constructor stores the path first; the property setter then sets Rotate90FlipNone.
    /// </summary>
    public class CameraLeft : Camera
    {
        public CameraLeft(string devicePath) : base(devicePath)
        {
            RotateFlipType = RotateFlipType.Rotate90FlipNone;
        }
    }

    /// <summary>
    /// Same as CameraLeft except that the rotation is Rotate270FlipNone.
    /// </summary>
    public class CameraRight : Camera
    {
        public CameraRight(string devicePath) : base(devicePath)
        {
            RotateFlipType = RotateFlipType.Rotate270FlipNone;
        }

    }
}
