/*
 * Tunes a webcam so that the mean grey level of a cropped window of its frames approaches a
 * target. Go switches exposure and gain to manual, sets exposure to its default and gain to 50,
 * and takes a first measurement. It throws if brightness and exposure both read zero. Otherwise
 * AutoExposure steps exposure by one per measurement until brightness is roughly near the target,
 * then hands over to AutoGain, which corrects gain in proportion to the remaining error. Each step
 * raises Updated, and Finished reports the final state. The step counters, the target and the
 * latest images are instance fields shared by these recursive calls, and Go resets them.
 */
using telmeren.Hardware.Webcam;
using NLog;
using System.Diagnostics;

namespace telmeren.Ikelo.Hardware
{
    /// <summary>
    /// Calibrate the camera automaticaly: look at visible light in the scale to set the parameters
    /// </summary>
    public class CameraAutoCalibration
    {
        #region Logging
        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Events & Delegates
        public delegate void Updated_EventHandler(object sender, CameraSettingEventArgs e);

        /// <summary>
        /// Value is the measured mean grey level. Image is the full captured frame, not the cropped
        /// grey copy.
        /// </summary>
        public class CameraSettingEventArgs : EventArgs
        {
            public int Exposure { get; private set; }
            public int Gain { get; private set; }
            public Bitmap Image { get; private set; }
            public int Value { get; private set; }

            public CameraSettingEventArgs(int value, int exp, int gain, Bitmap img)
            {
                Value = value;
                Exposure = exp;
                Gain = gain;
                Image = img;
            }
        }

        /// <summary>
        /// Raised after every exposure or gain step with the measurement taken after that step.
        /// </summary>
        public event Updated_EventHandler Updated;

        protected void OnUpdated(CameraSettingEventArgs e)
        {
            if (Updated != null)
            {
                Updated(this, e);
            }
        }

        public delegate void OnFinishedEventHandler(object sender, CameraSettingEventArgs e);

        /// <summary>
        /// Raised once, at the end of Go; it is not raised when Go throws.
        /// </summary>
        public event OnFinishedEventHandler Finished;
        private void OnFinished(CameraSettingEventArgs e)
        {
            if (Finished != null)
            {
                Finished(this, e);
            }
        }
        #endregion

        #region Properties
        VideoSourceControl webcam;
        /// <summary>
        /// Region of each captured frame that is cropped out before brightness is measured.
        /// </summary>
        Rectangle window;

        /// <summary>
        /// Milliseconds that getBrightness waits before each capture.
        /// </summary>
        private int sleep = 350;
        /// <summary>
        /// Target brightness set by Go.
        /// </summary>
        private int b_opt;
        /// <summary>
        /// The brightness of the last frame measured, the one Finished reports.
        /// </summary>
        private int b_last;

        /// <summary>
        /// Version read from LVUI2.dll; it decides which direction an exposure step moves the raw
        /// value.
        /// </summary>
        private System.Version logitechDriver;
        /// <summary>
        /// Step budgets reset by Go. They bound the recursion to at most 8 exposure steps and 20
        /// gain steps.
        /// </summary>
        private int count_exposure, count_gain;
        /// <summary>
        /// image is the last full capture, passed to the events. img is the grey crop, kept until
        /// the next measurement disposes it.
        /// </summary>
        private Bitmap image, img;
        #endregion

        /// <summary>
        /// Automatically calibrate webcam of camera
        /// </summary>
        /// <param name="webcam">Webcam</param>
        public CameraAutoCalibration(ref VideoSourceControl webcam, System.Drawing.Rectangle window)
        {
            // Only keeps references; no camera setting changes until Go is called.
            this.webcam = webcam;
            this.window = window;
            nLogger.Info("Camera AutoCalibration on camera {0}", webcam.DevicePath);
        }

