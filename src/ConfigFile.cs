/*
 * Loads and saves the settings of a setup with left and right cameras, a weight scale, a relay
 * switch and image filters, kept as XML under a config element. On load, ParseInnerXml picks a
 * parser from the document's Version. Version 0 goes to a lenient parser. Version 1 goes to a
 * stricter one that turns many malformed values into ParseException. Any other number goes through
 * ParseInnerXml_v2 to the version 1 parser. Both parsers fill the public properties in a set
 * order, because later blocks read earlier results (license expiry, calibration date, relay
 * switch). Saving assigns Version = 1 and writes the properties back through UpdateElement.
 */
using telmeren.Ikelo.Core;
using telmeren.Ikelo.Exceptions;
using telmeren.Ikelo.Hardware;
using telmeren.IO;
using telmeren.WinForms;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace telmeren.Ikelo
{
    /// <summary>
    /// The attribute's Version = 1 is the same number SaveInnerXml assigns to Version before
    /// writing, and ParseInnerXml sends Version 1 to ParseInnerXml_v1.
    /// </summary>
    [VersionAttribute(Version = 1, AutoUpdate = false), System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class ConfigFile : telmeren.IO.XmlDocument
    {
        #region Fields

        /// <summary>
        /// Read from a MeasurementType element directly under the root in version 1 files, with
        /// Shirt when it is absent; an unknown name makes Enum.Parse throw out of the parse.
        /// </summary>
        public Core.MeasurementTypes MeasurementType { get; set; } = Core.MeasurementTypes.Shirt;

        /// <summary>
        /// Filled from the ProductID element and written back under that name.
        /// </summary>
        public int IkeloID { get; set; }

        /// <summary>
        /// Read only by the version 1 parser; a null value writes no SerialNumber element on save.
        /// </summary>
        public String SerialNumber { get; set; }


        /// <summary>
        /// Parsed with the Version(string) constructor from dotted numeric text; a missing element
        /// sets it to null, and a null value is not written.
        /// </summary>
        public Version ProgramVersion { get; set; }

        /// <summary>
        /// Both parsers read it with DateTime.Parse in the current culture, and SaveInnerXml writes
        /// it with ToShortDateString, which also follows the current culture.
        /// </summary>
        public DateTime ProductionDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Version 1 replaces a missing or empty value with the current machine's hardware ID from
        /// the licensing KeyHelper; the version 0 parser does not touch it.
        /// </summary>
        public string HardwareID { get; set; }

        /// <summary>
        /// Default nl-BE; the version 1 parser also falls back to nl-BE when the Language text is
        /// not a known culture name.
        /// </summary>
        public CultureInfo Language { get; set; } = new CultureInfo("nl-BE");

        public Boolean Offline { get; set; }

        /// <summary>
        /// Set only by the version 1 parser from a Debug element, where bool.Parse failures are not
        /// caught.
        /// </summary>
        public Boolean Debug { get; set; }

        public Boolean DebugImageProcessing { get; set; }

        /// <summary>
        /// True until a file says otherwise. Version 1 leaves it true when no Demo element exists,
        /// while version 0 turns a missing or unparsable element into false.
        /// </summary>
        public Boolean Demo { get; set; } = true;

        /// <summary>
        /// Stored under StartUpDate. Version 0 parses it in nl-BE, day before month, and version 1
        /// in the current culture.
        /// </summary>
        public DateTime LastStartUpDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Stored under ExpirationDate, and parsed before LicenseExpireDate because that property
        /// falls back to this value.
        /// </summary>
        public DateTime CalibrationExpireDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Only the version 1 parser reads it, with a second attempt through CalibrationPath when
        /// the CalibrationDate text is unparsable.
        /// </summary>
        public DateTime CalibrationDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Stored under LicenseExpires; when its text cannot be parsed, it takes the value of
        /// CalibrationExpireDate.
        /// </summary>
        public DateTime LicenseExpireDate { get; set; } = DateTime.Today;

        public string LicenseKey { get; set; }

        public Boolean OnScreenKeyboard { get; set; }

        /// <summary>
        /// Both mask paths keep these defaults when a version 1 file lacks either MaskLeft or
        /// MaskRight under ImageProcessing.
        /// </summary>
        public string MaskLeftPath { get; set; } = "MaskLeft.bmp";

        public string MaskRightPath { get; set; } = "MaskRight.bmp";

        /// <summary>
        /// Taken from the AutoReset attribute of the WeightScale element and written back there on
        /// save.
        /// </summary>
        public Boolean WeightScaleAutoReset { get; set; }

        /// <summary>
        /// Text of LabviewProcessing/Calibration; the version 1 parser also reads CalibrationDate
        /// from it when that element's own text cannot be parsed.
        /// </summary>
        public string CalibrationPath { get; set; }

        public ImagePropertiesLeft ImagePropertiesLeft { get; set; }

        public ImagePropertiesRight ImagePropertiesRight { get; set; }

        public WeightScale WeightScale { get; set; }

        /// <summary>
        /// Version 1 can build this from a RelaySwitch element, or from the ResetSwitch attribute
        /// on Cameras together with the scale's serial number.
        /// </summary>
        public RelaySwitch RelaySwitch { get; set; }

        public Hardware.rLeaf rLeaf { get; set; }

        /// <summary>
        /// Read from the Check attribute of CameraCalibration, and set to false when that element
        /// is missing or no reference image file can be found. Save writes the CameraCalibration
        /// block only while this is true.
        /// </summary>
        public Boolean PerformCameraCalibration { get; set; }

        /// <summary>
        /// Both references start as empty objects, so they are never null when calibration is off
        /// or the images are not found.
        /// </summary>
        public CameraCalibrationReference CameraCalibrationReferenceLeft { get; set; } = new CameraCalibrationReference();

        public CameraCalibrationReference CameraCalibrationReferenceRight { get; set; } = new CameraCalibrationReference();

        public CameraLeft CameraLeft { get; set; }

        public CameraRight CameraRight { get; set; }

        public CameraProperties CameraProperties { get; set; }

        /// <summary>
        /// Trace by default; a LogLevel element whose text NLog does not accept is logged and
        /// leaves the level as it was.
        /// </summary>
        public NLog.LogLevel LogLevel { get; set; } = NLog.LogLevel.Trace;

        #endregion Fields

        #region Constructors

        #region public ConfigFile ()

        /// <summary>
        /// Builds a config in memory without a file. The image property objects are created here
        /// because SaveInnerXml dereferences both when it writes the ImageProcessing block.
        /// </summary>
        public ConfigFile ()
        {
            MaskLeftPath = "MaskLeft.bmp";
            MaskRightPath = "MaskRight.bmp";
            ImagePropertiesLeft = new ImagePropertiesLeft();
            ImagePropertiesRight = new ImagePropertiesRight();
        }

        #endregion public ConfigFile ()

        #region public ConfigFile (string fileName)

        /// <summary>
        /// Hands the file name to the base document. The property defaults already hold, because C#
        /// runs property initializers before the base constructor call.
        /// </summary>
        public ConfigFile (string fileName)
            : base(fileName)
        {
        }

        #endregion public ConfigFile (string fileName)

        #region public ConfigFile(Stream stream)

        /// <summary>
        /// Same as the file constructor, but the base document reads from the given stream.
        /// </summary>
        public ConfigFile(Stream stream)
            : base(stream)
        {
        }

        #endregion public ConfigFile(Stream stream)

        #endregion Constructors
        #region Methods

        #region private double ParsePropertieValue(XElement x, string prop, double min, double max, double defaultValue)

        /// <summary>
        /// Reads child prop of x as a double and checks it against an inclusive range. With min 0,
        /// max 1.0 and default 0.05, the text 1.5 logs a warning and returns 0.05, while 0 and 1.0
        /// pass unchanged. A missing element throws NullReferenceException and bad text throws
        /// FormatException. Neither is caught, so the filter block that called it stops the whole
        /// parse.
        /// </summary>
        private double ParsePropertieValue(XElement x, string prop, double min, double max, double defaultValue)
        {
            // double.Parse uses the current culture, so the decimal separator in the file must
            // match the one ToString used when SaveInnerXml wrote it.
            var v = double.Parse(x.Element(prop).Value);
            if (v > max || v < min)
            {
                nLogger.Warn("Value {0} out of range > setting to default {1}", prop, defaultValue);
                return defaultValue;
            }
            return v;
        }

        #endregion private double ParsePropertieValue(XElement x, string prop, double min, double max, double defaultValue)

        #region protected override void ParseInnerXml(XDocument xDoc)

        /// <summary>
        /// Version 0 and 1 have their own parsers, and 2 or any other number, negative ones
        /// included, falls to the default branch and ParseInnerXml_v2.
        /// </summary>
        protected override void ParseInnerXml(XDocument xDoc)
        {
            switch (Version)
            {
                case 0:
                    ParseInnerXml_v0(xDoc);
                    break;
                case 1:
                    ParseInnerXml_v1(xDoc);
                    break;
                case 2:
                default:
                    ParseInnerXml_v2(xDoc);
                    break;
            }
        }

        #endregion protected override void ParseInnerXml(XDocument xDoc)
        #region protected virtual void ParseInnerXml_v0(XDocument xDoc)

        /// <summary>
        /// Lenient parser for version 0 files. Most blocks catch their own errors and keep a value
        /// or set a default. The two filter blocks, the weight scale's serial number and channel,
        /// and a failing right camera end the parse with an exception.
        /// </summary>
        protected virtual void ParseInnerXml_v0(XDocument xDoc)
        {
            XElement element;

            #region Product Code

            try
            {
                // A missing element or non-numeric text is only logged, and IkeloID keeps its
                // current value.
                IkeloID = int.Parse(xDoc.Element("config").Element("ProductID").Value);
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Could not find ProductID in config file");
            }

            #endregion Product Code

            #region Production Date

            try
            {
                ProductionDate = System.DateTime.Parse(xDoc.Element("config").Element("ProductionDate").Value);
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Could not find ProductionDate in config file");
            }

            #endregion Production Date

            #region Language

            try
            {
                // An unknown culture name is logged and Language stays as it was, unlike version
                // 1, which resets it to nl-BE.
                Language = new CultureInfo(xDoc.Element("config").Element("Language").Value);
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Could not find ProductionDate in config file");
            }

            #endregion Language

            #region Offline

            try
            {
                // Any failure here, including a missing Offline element, sets false.
                Offline = bool.Parse(xDoc.Element("config").Element("Offline").Value);
            }
            catch
            {
                Offline = false;
            }

            #endregion Offline

            #region Demo

            try
            {
                Demo = bool.Parse(xDoc.Element("config").Element("Demo").Value);
            }
            catch
            {
                Demo = false;
            }

            #endregion Demo

            #region StartupDate

            try
            {
                // Parsed with nl-BE, so the day comes before the month in the stored text; any
                // failure resets the value to today.
                LastStartUpDate = DateTime.Parse(xDoc.Element("config").Element("StartUpDate").Value, CultureInfo.CreateSpecificCulture("nl-BE"));
            }
            catch
            {
                LastStartUpDate = DateTime.Today;
            }

            #endregion StartupDate

            #region Calibration Expire Date

            try
            {
                // On failure, calibration expires one month from today. AddMonths clamps to the
                // last valid day, so a read on the 31st before a 30-day month gives the 30th.
                CalibrationExpireDate = DateTime.Parse(xDoc.Element("config").Element("ExpirationDate").Value, CultureInfo.CreateSpecificCulture("nl-BE"));
            }
            catch
            {
                CalibrationExpireDate = DateTime.Today.AddMonths(1);
            }

            #endregion Calibration Expire Date

            #region License Expire Date

            try
            {
                // Has to come after the ExpirationDate block, because the catch copies
                // CalibrationExpireDate.
                LicenseExpireDate = DateTime.Parse(xDoc.Element("config").Element("LicenseExpires").Value, CultureInfo.CreateSpecificCulture("nl-BE"));
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Configfile: LicenseExpireDate not set -> setting to CalibrationExpireDate");
                LicenseExpireDate = CalibrationExpireDate; // default setting at calibration expire date
            }

            #endregion License Expire Date

            #region License Key

            try
            {
                LicenseKey = xDoc.Element("config").Element("LicenseKey").Value;
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Could not find LicenseKey in config file");
            }

            #endregion License Key

            #region Calibration Path

            try
            {
                // A missing LabviewProcessing or Calibration element throws on the chained calls;
                // it is logged and leaves CalibrationPath unchanged.
                CalibrationPath = xDoc.Element("config").Element("LabviewProcessing").Element("Calibration").Value;
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "No CalibrationFile indicated");
            }

            #endregion Calibration Path

            #region Mask right and left

            try
            {
                // MaskLeftPath is assigned before MaskRight is read, so a missing MaskRight leaves
                // the new left path paired with the old right path.
                MaskLeftPath = xDoc.Element("config").Element("ImageProcessing").Element("MaskLeft").Value;
                MaskRightPath = xDoc.Element("config").Element("ImageProcessing").Element("MaskRight").Value;
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "No MaskLeft indicated");
            }

            #endregion Mask

            #region Camera Calibration

            // The flag, and both references when it is set, come from the CameraCalibration
            // element; without that element, calibration is off.
            element = xDoc.Element("config").Element("CameraCalibration");
            if (element != null)
            {
                try
                {
                    // Without a Check attribute the flag keeps its current value, which is false
                    // on a new object.
                    if (element.Attribute("Check") != null)
                    {
                        PerformCameraCalibration = bool.Parse(element.Attribute("Check").Value);
                    }

                    if (PerformCameraCalibration == true)
                    {
                        string reference = element.Element("Left").Element("Reference").Value;

                        // Lookup order for the reference image: the text as given, then the same
                        // text under the config file's folder, then LogoLeft.bmp in that folder.
                        // Each step runs only if the previous path does not exist.
                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + reference;
                        }
                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + "LogoLeft.bmp";
                        }

                        // No candidate exists, so FileNotFoundException goes to the catch below,
                        // which turns calibration off instead of failing the load.
                        if (File.Exists(reference) == false)
                        {
                            throw new FileNotFoundException("Camera Calibration - Reference Object not indicated");
                        }
                        // Center is stored as X;Y, so 120;85 gives Point(120, 85); fewer than two
                        // parts throws IndexOutOfRangeException, which the general catch logs.
                        String[] splitText = element.Element("Left").Element("Center").Value.Split(';');
                        // The left reference is set before the right one is looked up, so a
                        // failure on the right side leaves the new left reference in place.
                        CameraCalibrationReferenceLeft = new CameraCalibrationReference(reference, new Point(int.Parse(splitText[0]), int.Parse(splitText[1])));

                        reference = element.Element("Right").Element("Reference").Value;

                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + reference;
                        }
                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + "LogoRight.bmp";
                        }

                        if (File.Exists(reference) == false)
                        {
                            throw new FileNotFoundException("Camera Calibration - Reference Object not indicated");
                        }
                        splitText = element.Element("Right").Element("Center").Value.Split(';');
                        CameraCalibrationReferenceRight = new CameraCalibrationReference(reference, new Point(int.Parse(splitText[0]), int.Parse(splitText[1])));
                    }
                }
                catch (FileNotFoundException)
                {
                    PerformCameraCalibration = false;
                }
                catch (Exception exc)
                {
                    // Other errors are only logged here, so PerformCameraCalibration can stay true
                    // while only the left reference was updated.
                    nLogger.Warn(exc, "Camera Calibration");
                }
            }
            else
            {
                PerformCameraCalibration = false;
            }

            #endregion Camera Calibration

            #region Filter Left

            // The filter blocks have no try. A missing FilterLeft or child element, or bad number
            // text, ends the whole parse with an exception.
            ImagePropertiesLeft = new ImagePropertiesLeft();
            element = xDoc.Element("config").Element("ImageProcessing").Element("FilterLeft");

            ImagePropertiesLeft.Width = int.Parse(element.Element("Width").Value);
            ImagePropertiesLeft.Height = int.Parse(element.Element("Height").Value);

            // Same X;Y layout that SaveInnerXml writes for CenterPoint; a missing separator throws
            // IndexOutOfRangeException.
            String[] centerPoint = element.Element("CenterPoint").Value.Split(';');
            ImagePropertiesLeft.Center = new Point(int.Parse(centerPoint[0]), int.Parse(centerPoint[1]));

            // Hue factors accept 0 to 100 and reset to 6. Lum and sat factors accept 0 to 1.0 and
            // reset to their own defaults when out of range.
            ImagePropertiesLeft.FactorHueMin = ParsePropertieValue(element, "FactorHueMin", 0, 100, 6);
            ImagePropertiesLeft.FactorHueMax = ParsePropertieValue(element, "FactorHueMax", 0, 100, 6);
            ImagePropertiesLeft.FactorLumMin = ParsePropertieValue(element, "FactorLumMin", 0, 1.0, 0.05);
            ImagePropertiesLeft.FactorLumMax = ParsePropertieValue(element, "FactorLumMax", 0, 1.0, 1.0);
            ImagePropertiesLeft.FactorSatMin = ParsePropertieValue(element, "FactorSatMin", 0, 1.0, 0.0);
            ImagePropertiesLeft.FactorSatMax = ParsePropertieValue(element, "FactorSatMax", 0, 1.0, 1.0);

            // byte.Parse accepts only 0 to 255, so text such as 256 throws OverflowException out
            // of the parse.
            ImagePropertiesLeft.BinaryThresholdMin = byte.Parse(element.Element("BinaryThresholdMin").Value);
            ImagePropertiesLeft.BinaryMedianSize = byte.Parse(element.Element("BinaryMedianSize").Value);

            #endregion Filter Left

            #region Filter Right

            // Same layout, ranges and failure behaviour as the left filter.
            ImagePropertiesRight = new ImagePropertiesRight();
            element = xDoc.Element("config").Element("ImageProcessing").Element("FilterRight");

            ImagePropertiesRight.Width = int.Parse(element.Element("Width").Value);
            ImagePropertiesRight.Height = int.Parse(element.Element("Height").Value);

            centerPoint = element.Element("CenterPoint").Value.Split(';');
            ImagePropertiesRight.Center = new Point(int.Parse(centerPoint[0]), int.Parse(centerPoint[1]));

            ImagePropertiesRight.FactorHueMin = ParsePropertieValue(element, "FactorHueMin", 0, 100, 6);
            ImagePropertiesRight.FactorHueMax = ParsePropertieValue(element, "FactorHueMax", 0, 100, 6);
            ImagePropertiesRight.FactorLumMin = ParsePropertieValue(element, "FactorLumMin", 0, 1.0, 0.05);
            ImagePropertiesRight.FactorLumMax = ParsePropertieValue(element, "FactorLumMax", 0, 1.0, 1.0);
            ImagePropertiesRight.FactorSatMin = ParsePropertieValue(element, "FactorSatMin", 0, 1.0, 0.0);
            ImagePropertiesRight.FactorSatMax = ParsePropertieValue(element, "FactorSatMax", 0, 1.0, 1.0);

            ImagePropertiesRight.BinaryThresholdMin = byte.Parse(element.Element("BinaryThresholdMin").Value);
            ImagePropertiesRight.BinaryMedianSize = byte.Parse(element.Element("BinaryMedianSize").Value);

            #endregion Filter Right

            #region Weight Scale
            // Serial number and channel are parsed outside the try, so a missing WeightScale
            // element or bad numbers stop the parse; only Gain and Offset failures reach the
            // catch.
            XElement wsXml = xDoc.Element("config").Element("WeightScale");
            int weightScaleSerialNumber = int.Parse(wsXml.Element("SerialNumber").Value);
            byte weightScaleChannel = byte.Parse(wsXml.Element("Channel").Value);

            try
            {
                WeightScale = new WeightScale(weightScaleSerialNumber, weightScaleChannel)
                {
                    Gain = double.Parse(wsXml.Element("Calibration").Element("Gain").Value),
                    Offset = double.Parse(wsXml.Element("Calibration").Element("Offset").Value)
                };
            }
            catch
            {
                // A missing or bad Gain or Offset drops the whole scale instead of keeping one
                // without calibration.
                WeightScale = null;
            }
            #endregion WeightScale

            #region Relay Switch

            try
            {
                // The relay channel comes from the ResetSwitch attribute on Cameras and the serial
                // number from the WeightScale element; any failure uses the parameterless
                // RelaySwitch.
                int relaySwitchChannel = int.Parse(xDoc.Element("config").Element("Cameras").Attribute("ResetSwitch").Value);
                int weightSerialNumber = int.Parse(xDoc.Element("config").Element("WeightScale").Element("SerialNumber").Value);
                RelaySwitch = new RelaySwitch(weightSerialNumber, relaySwitchChannel);
            }
            catch
            {
                RelaySwitch = new RelaySwitch();
            }
            #endregion Relay Switch

            #region camera left

            try
            {
                element = xDoc.Element("config").Element("Cameras");

                // The stored device path has each double underscore replaced by an ampersand, so
                // a__b becomes a&b.
                CameraLeft = new CameraLeft(element.Element("Left").Value.Replace("__", "&"));

                // Auto-brightness, brightness, contrast and saturation are shared attributes on
                // Cameras. The same values go to both cameras, and each is optional in version 0.
                if (element.Attribute("AutoBrightness") != null)
                {
                    CameraLeft.AutoCalibrate = bool.Parse(element.Attribute("AutoBrightness").Value);
                }

                if (element.Attribute("Brightness") != null)
                {
                    CameraLeft.Brightness = int.Parse(element.Attribute("Brightness").Value);
                }

                if (element.Attribute("Contrast") != null)
                {
                    CameraLeft.Contrast = int.Parse(element.Attribute("Contrast").Value);
                }

                if (element.Attribute("Saturation") != null)
                {
                    CameraLeft.Saturation = int.Parse(element.Attribute("Saturation").Value);
                }

                if (element.Element("Left").Attribute("OptimalBrightness") != null)
                {
                    CameraLeft.OptimalValue = int.Parse(element.Element("Left").Attribute("OptimalBrightness").Value);
                }

                // Version 0 has no RotateFlipType attribute, so the left camera always turns 90
                // degrees and the right one 270.
                CameraLeft.RotateFlipType = RotateFlipType.Rotate90FlipNone;
            }
            catch (Exception exc)
            {
                // A left camera failure is only logged and leaves CameraLeft as it was, whereas
                // the right camera block rethrows.
                nLogger.Warn(exc, "Could not load CameraLeft from Config File");
            }

            #endregion camera left

            #region Camera Right

            try
            {
                element = xDoc.Element("config").Element("Cameras");

                CameraRight = new CameraRight(element.Element("Right").Value.Replace("__", "&"));

                if (element.Attribute("AutoBrightness") != null)
                {
                    CameraRight.AutoCalibrate = bool.Parse(element.Attribute("AutoBrightness").Value);
                }

                if (element.Attribute("Brightness") != null)
                {
                    CameraRight.Brightness = int.Parse(element.Attribute("Brightness").Value);
                }

                if (element.Attribute("Contrast") != null)
                {
                    CameraRight.Contrast = int.Parse(element.Attribute("Contrast").Value);
                }

                if (element.Attribute("Saturation") != null)
                {
                    CameraRight.Saturation = int.Parse(element.Attribute("Saturation").Value);
                }

                if (element.Element("Right").Attribute("OptimalBrightness") != null)
                {
                    CameraRight.OptimalValue = int.Parse(element.Element("Right").Attribute("OptimalBrightness").Value);
                }

                CameraRight.RotateFlipType = RotateFlipType.Rotate270FlipNone;
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Could not load CameraRight from Config File");
                // Rethrows with the cause attached, so the load fails when the right camera cannot
                // be built.
                throw new Exception("Could not load CameraRight from Config File", exc);
            }

            #endregion Camera Right

            #region LogLevel

            element = xDoc.Element("config").Element("LogLevel");
            if (element != null)
            {
                try
                {
                    // LogLevel.FromString accepts NLog level names such as Info or Debug; other
                    // text throws and is logged.
                    LogLevel = NLog.LogLevel.FromString(element.Value);
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "Could not parse LogLevel from Config File");
                }
            }
           
            #endregion

        }

        #endregion protected virtual void ParseInnerXml_v0(XDocument xDoc)

        #region protected virtual void ParseInnerXml_v1(XDocument xDoc)

        /// <summary>
        /// Stricter parser for version 1 files, also reached through ParseInnerXml_v2. Most
        /// elements are optional and set their property only when present, but several present
        /// values that cannot be parsed raise ParseException. The blocks run in a set order because
        /// some read results of earlier ones.
        /// </summary>
        protected virtual void ParseInnerXml_v1(XDocument xDoc)
        {
            #region SerialNumber

            var element = xDoc.Element("config").Element("SerialNumber");

            if (element != null)
            {
                SerialNumber = element.Value;
            }
            #endregion SerialNumber
            #region Product Code

            // A ProductID that is present but not numeric aborts the load with ParseException; a
            // missing one leaves IkeloID unchanged.
            if (xDoc.Element("config").Element("ProductID") != null)
            {
                try
                {
                    IkeloID = int.Parse(xDoc.Element("config").Element("ProductID").Value);
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "could not find product ID");
                    throw new ParseException("Could not find ProductID in config file");
                }
            }

            // Looked up on xDoc.Root, so it is found under the root element whatever that element
            // is named.
            element = xDoc.Root.Element("ProgramVersion");

            if (element != null)
            {
                // Version(string) throws for text that is not two to four dot-separated numbers,
                // and nothing here catches it.
                ProgramVersion = new Version(element.Value);
            }
            else
            {
                ProgramVersion = null;
            }

            #endregion Product Code

            #region Production Date

            if (xDoc.Element("config").Element("ProductionDate") != null)
            {
                try
                {
                    ProductionDate = System.DateTime.Parse(xDoc.Element("config").Element("ProductionDate").Value);
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "could not find production date");
                    throw new ParseException("Could not find ProductionDate in config file");
                }
            }

            element = xDoc.Root.Element("MeasurementType");

            if (element != null)
            {
                // Enum.Parse without the ignore-case flag is case-sensitive and throws for an
                // unknown name, which ends the parse.
                MeasurementType = (Core.MeasurementTypes)Enum.Parse(typeof(Core.MeasurementTypes), element.Value);
            }
            else
            {
                MeasurementType = Core.MeasurementTypes.Shirt;
            }
            

            #endregion Production Date

            #region Hardware ID

            // A missing HardwareID element throws on .Value and is caught; the finally below also
            // covers an element that exists but is empty.
            try
            {
                HardwareID = xDoc.Element("config").Element("HardwareID").Value;
            }
            catch (Exception exc)
            {
                HardwareID = SoftActivate.Licensing.KeyHelper.GetCurrentHardwareId();
                nLogger.Warn(exc, "Hardware ID not specified > setting to current hardware ID");
            }
            finally
            {
                // Runs after either the try or the catch, so an empty string from either one is
                // replaced by the current hardware ID.
                if (HardwareID == "")
                {
                    HardwareID = SoftActivate.Licensing.KeyHelper.GetCurrentHardwareId();
                }
            }

            #endregion Hardware ID

            #region Language

            try
            {
                // An unknown culture name throws CultureNotFoundException, and the catch resets
                // Language to nl-BE.
                Language = new CultureInfo(xDoc.Element("config").Element("Language").Value);
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "Could not find ProductionDate in config file -> setting to default (NL)");
                Language = new CultureInfo("nl-BE");
            }

            #endregion Language

            #region Offline

            // Unlike version 0, a missing element leaves Offline unchanged; only present text that
            // cannot be parsed sets false.
            if (xDoc.Element("config").Element("Offline") != null)
            {
                try
                {
                    Offline = bool.Parse(xDoc.Element("config").Element("Offline").Value);
                }
                catch
                {
                    Offline = false;
                }
            }

            #endregion Offline

            #region Demo

            if (xDoc.Element("config").Element("Demo") != null)
            {
                try
                {
                    Demo = bool.Parse(xDoc.Element("config").Element("Demo").Value);
                }
                catch
                {
                    Demo = false;
                }
            }

            #endregion Demo

            #region DebugImageProcessing

            if (xDoc.Element("config").Element("DebugImageProcessing") != null)
            {
                try
                {
                    DebugImageProcessing = bool.Parse(xDoc.Element("config").Element("DebugImageProcessing").Value);
                }
                catch
                {
                    DebugImageProcessing = false;
                }
            }

            #endregion DebugImageProcessing

            #region StartupDate

            if (xDoc.Element("config").Element("StartUpDate") != null)
            {
                try
                {
                    // Parsed in the current culture, so it reads back the ToShortDateString text
                    // from SaveInnerXml when both run under the same culture.
                    LastStartUpDate = DateTime.Parse(xDoc.Element("config").Element("StartUpDate").Value);
                }
                catch
                {
                    LastStartUpDate = DateTime.Today;
                }
            }

            #endregion StartupDate

            #region Calibradtion Expire Date

            // Only present text is parsed; text that cannot be parsed sets the expiry to one month
            // from today.
            if (xDoc.Element("config").Element("ExpirationDate") != null)
            {
                try
                {
                    CalibrationExpireDate = DateTime.Parse(xDoc.Element("config").Element("ExpirationDate").Value);
                }
                catch
                {
                    CalibrationExpireDate = DateTime.Today.AddMonths(1);
                }
            }

            #endregion Calibration Expire Date

            #region License Expire Date

            // Must follow the ExpirationDate block, because text that cannot be parsed copies
            // CalibrationExpireDate; a missing element keeps the current value.
            if (xDoc.Element("config").Element("LicenseExpires") != null)
            {
                try
                {
                    LicenseExpireDate = DateTime.Parse(xDoc.Element("config").Element("LicenseExpires").Value);
                }
                catch
                {
                    LicenseExpireDate = CalibrationExpireDate;  // default setting -> expire at calibration expire date
                }
            }

            #endregion License Expire Date

            #region License Key

            if (xDoc.Element("config").Element("ProductID") != null)
            {
                try
                {
                    // A missing LicenseKey element throws on .Value; that is only logged and
                    // LicenseKey keeps its value.
                    LicenseKey = xDoc.Element("config").Element("LicenseKey").Value;
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "Could not find LicenseKey in config file");
                }
            }

            #endregion License Key

            #region Calibration Path

            // Both LabviewProcessing and its Calibration child must exist; otherwise
            // CalibrationPath keeps its value.
            if (xDoc.Element("config").Element("LabviewProcessing") != null && xDoc.Element("config").Element("LabviewProcessing").Element("Calibration") != null)
            {
                try
                {
                    CalibrationPath = xDoc.Element("config").Element("LabviewProcessing").Element("Calibration").Value;
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "no calibration file found");
                    throw new ParseException("No CalibrationFile indicated");
                }
            }

            #endregion Calibration Path

            #region Calibration Date

            // Comes after the Calibration Path block because its fallback reads CalibrationPath; a
            // missing CalibrationDate element leaves the date unchanged.
            if (xDoc.Element("config").Element("CalibrationDate") != null)
            {
                try
                {
                    CalibrationDate = DateTime.Parse(xDoc.Element("config").Element("CalibrationDate").Value);
                }
                catch
                {
                    // The catch runs when CalibrationDate is present but unparsable; the date is
                    // then read from CalibrationPath as yyyyMMdd starting at index 10, so
                    // "Calibrate_20230415.xml" style paths with ten leading characters give
                    // 2023-04-15. Without such a path the date keeps its default.
                    try
                    {
                        CalibrationDate = new DateTime(int.Parse(CalibrationPath.Substring(10, 4)), int.Parse(CalibrationPath.Substring(14, 2)), int.Parse(CalibrationPath.Substring(16, 2)));
                    }
                    catch (Exception exc)
                    {
                        nLogger.Warn(exc, "no calibration date in " + CalibrationPath);
                    }
                }
            }

            #endregion Calibration Date

            #region Mask

            // The masks are read only when ImageProcessing holds both MaskLeft and MaskRight, so
            // the two paths always change together here.
            if (xDoc.Element("config").Element("ImageProcessing") != null && xDoc.Element("config").Element("ImageProcessing").Element("MaskLeft") != null && xDoc.Element("config").Element("ImageProcessing").Element("MaskRight") != null)
            {
                try
                {
                    MaskLeftPath = xDoc.Element("config").Element("ImageProcessing").Element("MaskLeft").Value;
                    MaskRightPath = xDoc.Element("config").Element("ImageProcessing").Element("MaskRight").Value;
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "No Mask Left found");
                    throw new ParseException("No MaskLeft indicated");
                }
            }

            #endregion Mask

            #region OnScreen Keyboard

            element = xDoc.Element("config").Element("OnScreenKeyboard");

            if (element != null)
            {
                // bool.Parse accepts True or False in any letter case; other text throws
                // FormatException out of the parse.
                OnScreenKeyboard = bool.Parse(element.Value);
            }
            else
            {
                OnScreenKeyboard = false;
            }

            #endregion OnScreeKeyboard

            #region Camera Calibration

            // Same flag and reference lookup as version 0, but errors other than a missing file
            // now abort the load with ParseException.
            element = xDoc.Element("config").Element("CameraCalibration");
            if (element != null)
            {
                try
                {
                    if (element.Attribute("Check") != null)
                    {
                        PerformCameraCalibration = bool.Parse(element.Attribute("Check").Value);
                    }

                    if (PerformCameraCalibration == true)
                    {
                        string reference = element.Element("Left").Element("Reference").Value;

                        // Same three-step lookup as the left side: the text as given, then under
                        // the config file's folder, then LogoLeft.bmp there.
                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + reference;
                        }
                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + "LogoLeft.bmp";
                        }

                        if (File.Exists(reference) == false)
                        {
                            throw new FileNotFoundException("Camera Calibration - Reference Object not indicated");
                        }
                        // Center text X;Y is split on the semicolon; a missing Center element or
                        // bad coordinates reach the general catch below.
                        String[] splitText = element.Element("Left").Element("Center").Value.Split(';');
                        CameraCalibrationReferenceLeft = new CameraCalibrationReference(reference, new Point(int.Parse(splitText[0]), int.Parse(splitText[1])));

                        reference = element.Element("Right").Element("Reference").Value;

                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + reference;
                        }

                        if (File.Exists(reference) == false)
                        {
                            // try instead to set the path realted to the ikelo info
                            reference = new FileInfo(this.FileName).DirectoryName + @"\" + "LogoRight.bmp";
                        }

                        if (File.Exists(reference) == false)
                        {
                            throw new FileNotFoundException("Camera Calibration - Reference Object not indicated");
                        }
                        splitText = element.Element("Right").Element("Center").Value.Split(';');
                        CameraCalibrationReferenceRight = new CameraCalibrationReference(reference, new Point(int.Parse(splitText[0]), int.Parse(splitText[1])));
                    }
                }
                catch (FileNotFoundException)
                {
                    // A missing reference image turns calibration off without logging, and the
                    // load goes on.
                    PerformCameraCalibration = false;
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "could not find camera calibration file");
                    // Any other error, such as a missing Left or Right element, becomes
                    // ParseException and stops the load.
                    throw new ParseException("Camera Calibration");
                }
            }
            else
            {
                PerformCameraCalibration = false;
            }

            #endregion Camera Calibration

            #region Filter Left

            // The filter blocks are required in every version 1 file: there is no guard or catch,
            // so a missing FilterLeft ends the parse.
            ImagePropertiesLeft = new ImagePropertiesLeft();
            element = xDoc.Element("config").Element("ImageProcessing").Element("FilterLeft");

            ImagePropertiesLeft.Width = int.Parse(element.Element("Width").Value);
            ImagePropertiesLeft.Height = int.Parse(element.Element("Height").Value);

            String[] centerPoint = element.Element("CenterPoint").Value.Split(';');
            ImagePropertiesLeft.Center = new Point(int.Parse(centerPoint[0]), int.Parse(centerPoint[1]));

            // Out-of-range factors fall back to their defaults; a FactorHueMax of 150, for
            // example, logs a warning and becomes 6.
            ImagePropertiesLeft.FactorHueMin = ParsePropertieValue(element, "FactorHueMin", 0, 100, 6);
            ImagePropertiesLeft.FactorHueMax = ParsePropertieValue(element, "FactorHueMax", 0, 100, 6);
            ImagePropertiesLeft.FactorLumMin = ParsePropertieValue(element, "FactorLumMin", 0, 1.0, 0.05);
            ImagePropertiesLeft.FactorLumMax = ParsePropertieValue(element, "FactorLumMax", 0, 1.0, 1.0);
            ImagePropertiesLeft.FactorSatMin = ParsePropertieValue(element, "FactorSatMin", 0, 1.0, 0.0);
            ImagePropertiesLeft.FactorSatMax = ParsePropertieValue(element, "FactorSatMax", 0, 1.0, 1.0);

            ImagePropertiesLeft.BinaryThresholdMin = byte.Parse(element.Element("BinaryThresholdMin").Value);
            ImagePropertiesLeft.BinaryMedianSize = byte.Parse(element.Element("BinaryMedianSize").Value);

            #endregion Filter Left

            #region Filter Right

            ImagePropertiesRight = new ImagePropertiesRight();
            element = xDoc.Element("config").Element("ImageProcessing").Element("FilterRight");

            ImagePropertiesRight.Width = int.Parse(element.Element("Width").Value);
            ImagePropertiesRight.Height = int.Parse(element.Element("Height").Value);

            centerPoint = element.Element("CenterPoint").Value.Split(';');
            ImagePropertiesRight.Center = new Point(int.Parse(centerPoint[0]), int.Parse(centerPoint[1]));

            ImagePropertiesRight.FactorHueMin = ParsePropertieValue(element, "FactorHueMin", 0, 100, 6);
            ImagePropertiesRight.FactorHueMax = ParsePropertieValue(element, "FactorHueMax", 0, 100, 6);
            ImagePropertiesRight.FactorLumMin = ParsePropertieValue(element, "FactorLumMin", 0, 1.0, 0.05);
            ImagePropertiesRight.FactorLumMax = ParsePropertieValue(element, "FactorLumMax", 0, 1.0, 1.0);
            ImagePropertiesRight.FactorSatMin = ParsePropertieValue(element, "FactorSatMin", 0, 1.0, 0.0);
            ImagePropertiesRight.FactorSatMax = ParsePropertieValue(element, "FactorSatMax", 0, 1.0, 1.0);

            ImagePropertiesRight.BinaryThresholdMin = byte.Parse(element.Element("BinaryThresholdMin").Value);
            ImagePropertiesRight.BinaryMedianSize = byte.Parse(element.Element("BinaryMedianSize").Value);

            #endregion Filter Right

            #region Weight Scale

            // Optional scale: without the element, WeightScale keeps its current value, which is
            // null on a new object.
            if (xDoc.Element("config").Element("WeightScale") != null)
            {
                var wsElement = xDoc.Element("config").Element("WeightScale");

                int weightScaleSerialNumber = int.Parse(wsElement.Element("SerialNumber").Value);
                byte weightScaleChannel = byte.Parse(wsElement.Element("Channel").Value);

                // The scale is assigned before its calibration is read, so a later failure leaves
                // a partly filled scale in place while the exception propagates.
                WeightScale = new WeightScale(weightScaleSerialNumber, weightScaleChannel);

                try
                {
                    XAttribute att;
                    // The Date attribute is optional. A missing Calibration element throws here
                    // and sets MinValue, and the Gain line below then throws with no catch.
                    if ((att = wsElement.Element("Calibration").Attribute("Date")) != null)
                    {
                        WeightScale.CalibrationDate = DateTime.Parse(att.Value);
                    }
                }
                catch
                {
                    WeightScale.CalibrationDate = DateTime.MinValue;
                }

                // Gain and Offset are required once the WeightScale element exists; missing or
                // non-numeric text ends the parse.
                WeightScale.Gain = double.Parse(wsElement.Element("Calibration").Element("Gain").Value);
                WeightScale.Offset = double.Parse(wsElement.Element("Calibration").Element("Offset").Value);

                if (wsElement.Attribute("AutoReset") != null)
                {
                    WeightScaleAutoReset = bool.Parse(wsElement.Attribute("AutoReset").Value);
                }
            }

            #endregion Weight Scale

            #region rLeaf

            // Set only when an rLeaf element exists; SaveInnerXml removes that element when rLeaf
            // is null.
            var rLeafEl = xDoc.Element("config").Element("rLeaf");
            if(rLeafEl != null)
            {
                rLeaf = Hardware.rLeaf.Parse(rLeafEl);
            }

            #endregion

            #region Relay Switch

            // A RelaySwitch element takes priority; without one, the switch is built from the
            // ResetSwitch attribute on Cameras.
            var relaySwitchElement = xDoc.Element("config").Element("RelaySwitch");

            if (relaySwitchElement != null)
            {
                try
                {

                    // Any exception from ParseXml starts the fallback below instead of failing the
                    // load.
                    RelaySwitch = RelaySwitch.ParseXml(relaySwitchElement);
                }
                catch (Exception exc)
                {
                    nLogger.Error(exc, "ERROR PARSING RELAIS SWITCH ELEMENT -> DEFINE DEFAULT RELAIS SWITCH");

                    try
                    {
                        //Define existing relay switch
                        int switchDefault = 0;
                        // Fallback channel: the ResetSwitch attribute when it is present,
                        // otherwise a channel derived from the scale's channel.
                        var cameraElem = xDoc.Element("config").Element("Cameras");
                        if (cameraElem.Attribute("ResetSwitch") != null)
                        {
                            switchDefault = int.Parse(xDoc.Element("config").Element("Cameras").Attribute("ResetSwitch").Value);
                        }
                        else
                        {
                            // A scale on channel 0 puts the relay on 4, and a scale on 4 puts it
                            // on 0; any other scale channel leaves 0. So scale channel 4 gives
                            // RelaySwitch(serial, 0).
                            if (WeightScale.Channel == 0)
                            {
                                switchDefault = 4;
                            }
                            if (WeightScale.Channel == 4)
                            {
                                switchDefault = 0;
                            }
                        }

                        // Uses the scale's serial number, so the Weight Scale block must run
                        // first; a null WeightScale throws into the inner catch.
                        RelaySwitch = new RelaySwitch(WeightScale.SerialNumber, switchDefault);
                    }
                    catch (Exception exc1)
                    {
                        nLogger.Error(exc1, "ERROR PARSING RELAIS SWITCH ELEMENT -> DEFINE DEFAULT RELAIS SWITCH");
                        // Reached when the fallback itself fails, for example with no Cameras
                        // element or no WeightScale; without a WeightScale the first available
                        // box is used, as for version 0 files.
                        RelaySwitch = WeightScale != null ? new RelaySwitch(WeightScale.SerialNumber, 0) : new RelaySwitch();
                    }
                }
            }
            else
            {
                // define existing SVK relay switch
                try
                {

                    // Layout without a RelaySwitch element: all four conditions must hold, else
                    // RelaySwitch keeps its current value. The checks short-circuit left to right,
                    // so a missing ImageProcessing throws here and lands in the catch.
                    if (xDoc.Element("config").Element("Cameras") != null &&
                        xDoc.Element("config").Element("ImageProcessing").Element("MaskLeft") != null &&
                        WeightScale != null &&
                        xDoc.Element("config").Element("Cameras").Attribute("ResetSwitch") != null)
                    {
                        // byte.Parse limits this channel to 0 to 255; larger or non-numeric text
                        // reaches the catch and sets RelaySwitch to null.
                        byte relaySwitchChannel = byte.Parse(xDoc.Element("config").Element("Cameras").Attribute("ResetSwitch").Value);
                        RelaySwitch = new RelaySwitch(WeightScale.SerialNumber, relaySwitchChannel);
                    }
                }
                catch (Exception exc)
                {
                    nLogger.Error(exc, "ERROR PARSING RELAIS SWITCH ELEMENT -> NO RELAIS SWITCH");
                    RelaySwitch = null;
                }
            }

            #endregion Relay Switch

            #region Camera Left

            // Unlike version 0, a failure on the left camera aborts the load.
            try
            {
                element = xDoc.Element("config").Element("Cameras");

                if (element != null)
                {
                    // All four shared Cameras attributes are required in version 1; any missing
                    // one throws on .Value and becomes ParseException.
                    CameraLeft = new CameraLeft(element.Element("Left").Value.Replace("__", "&"))
                    {
                        AutoCalibrate = bool.Parse(element.Attribute("AutoBrightness").Value),
                        Brightness = int.Parse(element.Attribute("Brightness").Value),
                        Contrast = int.Parse(element.Attribute("Contrast").Value),
                        Saturation = int.Parse(element.Attribute("Saturation").Value),
                    };

                    // FrameSize is stored as width,height, so 640,480 gives Size(640, 480); a
                    // missing comma throws IndexOutOfRangeException.
                    if (element.Attribute("FrameSize") != null)
                    {
                        //x,y

                        int width = int.Parse(element.Attribute("FrameSize").Value.Split(',')[0]);
                        int height = int.Parse(element.Attribute("FrameSize").Value.Split(',')[1]);
                        CameraLeft.FrameSize = new Size(width, height);
                    }

                    if (element.Attribute("AutoFocus") != null)
                    {
                        // Only the text before the first comma is parsed, so True,x reads as true.
                        CameraLeft.AutoFocus = bool.Parse(element.Attribute("AutoFocus").Value.Split(',')[0]);
                    }

                    // OptimalBrightness on the Left element is required; without it the load fails
                    // with ParseException.
                    CameraLeft.OptimalValue = int.Parse(element.Element("Left").Attribute("OptimalBrightness").Value);

                    if (element.Element("Left").Attribute("RotateFlipType") != null)
                    {
                        // The value is the enum name, as SaveInnerXml writes it; without the
                        // attribute the left camera keeps the 90 degree turn used by version 0.
                        CameraLeft.RotateFlipType = (RotateFlipType)(Enum.Parse(typeof(RotateFlipType), element.Element("Left").Attribute("RotateFlipType").Value));
                    }
                    else
                    {
                        CameraLeft.RotateFlipType = RotateFlipType.Rotate90FlipNone;
                    }
                }
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "no camere left info found");
                throw new ParseException("Could not load CameraLeft from Config File");
            }

            #endregion Camera Left

            #region Camera Right

            try
            {
                element = xDoc.Element("config").Element("Cameras");

                // Without a Cameras element both cameras keep their current values and no error is
                // raised.
                if (element != null)
                {
                    CameraRight = new CameraRight(element.Element("Right").Value.Replace("__", "&"))
                    {
                        AutoCalibrate = bool.Parse(element.Attribute("AutoBrightness").Value),
                        Brightness = int.Parse(element.Attribute("Brightness").Value),
                        Contrast = int.Parse(element.Attribute("Contrast").Value),
                        Saturation = int.Parse(element.Attribute("Saturation").Value),
                    };

                    if (element.Attribute("FrameSize") != null)
                    {
                        //x,y

                        int width = int.Parse(element.Attribute("FrameSize").Value.Split(',')[0]);
                        int height = int.Parse(element.Attribute("FrameSize").Value.Split(',')[1]);
                        CameraRight.FrameSize = new Size(width, height);
                    }

                    if (element.Attribute("AutoFocus") != null)
                    {
                        CameraRight.AutoFocus = bool.Parse(element.Attribute("AutoFocus").Value.Split(',')[0]);
                    }

                    CameraRight.OptimalValue = int.Parse(element.Element("Right").Attribute("OptimalBrightness").Value);

                    if (element.Element("Right").Attribute("RotateFlipType") != null)
                    {
                        CameraRight.RotateFlipType = (RotateFlipType)(Enum.Parse(typeof(RotateFlipType), element.Element("Right").Attribute("RotateFlipType").Value));
                    }
                    else
                    {
                        // Without the attribute the right camera keeps the 270 degree turn used by
                        // version 0.
                        CameraRight.RotateFlipType = RotateFlipType.Rotate270FlipNone;
                    }
                }
            }
            catch (Exception exc)
            {
                nLogger.Warn(exc, "no camere right info found");
                // Throws Exception rather than ParseException, without exc attached, so callers
                // that catch only ParseException do not handle this case.
                throw new Exception("Could not load CameraRight from Config File");
            }

            #endregion Camera Right

            #region log level

            element = xDoc.Element("config").Element("LogLevel");
            if (element != null)
            {
                try
                {
                    LogLevel = NLog.LogLevel.FromString(element.Value);
                }
                catch (Exception exc)
                {
                    nLogger.Warn(exc, "Could not parse LogLevel from Config File");
                }
            }

            #endregion

            #region Debug mode

            // A missing element keeps Debug unchanged; text that bool.Parse rejects throws out of
            // the parse.
            element = xDoc.Element("config").Element("Debug");
            if (element != null)
            {
                Debug = bool.Parse(element.Value);
            }

            #endregion

            // Replaced only when the element exists; SaveInnerXml writes it back only when it is
            // non-null.
            element = xDoc.Element("config").Element("CameraProperties");
            if (element != null)
                CameraProperties = CameraProperties.ParseFromXml(element);

        }

        #endregion protected virtual void ParseInnerXml_v1(XDocument xDoc)

        #region protected virtual void ParseInnerXml_v2(XDocument xDoc)

        /// <summary>
        /// Version 2 and any unknown version share the version 1 parser; overriding this method
        /// changes parsing for those versions alone.
        /// </summary>
        protected virtual void ParseInnerXml_v2(XDocument xDoc)
        {
            ParseInnerXml_v1(xDoc);
        }

        #endregion protected virtual void ParseInnerXml_v2(XDocument xDoc)

        #region public override void Save()

        /// <summary>
        /// Any failure in base.Save surfaces as ConfigException with a constant message, and the
        /// base exception is not attached.
        /// </summary>
        public override void Save()
        {
            try
            {
                base.Save();
            }
            catch (Exception)
            {
                throw new ConfigException("ERROR SAVING CONFIG FILE");
            }
        }

        #endregion public override void Save()

        #region protected override void SaveInnerXml(XDocument xDoc)

        /// <summary>
        /// Writes the properties back into the config element. Version is set to 1 first, and
        /// ParseInnerXml routes 1 to ParseInnerXml_v1.
        /// </summary>
        protected override void SaveInnerXml(XDocument xDoc)
        {
            Version = 1;

            XElement configElement = xDoc.Element("config");
            // Creates the config element when xDoc has none, so saving also works on the empty
            // document that CreateNewXml leaves.
            if (configElement == null)
            {
                configElement = new XElement("config");
                xDoc.Add(configElement);
            }

            #region Program Version

            // Skipped when null, so a config without ProgramVersion keeps reading back as null.
            if (ProgramVersion != null)
            {
                UpdateElement(configElement, "ProgramVersion", ProgramVersion.ToString());
            }

            #endregion Program Version

            #region Product ID

            UpdateElement(configElement, "ProductID", IkeloID.ToString());

            #endregion Product ID

            #region SerialNumber

            if (SerialNumber != null)
            {
                UpdateElement(configElement, "SerialNumber", SerialNumber);
            }

            #endregion SerialNumber

            #region Production Date

            // Dates are written with ToShortDateString in the current culture, and the version 1
            // parser reads them back with DateTime.Parse in the current culture.
            UpdateElement(configElement, "ProductionDate", ProductionDate.ToShortDateString());

            UpdateElement(configElement, "ExpirationDate", CalibrationExpireDate.ToShortDateString());

            UpdateElement(configElement, "LicenseExpires", LicenseExpireDate.ToShortDateString());

            UpdateElement(configElement, "CalibrationDate", CalibrationDate.ToShortDateString());

            #endregion Production Date

            #region License Code

            UpdateElement(configElement, "LicenseKey", LicenseKey);

            UpdateElement(configElement, "HardwareID", HardwareID);

            #endregion License Code

            #region Language

            UpdateElement(configElement, "Language", Language.ToString());

            #endregion Language

            #region Demo

            UpdateElement(configElement, "Demo", Demo.ToString());

            #endregion Demo

            #region StartUp Date

            UpdateElement(configElement, "StartUpDate", LastStartUpDate.ToShortDateString());

            #endregion StartUp Date

            #region HardwareID

            UpdateElement(configElement, "HardwareID", HardwareID);

            UpdateElement(configElement, "Language", Language.ToString());

            UpdateElement(configElement, "DebugImageProcessing", DebugImageProcessing.ToString());

            UpdateElement(configElement, "MeasurementType", MeasurementType.ToString());
            // Written under xDoc.Root, while the version 1 parser reads OnScreenKeyboard through
            // the config element; both are the same element when the root is named config.
            UpdateElement(xDoc.Root, "OnScreenKeyboard", OnScreenKeyboard.ToString());

            UpdateElement(configElement, "LogLevel", LogLevel.ToString());

            UpdateElement(configElement, "Debug", Debug.ToString());


            #endregion HardwareID

            #region WeightScale

            if (WeightScale != null)
            {
                // Rebuilt on each save. The Type attribute is written but neither parser reads it,
                // and the Date attribute can hold DateTime.MinValue after a failed date parse.
                XElement wsElem = new XElement("WeightScale",
                    new XAttribute("Type", "LabjackU3Scale"),
                    new XAttribute("AutoReset", WeightScaleAutoReset.ToString()),
                    new XElement("SerialNumber", WeightScale.SerialNumber.ToString()),
                    new XElement("Channel", WeightScale.Channel.ToString()),
                    new XElement("Calibration",
                        new XAttribute("Date", WeightScale.CalibrationDate.ToShortDateString()),
                        new XElement("Gain", WeightScale.Gain.ToString()),
                        new XElement("Offset", WeightScale.Offset.ToString())
                    )
                );

                UpdateElement(configElement, wsElem);
            }
            #endregion WeightScale

            #region Relay Switch

            // The relay switch, the camera properties and rLeaf each build their own element
            // through SaveToXml.
            if (RelaySwitch != null)
            {
                UpdateElement(configElement, RelaySwitch.SaveToXml());
            }

            if (CameraProperties != null)
                UpdateElement(configElement, CameraProperties.SaveToXml());

            // rLeaf

            if(rLeaf != null)
            {
                UpdateElement(configElement, rLeaf.SaveToXml());
            }
            else
            {
                // A null rLeaf removes the old element, so a cleared rLeaf is not read back on the
                // next load; the null-conditional operator skips the call when there is no such
                // element.
                configElement.Element("rLeaf")?.Remove();
            }

            #endregion Relay Switch

            #region Camera

            // Written only when both cameras exist. The shared attributes, FrameSize and AutoFocus
            // come from CameraLeft alone, so on load the right camera gets the left camera's
            // values.
            if (CameraLeft != null && CameraRight != null)
            {
                var xCamera = new XElement("Cameras",
                    new XAttribute("AutoBrightness", CameraLeft.AutoCalibrate.ToString()),
                    new XAttribute("Brightness", CameraLeft.Brightness.ToString()),
                    new XAttribute("Contrast", CameraLeft.Contrast.ToString()),
                    new XAttribute("Saturation", CameraLeft.Saturation.ToString()),

                    new XAttribute("FrameSize", CameraLeft.FrameSize.Width.ToString() + "," + CameraLeft.FrameSize.Height.ToString()),
                    new XAttribute("AutoFocus", CameraLeft.AutoFocus.ToString()),
                    new XElement("Left",
                        new XAttribute("OptimalBrightness", CameraLeft.OptimalValue),
                        new XAttribute("RotateFlipType", CameraLeft.RotateFlipType.ToString()),
                        CameraLeft.DevicePath
                        ),
                    new XElement("Right",
                        new XAttribute("OptimalBrightness", CameraRight.OptimalValue),
                        new XAttribute("RotateFlipType", CameraRight.RotateFlipType.ToString()),
                        CameraRight.DevicePath
                        )
                    );

                UpdateElement(configElement, xCamera);
            }

            // Written only while calibration is on; the centers use the X;Y layout that both
            // parsers split on the semicolon.
            if (PerformCameraCalibration)
            {
                var xCalibration = new XElement("CameraCalibration",
                    new XAttribute("Check", PerformCameraCalibration.ToString()),
                    new XElement("Left",
                        new XElement("Reference", CameraCalibrationReferenceLeft.Path),
                        new XElement("Center", CameraCalibrationReferenceLeft.Center.X.ToString() + ";" + CameraCalibrationReferenceLeft.Center.Y.ToString())
                        ),
                    new XElement("Right",
                        new XElement("Reference", CameraCalibrationReferenceRight.Path),
                        new XElement("Center", CameraCalibrationReferenceRight.Center.X.ToString() + ";" + CameraCalibrationReferenceRight.Center.Y.ToString())
                        )
                    );

                UpdateElement(configElement, xCalibration);
            }

            #endregion Camera

            #region ImageProccessing

            // Both ImageProperties objects must be non-null here; the parameterless constructor
            // and both parsers create them. The parsers read the factors by name, so their order
            // here does not matter.
            XElement imageProcessing = new XElement("ImageProcessing",
                new XElement("MaskLeft", MaskLeftPath),
                new XElement("MaskRight", MaskRightPath),
                new XElement("FilterLeft",
                            new XElement("Width", ImagePropertiesLeft.Width.ToString()),
                            new XElement("Height", ImagePropertiesLeft.Height.ToString()),
                            new XElement("CenterPoint", ImagePropertiesLeft.Center.X.ToString() + ";" + ImagePropertiesLeft.Center.Y.ToString()),
                            new XElement("FactorHueMin", ImagePropertiesLeft.FactorHueMin.ToString()),
                            new XElement("FactorHueMax", ImagePropertiesLeft.FactorHueMax.ToString()),
                            new XElement("FactorSatMin", ImagePropertiesLeft.FactorSatMin.ToString()),
                            new XElement("FactorSatMax", ImagePropertiesLeft.FactorSatMax.ToString()),
                            new XElement("FactorLumMin", ImagePropertiesLeft.FactorLumMin.ToString()),
                            new XElement("FactorLumMax", ImagePropertiesLeft.FactorLumMax.ToString()),
                            new XElement("BinaryThresholdMin", ImagePropertiesLeft.BinaryThresholdMin.ToString()),
                            new XElement("BinaryMedianSize", ImagePropertiesLeft.BinaryMedianSize.ToString())
                            ),
                new XElement("FilterRight",
                            new XElement("Width", ImagePropertiesRight.Width.ToString()),
                            new XElement("Height", ImagePropertiesRight.Height.ToString()),
                            new XElement("CenterPoint", ImagePropertiesRight.Center.X.ToString() + ";" + ImagePropertiesRight.Center.Y.ToString()),
                            new XElement("FactorHueMin", ImagePropertiesRight.FactorHueMin.ToString()),
                            new XElement("FactorHueMax", ImagePropertiesRight.FactorHueMax.ToString()),
                            new XElement("FactorSatMin", ImagePropertiesRight.FactorSatMin.ToString()),
                            new XElement("FactorSatMax", ImagePropertiesRight.FactorSatMax.ToString()),
                            new XElement("FactorLumMin", ImagePropertiesRight.FactorLumMin.ToString()),
                            new XElement("FactorLumMax", ImagePropertiesRight.FactorLumMax.ToString()),
                            new XElement("BinaryThresholdMin", ImagePropertiesRight.BinaryThresholdMin.ToString()),
                            new XElement("BinaryMedianSize", ImagePropertiesRight.BinaryMedianSize.ToString())
                            )
                );

            UpdateElement(configElement, imageProcessing);

            #endregion ImageProccessing

            #region Labview Processing

            // A null CalibrationPath writes an empty Calibration element, which reads back as an
            // empty string.
            XElement labproc = new XElement("LabviewProcessing",
                new XElement("Calibration", CalibrationPath)
                );

            UpdateElement(configElement, labproc);

            #endregion Labview Processing
        }

        #endregion protected override void SaveInnerXml(XDocument xDoc)

        #region protected override void CreateNewXml(XDocument xDoc)

        /// <summary>
        /// Leaves a new document empty; SaveInnerXml adds the config element when it is missing.
        /// </summary>
        protected override void CreateNewXml(XDocument xDoc)
        {
        }

        #endregion protected override void CreateNewXml(XDocument xDoc)

        #endregion Methods

    }
}
