// Plain stand-in for the maker's webcam control (telmeren.Hardware.Webcam), a device driver.
// The cameras are the image files (.bmp, .png, .jpg) in the folder named by STANDIN_CAMERAS; a
// camera's device path is its file name without extension. While the LabJack output named by
// STANDIN_CAMERA_RELAY is on, the relay cuts their power and no camera is listed.
using System.Drawing.Imaging;
using telmeren.Hardware.DAQ;

namespace telmeren.Hardware.Webcam
{
    public abstract class CameraPropertySet
    {
        public class Property
        {
            public enum Mode { Auto, Manual }

            public class Range
            {
                public int Min { get; set; }
                public int Max { get; set; }
                public int Default { get; set; }
            }

            public string Name { get; }
            public Mode PropertyMode { get; set; }
            public int Value { get; set; }
            public Range ValueRange { get; }

            public Property(string name, int min, int max, int defaultValue)
            {
                Name = name;
                ValueRange = new Range { Min = min, Max = max, Default = defaultValue };
                Reset();
            }

            public void Reset()
            {
                PropertyMode = Mode.Auto;
                Value = ValueRange.Default;
            }

            public override string ToString() => Name + ": " + Value + " (" + PropertyMode + ")";
        }

        protected abstract IEnumerable<Property> All { get; }

        public void Reset()
        {
            foreach (var p in All)
                p.Reset();
        }

        public override string ToString() => string.Join("\r\n", All);
    }

    public class CameraSettings : CameraPropertySet
    {
        public Property Exposure { get; } = new("Exposure", -13, -1, -6);
        public Property Focus { get; } = new("Focus", 0, 255, 0);

        protected override IEnumerable<Property> All => new[] { Exposure, Focus };
    }

    public class VideoProcessingSettings : CameraPropertySet
    {
        public Property Gain { get; } = new("Gain", 0, 255, 50);
        public Property WhiteBalance { get; } = new("WhiteBalance", 2800, 6500, 4000);
        public Property Contrast { get; } = new("Contrast", 0, 255, 32);
        public Property Saturation { get; } = new("Saturation", 0, 255, 32);
        public Property Brightness { get; } = new("Brightness", 0, 255, 128);

        protected override IEnumerable<Property> All => new[] { Gain, WhiteBalance, Contrast, Saturation, Brightness };
    }

    public class VideoSourceControl : Control
    {
        private static readonly string[] extensions = { ".bmp", ".png", ".jpg" };
        private string devicePath;

        public VideoSourceControl() { }

        public VideoSourceControl(string devicePath)
        {
            DevicePath = devicePath;
        }

        /// <summary>
        /// Binding a path looks the device up; DeviceNumber is -1 when it is not listed.
        /// </summary>
        public string DevicePath
        {
            get => devicePath;
            set
            {
                devicePath = value;
                DeviceNumber = Array.IndexOf(ListDevicesPaths(), value);
            }
        }

        public int DeviceNumber { get; set; } = -1;
        public Size FrameSize { get; set; } = new Size(640, 480);
        public RotateFlipType RotateFlip { get; set; }
        public bool Preview { get; set; }
        public bool IsRunning { get; private set; }
        public CameraSettings CameraSettings { get; } = new();
        public VideoProcessingSettings VideoProcessingSettings { get; } = new();

        public string Settings => "Device: " + DevicePath + "\r\nFrameSize: " + FrameSize + "\r\nRotateFlip: " + RotateFlip + "\r\n" + CameraSettings + "\r\n" + VideoProcessingSettings;

        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;

        /// <summary>
        /// The camera's image at FrameSize, RotateFlip applied, its brightness scaled by Gain / 50.
        /// </summary>
        public Bitmap CaptureImage()
        {
            if (!IsConnected(DevicePath))
                throw new InvalidOperationException("Camera " + DevicePath + " is not connected");
            var frame = new Bitmap(FrameSize.Width, FrameSize.Height);
            float gain = VideoProcessingSettings.Gain.Value / 50f;
            using (var source = new Bitmap(DeviceFile(DevicePath)))
            using (var g = Graphics.FromImage(frame))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix(new[]
                {
                    new[] { gain, 0f, 0f, 0f, 0f },
                    new[] { 0f, gain, 0f, 0f, 0f },
                    new[] { 0f, 0f, gain, 0f, 0f },
                    new[] { 0f, 0f, 0f, 1f, 0f },
                    new[] { 0f, 0f, 0f, 0f, 1f }
                }));
                g.DrawImage(source, new Rectangle(Point.Empty, FrameSize), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
            frame.RotateFlip(RotateFlip);
            return frame;
        }

        private static string[] DeviceFiles()
        {
            string folder = Environment.GetEnvironmentVariable("STANDIN_CAMERAS");
            int relay = LabjackU3.RelayOutput;
            if (folder == null || !Directory.Exists(folder) || (relay >= 0 && new LabjackU3().GetDigitalOutput(relay)))
                return new string[0];
            return Directory.GetFiles(folder).Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToArray();
        }

        private static string DeviceFile(string devicePath) => DeviceFiles().First(f => Path.GetFileNameWithoutExtension(f) == devicePath);

        public static string[] ListDevicesPaths() => DeviceFiles().Select(Path.GetFileNameWithoutExtension).ToArray();

        public static string[] ListDevices() => ListDevicesPaths();

        public static bool IsConnected(string devicePath) => ListDevicesPaths().Contains(devicePath);
    }
}