        /// <summary>
        /// Adjust camera parameters
        /// </summary>
        /// <param name="optimalValue"></param>
        public void Go(int optimalValue)
        {
            nLogger.Info("Camera AutoCalibration starting");
            // Resetting the counters gives a repeated Go call its full step budget again.
            count_gain = 0;
            count_exposure = 0;
            b_opt = optimalValue;
            // Fallback version. It stays in effect when the DLL exists in neither folder, and the
            // catch restores it when reading the file version throws.
            logitechDriver = new System.Version(11, 5, 0, 1145);
            try
            {
                // system32 is checked first; sysWOW64 is checked only when the DLL is absent
                // there.
                if (System.IO.File.Exists("C:\\WINDOWS\\system32\\LVUI2.dll"))
                {
                    logitechDriver = new System.Version(FileVersionInfo.GetVersionInfo("C:\\WINDOWS\\system32\\LVUI2.dll").FileVersion);
                }
                else if (System.IO.File.Exists("C:\\WINDOWS\\sysWOW64\\LVUI2.dll"))
                {
                    logitechDriver = new System.Version(FileVersionInfo.GetVersionInfo("C:\\WINDOWS\\sysWOW64\\LVUI2.dll").FileVersion);
                }
            }
            catch
            {
                logitechDriver = new System.Version(11, 5, 0, 1145);
            }
            nLogger.Debug("> logitech driver " + logitechDriver.ToString());

            int b;

            try
            {
                #region set default to standard values
                // An error anywhere in this block is only logged, so calibration continues from
                // whatever values the camera already holds.
                webcam.CameraSettings.Exposure.PropertyMode = CameraSettings.Property.Mode.Manual;
                webcam.CameraSettings.Exposure.Value = webcam.CameraSettings.Exposure.ValueRange.Default;

                webcam.VideoProcessingSettings.Gain.PropertyMode = VideoProcessingSettings.Property.Mode.Manual;
                webcam.VideoProcessingSettings.Gain.Value = 50;

                // Together with getBrightness's own 350 ms wait, at least 1.35 s pass before the
                // first capture.
                System.Threading.Thread.Sleep(1000);
                #endregion
            }
            catch (Exception e)
            {
                nLogger.Error(e, "Error setting camera default values");
            }

            // If the measurement throws, b stays 0.
            b = b_last = 0;
            try
            {
                  b = getBrightness();
                  nLogger.Debug("==> exp start: " + webcam.CameraSettings.Exposure.Value + " - b: " + b + " [" + b_opt + "]");                
            }
            catch (Exception e)
            {
                nLogger.Error(e, "Error measuring brightness");
            }


            // A zero mean together with an exposure reading of 0 is treated as a camera that is
            // not responding. A failed first measurement also leaves b at 0, so it trips this test
            // whenever exposure reads 0.
            if (b == 0 && webcam.CameraSettings.Exposure.Value ==0)
            {
                nLogger.Error("Looks like camera {0} is not responding !", webcam.DevicePath);
                throw new CameraAutoCalibrationException(string.Format("Looks like camera {0} is not responding !", webcam.DevicePath));

            }
            // AutoExposure may pass control to AutoGain; when it returns, all adjustment steps are
            // done.
            AutoExposure(b);
            // b_last is the most recent measurement, whichever step took it.
            OnFinished(new CameraSettingEventArgs(b_last, webcam.CameraSettings.Exposure.Value,
                webcam.VideoProcessingSettings.Gain.Value, image));
        }

        #region adjusting exposore and gain
        /// <summary>
        /// Increase exposure by 1 point
        /// </summary>
        private void increaseExposure()
        {
            // When logitechDriver equals the fallback version, increasing exposure lowers the raw
            // value; any other version raises it. decreaseExposure mirrors this.
            if (logitechDriver == new System.Version(11, 5, 0, 1145))
            {
                webcam.CameraSettings.Exposure.Value = webcam.CameraSettings.Exposure.Value - 1;
            }
            else
            {
                webcam.CameraSettings.Exposure.Value = webcam.CameraSettings.Exposure.Value + 1;
            }
        }

        /// <summary>
        /// Decrease exposure by 1 point
        /// </summary>
        private void decreaseExposure()
        {
            if (logitechDriver == new System.Version(11, 5, 0, 1145))
            {
                webcam.CameraSettings.Exposure.Value = webcam.CameraSettings.Exposure.Value + 1;
            }
            else
            {
                webcam.CameraSettings.Exposure.Value = webcam.CameraSettings.Exposure.Value - 1;
            }

        }

