/*
 * Runs an external image-processing executable on a measurement's three edge images and
 * calibration file, then writes the returned body dimensions and edge polynomials back into the
 * measurement. Apply copies the inputs into a random subfolder of the configured working folder
 * and writes input.json with paths relative to that folder. ProcessExe then launches the
 * executable and waits for a results file; Apply reads it, deserializes it into LabviewCoreResult
 * and maps it onto the measurement. Failures in launching, reading or parsing are logged and
 * rethrown as MeasurementException, and an error reported inside the result raises
 * LabviewException.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using NLog;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using static telmeren.Ikelo.Core.LabviewProcessing.LabviewCoreResult;
using telmeren.Ikelo.Data;
using telmeren.Ikelo.Exceptions;

namespace telmeren.Ikelo.Core
{
    public class LabviewProcessing
    {
        private static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();
        private string workingDir;
        protected bool backlight;
        private telmeren.Ikelo.Data.Measurement m;
        /// <summary>
        /// Only checks that the executable file exists at PathExe; it does not start it.
        /// </summary>
        public static bool CheckStatus()
        {
            if (!File.Exists(PathExe))
            {
                return false;
            }
            return true;
        }
        public EdgePolyLine CoronalEdge { get; private set; }
        public EdgePolyLine SagittalEdge { get; private set; }

        public static Version Version
        {
            // Reads the file version of the executable on every access. Apply stores it in the
            // measurement's data file.
            get { return new Version(FileVersionInfo.GetVersionInfo(PathExe).FileVersion); }
        }

        public LabviewProcessing(telmeren.Ikelo.Data.Measurement measurement) {
            m = measurement;
        }
        public virtual telmeren.Ikelo.Data.Measurement Apply()
        {
            nLogger.Trace("Labview processing Apply");

            m.DataFile.LabviewVersion = Version.ToString();
            workingDir = Settings.Default.LabViewFolder;
            nLogger.Trace("Labview processing - WorkingDir: " + workingDir);
            // A random file name gives each run its own subfolder for its images and calibration
            // file.
            var tempFolder = Path.Combine(workingDir, Path.GetRandomFileName());
            nLogger.Trace("Labview processing - creating TempFolder: " + tempFolder);
            Directory.CreateDirectory(tempFolder);

            // save images to temp foler
            nLogger.Trace("Labview processing | save images to temp folder");
            string frontLeft = Path.Combine(tempFolder, "FrontLeft.bmp");
            string frontRight = Path.Combine(tempFolder, "FrontRight.bmp");
            string sideLeft = Path.Combine(tempFolder, "SideLeft.bmp");
            string calibration = Path.Combine(tempFolder, "calibration.cal");
            // Overwrites any file of the same name, so reruns into an existing folder do not fail
            // here.
            File.Copy(m.CalibrationFile, calibration, true);
            m.ImageFrontLeftEdge.Save(frontLeft);
            m.ImageFrontRightEdge.Save(frontRight);
            m.ImageSideLeftEdge.Save(sideLeft);

            // prepare input json for labview
            nLogger.Trace("Labview processing | prepare input.json for labview");
            // Paths are relative to the working folder, not to the temp folder. Result keeps its
            // default results.json, and Backlight is always sent as false.
            var input = new LabviewCoreInput
            {
                FrontLeft = Path.GetRelativePath(workingDir, frontLeft),
                FrontRight = Path.GetRelativePath(workingDir, frontRight),
                SideLeft = Path.GetRelativePath(workingDir, sideLeft),
                Calibration = Path.GetRelativePath(workingDir, calibration),
                Backlight = false
            };

            nLogger.Trace("Labview processing | save input.json to temp folder");
            // Written in the working folder itself, not the temp folder, so each run overwrites
            // the previous input.json.
            File.WriteAllText(Path.Combine(workingDir, "input.json"), JsonConvert.SerializeObject(input, Formatting.Indented));
            
            nLogger.Trace("Labview processing | call to labview image processing function");

            try
            {
                // The boolean result is ignored. When no results file appears, the read below
                // fails and raises MeasurementException instead.
                ProcessExe(input);
            }catch(Exception e)
            {
                nLogger.Error(e, "ERROR CALLING LABVIEW");
                throw new MeasurementException("Error processing Image - see logfile");
            }

            nLogger.Trace("Labview processing | call to labview image processing function finished");

            // A fixed half-second pause that adds to the one at the end of ProcessExe before the
            // file is read.
            Thread.Sleep(500);

            // load result
            var resultPath = Path.Combine(workingDir, input.Result);
            // Same location that ProcessExe deleted and then polled for.
            nLogger.Trace("Labview processing | read results from labview - path: {0}", resultPath);
            
            string resultFile;
            try
            {
                 resultFile = File.ReadAllText(resultPath);
            }catch(Exception e)
            {
                nLogger.Error(e, "ERROR READING RESULTS FILE FROM " + resultPath);
                throw new MeasurementException("Error processing Image - see logfile");
            }
            
            LabviewCoreResult result;
            try
            {
                result = JsonConvert.DeserializeObject<LabviewCoreResult>(resultFile);
            }catch(Exception e)
            {
                nLogger.Error(e, "ERROR PARSING LABVIEW RESULT " + resultFile);
                throw new MeasurementException("Error processing Image - see logfile");
            }

            // A non-null Error means the executable reported a failure; its ToString supplies
            // status, code and source for the message.
            if(result.Error != null)
            {
                throw new LabviewException($"Labview processing error: {result.Error}");
            }

            nLogger.Trace("Labview processing finished - delete temp folder");
            // Reached only when no earlier step threw, so after any error the temp folder and its
            // images stay on disk.
            Directory.Delete(tempFolder, true);

            // Each result point carries a width and a height, which are copied into the matching
            // body dimension fields.
            m.BodyDimensions.ShoulderWidth = result.Shoulder.Width;
            m.BodyDimensions.SternumWidth = result.Sternum.Width;
            m.BodyDimensions.WaistWidth = result.Waist.Width;
            m.BodyDimensions.ButtocksWidth = result.Buttocks.Width;
            m.BodyDimensions.HipWidth = result.Hip.Width;

            m.BodyDimensions.ShoulderHeight = result.Shoulder.Height;
            m.BodyDimensions.SternumHeight = result.Sternum.Height;
            m.BodyDimensions.WaistHeight = result.Waist.Height;
            m.BodyDimensions.ButtocksHeight = result.Buttocks.Height;
            m.BodyDimensions.HipHeight = result.Hip.Height;

            m.BodyDimensions.Kyphosis = result.Kyphosis;
            m.BodyDimensions.Lordosis = result.Lordosis;

            // Must run after the heights are assigned; Weight must already be set on
            // BodyDimensions. Example: shoulder height 1400, sternum height 1300 and weight 70
            // give (4.1162 + 84.538 + 79.932 + 5.214) × 10 ≈ 1738.0.
            m.BodyDimensions.Length = (4.1162 + 0.0603846 * m.BodyDimensions.ShoulderHeight + 0.0614865 * m.BodyDimensions.SternumHeight + 0.0744869 * m.BodyDimensions.Weight) * 10;


            // Polynom-Koeffizienten bestimmen
            this.CoronalEdge = new EdgePolyLine(result.PolyFront.Coefficients, result.PolyFront.Min, result.PolyFront.Max);
            // The front polynomial becomes the coronal edge and the side polynomial the sagittal
            // edge; both are also stored on the data file.
            this.SagittalEdge = new EdgePolyLine(result.PolySide.Coefficients, result.PolySide.Min, result.PolySide.Max);

            m.DataFile.CoronalEdge = CoronalEdge;
            m.DataFile.SagittalEdge = SagittalEdge;

            nLogger.Trace("Labview processing finished");
            return m;
        }

        /// <summary>
        /// Returns true when the results file exists after the wait. The process is always killed,
        /// whether or not it has finished.
        /// </summary>
        private bool ProcessExe(LabviewCoreInput input)
        {
            var pathResult = Path.GetFullPath(Path.Combine(workingDir, input.Result));
            // Removes results left by a previous run, so a stale file cannot end the wait early.
            // Deleting a missing file does nothing.
            File.Delete(pathResult);
            ProcessStartInfo start = new ProcessStartInfo();

            start.FileName = PathExe;
            start.CreateNoWindow = true;
            start.WindowStyle = ProcessWindowStyle.Minimized;

            using Process process = new Process();
            process.StartInfo = start;
            process.Start();
            var start_time = DateTime.Now;
            var max_wait = TimeSpan.FromSeconds(15);
            // Polls every 50 ms until the results file appears or 15 seconds have passed.
            while (!File.Exists(pathResult) && (DateTime.Now.Subtract(start_time) < max_wait))
            {
                Thread.Sleep(50);
            }
            // Waits another half second after the file appears, then closes the window and kills
            // the process together with its child processes.
            Thread.Sleep(500);
            process.CloseMainWindow();
            process.Kill(true);

            return File.Exists(pathResult);           
        }

        /// <summary>
        /// Resolved from the application's startup folder when the class is first used;
        /// CheckStatus, Version and ProcessExe all read it.
        /// </summary>
        public static string PathExe = Path.Combine(Application.StartupPath, "Labview", "ImageProcessing", "Ikelo.LabVIEW.ImageProcessing.exe");

        #region structs for labview execution
        /// <summary>
        /// Serialized with Newtonsoft.Json into input.json, using the property names as JSON keys.
        /// </summary>
        internal class LabviewCoreInput
        {
            public string FrontLeft { get; set; }
            public string FrontRight { get; set; }
            public string SideLeft { get; set; }
            public string Calibration { get; set; }
            public bool Backlight { get; set; }
            public string Result { get; set; } = "results.json";
        }

        /// <summary>
        /// Error stays null when the JSON has no error entry, which Apply treats as success.
        /// </summary>
        public class LabviewResult
        {
            public ErrorLabview Error { get; set; }

            public class ErrorLabview
            {
                public string status { get; set; }
                public string code { get; set; }
                public string source { get; set; }

                public override string ToString()
                {
                    return string.Format("status: {0}, code: {1}, source: {2}", status, code, source);
                }
            }
        }

        /// <summary>
        /// Deserialized from results.json. The nested Point and Polynome types map the JSON objects
        /// for each body landmark and edge polynomial.
        /// </summary>
        internal class LabviewCoreResult : LabviewResult
        {
            
            public Point Shoulder { get; set; }
            public Point Sternum { get; set; }
            public Point Waist { get; set; }
            public Point Buttocks { get; set; }
            public Point Hip { get; set; }
            public double Kyphosis { get; set; }
            public double Lordosis { get; set; }

            public Polynome PolyFront { get; set; }
            public Polynome PolySide { get; set; }

            /// <summary>
            /// Returns a new instance on every read, with every value, coefficient and range end
            /// set to 1.
            /// </summary>
            static internal LabviewCoreResult test
            {
                get
                {
                    return new LabviewCoreResult()
                    {
                        Shoulder = new Point() {  Height = 1, Width = 1 },
                        Sternum = new Point() { Height = 1, Width = 1 },
                        Waist = new Point() { Height = 1, Width = 1 },
                        Buttocks = new Point() { Height = 1, Width = 1 },
                        Hip = new Point() { Height = 1, Width = 1 },
                        Kyphosis = 1,
                        Lordosis = 1,
                        PolyFront = new Polynome() { Min = 1, Max = 1, Coefficients = new double[]{ 1,1,1} },
                        PolySide = new Polynome() { Min = 1, Max = 1, Coefficients = new double[] { 1, 1, 1 } }
                    };
                        
                        
                }
            }

            public class Point
            {
                public double Width { get; set; }
                public double Height { get; set; }
            }

            public class Polynome
            {
                public double Min { get; set; }
                public double Max { get; set; }
                public double[] Coefficients { get; set; }
            }
        }

        #endregion
    }

    public class LabviewException : Exception
    {
        public LabviewException() : base() { }
        public LabviewException(String message) : base(message) { }
    }
}