        /// <summary>
        /// Recurses once per exposure step, carrying the brightness measured after that step.
        /// </summary>
        private void AutoExposure(int b_now)
        {
            count_exposure++;
            // The non-short-circuit | evaluates all three tests. Control passes to gain on the
            // ninth call, or once exposure sits at or beyond either end of its range.
            if (count_exposure > 8 | webcam.CameraSettings.Exposure.Value <= webcam.CameraSettings.Exposure.ValueRange.Min |
                webcam.CameraSettings.Exposure.Value >= webcam.CameraSettings.Exposure.ValueRange.Max)
            {
                AutoGain(b_now);
            }
            else
            {
                // With b_opt 110 the accepted band is 77..154. A reading of 60 falls below it, so
                // exposure is increased; a reading of 160 is above it, so exposure is decreased.
                if ((b_now >= (b_opt * 0.7)) & (b_now <= (b_opt * 1.4)))
                {
                    // Brightness close enough to target -> fine tune with gain
                    AutoGain(b_now);

                }
                else
                {
                    if (b_now < b_opt)
                    {
                        increaseExposure();
                    }
                    else
                    {
                        decreaseExposure();
                    }

                    // Each step is followed by a fresh measurement, which the recursive call then
                    // judges.
                    int b_new = getBrightness();

                    nLogger.Debug("> auto adjust EXPOSURE : exposure {0} / gain = {1} / target = {2} [ {3} ]", webcam.CameraSettings.Exposure.Value, webcam.VideoProcessingSettings.Gain.Value, b_new, b_opt);

                    OnUpdated(new CameraSettingEventArgs(b_new, webcam.CameraSettings.Exposure.Value, webcam.VideoProcessingSettings.Gain.Value, image));

                    AutoExposure(b_new);
                }
            }
        }

        /// <summary>
        /// Stops after 20 gain steps, when gain lies outside 20..120, or when brightness is within
        /// ±5% of the target. With b_opt 110 that band is 104.5..115.5.
        /// </summary>
        private void AutoGain(int b_now)
        {
            count_gain++;
            if (count_gain > 20 | webcam.VideoProcessingSettings.Gain.Value > 120 | webcam.VideoProcessingSettings.Gain.Value < 20)
            {
                nLogger.Debug("> auto adjust COMPLETE : exposure {0} / gain = {1} / target = {2} [ {3} ]", webcam.CameraSettings.Exposure.Value, webcam.VideoProcessingSettings.Gain.Value, b_now, b_opt);
            }
            else if ((b_now >= (b_opt * 0.95)) & (b_now <= (b_opt * 1.05)))
            {
                nLogger.Debug("> auto adjust COMPLETE : exposure {0} / gain = {1} / target = {2} [ {3} ]", webcam.CameraSettings.Exposure.Value, webcam.VideoProcessingSettings.Gain.Value, b_now, b_opt);
            }
            else
            {
                // Integer division truncates toward zero. With b_opt 110 and b_now 80, (110-80)/5
                // is 6, so gain rises by 6. Any difference from -4 to 4 yields no change.
                int new_g = (webcam.VideoProcessingSettings.Gain.Value) + ((b_opt - b_now) / 5);
                // An unchanged gain means no further progress is possible, so the method returns
                // without logging completion.
                if (new_g == webcam.VideoProcessingSettings.Gain.Value)
                {
                    return;
                }
                else
                {
                    // The new gain is written without clamping. If it leaves 20..120, the next
                    // call stops at the first test.
                    webcam.VideoProcessingSettings.Gain.Value = new_g;
                    int b_new = getBrightness();
                    OnUpdated(new CameraSettingEventArgs(b_new, webcam.CameraSettings.Exposure.Value, webcam.VideoProcessingSettings.Gain.Value, image));

                    nLogger.Debug("> auto adjust GAIN : exposure {0} / gain = {1} / target = {2} [ {3} ]", webcam.CameraSettings.Exposure.Value, webcam.VideoProcessingSettings.Gain.Value, b_new, b_opt);
                    AutoGain(b_new);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Waits sleep ms, captures a frame, crops it to window and converts it to grey with BT709
        /// weights. It then stores the truncated mean grey level in b_last, so Finished can report
        /// it, and returns that value.
        /// </summary>
        private int getBrightness()
        {
            System.Threading.Thread.Sleep(sleep);
            image = webcam.CaptureImage();
            // The cropped copy is released at once, the grey one at the next measurement.
            using Bitmap cropped = new AForge.Imaging.Filters.Crop(window).Apply(image);
            img?.Dispose();
            img = AForge.Imaging.Filters.Grayscale.CommonAlgorithms.BT709.Apply(cropped);

            AForge.Imaging.ImageStatistics stats = new AForge.Imaging.ImageStatistics(img);

            // The cast truncates, so a mean of 109.8 becomes 109.
            b_last = (int)stats.Gray.Mean;
            return b_last;
        }
        #endregion
    }

    /// <summary>
    /// Exception thrown when there is a problem with autocalibration
    /// </summary>
    public class CameraAutoCalibrationException : Exception
    {
        public CameraAutoCalibrationException(string message) : base(message)
        {
        }
    }
}
