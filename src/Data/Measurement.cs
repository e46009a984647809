/*
 * Manages one measurement stored as a .c8z zip archive that holds data.xml, config.xml,
 * calibration.cal, two camera mask bitmaps, three camera images and three edge preview images.
 * Each part is loaded lazily the first time its property is read: text parts are extracted into a
 * temp folder and read by path, and images are decoded from an in-memory copy of the entry. Save
 * and SaveAs write back only the parts held in memory, either updating entries of an existing
 * archive or building a new one. Dispose releases the bitmaps and removes the temp folder. The
 * nested Info is a light summary read from data.xml alone by GetInfo, and both types sort newest
 * first.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using NLog;

// Ionic
using Ionic.Zip;

namespace telmeren.Ikelo.Data
{
    /// <summary>
    /// A clase that is used for managing with a measurement
    /// </summary>
    public class Measurement : IDisposable, IComparable<Measurement>
    {
        /// <summary>
        /// A class that holds information about the measurement
        /// The class is used in situations where loading the entire measurement would be wasteful
        /// </summary>
        public class Info : IEquatable<Info>,
            IComparable<Info>
        {
            private string mFileName;
            private Core.Client mClientData;
            private DateTime mMeasurementDate;

            /// <summary>
            /// Public and writable; it is set from the data file's error flag, which lets a list
            /// leave out measurements that had errors.
            /// </summary>
            public bool Errors;

            public string FileName
            {
                get
                {
                    return mFileName;
                }
            }

            public DateTime MeasurementDate
            {
                get
                {
                    return mMeasurementDate;
                }
            }

            public Core.Client Client
            {
                get
                {
                    return mClientData;
                }
            }

            /// <summary>
            /// Builds an Info from values the caller already has, without opening any archive.
            /// </summary>
            public Info(string fileName, Core.Client client, DateTime measurementDate, bool error)
            {
                mFileName = fileName;
                mMeasurementDate = measurementDate;
                Errors = error;

                mClientData = client;
            }

            /// <summary>
            /// Takes its date from DateCreated, as Info(Measurement) does, so a file sorts the
            /// same whichever constructor built its Info.
            /// </summary>
            public Info(string fileName, DataFile dataXml)
            {
                mFileName = fileName;
                mMeasurementDate = dataXml.DateCreated;
                Errors = dataXml.Error;

                mClientData = dataXml.Client;
            }

            /// <summary>
            /// Reading Error, Client and DateCreated on m may extract data.xml from m's archive if
            /// m has not loaded it yet, and reading FileName may generate a name from m's date and
            /// client.
            /// </summary>
            public Info(Measurement m)
            {
                Errors = m.Error;

                mFileName = m.FileName;
                mClientData = m.Client;
                mMeasurementDate = m.DateCreated;
            }


            /// <summary>
            /// Determets if the measurements are equal
            /// </summary>
            /// <param name="other">The measurmenet to compare to</param>
            /// <returns>True for equal</returns>
            public bool Equals(Info other)
            {
                // Two Infos are equal when their file names match exactly, by ordinal
                // case-sensitive comparison, whatever their dates or clients. List<Info>.Contains
                // and IndexOf use this, so a reloaded Info for the same file counts as the same
                // entry. other must not be null, as its FileName is read directly.
                return this.mFileName == other.FileName;
            }

            /// <summary>
            /// Determines the sorting order
            /// </summary>
            /// <param name="other">The measurement to compare to</param>
            /// <returns>1 if older, 0 if the same date, -1 if earlier</returns>
            public int CompareTo(Info other)
            {
                // The date comparison is negated so that later measurements sort first. If this
                // one was measured after other, DateTime.CompareTo gives 1, this returns -1, and
                // List.Sort places this one before other.
                return -1 * this.MeasurementDate.CompareTo(other.MeasurementDate);
            }
        }

        #region Private variables

        /// <summary>
        /// Logger
        /// </summary>
        private static NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Folder where measurements are stored
        /// </summary>
        public static string DataFolder = Settings.Default.DataFolder;

        /// <summary>
        /// Flag that tells if we changed any data
        /// should the data file be saved again
        /// </summary>
        private bool isDirty = false;

        /// <summary>
        /// Has measurement been disposed
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The name of the temp folder where data is stored
        /// </summary>
        protected string extractToFolder = IO.TempDirectory.Get(System.IO.Path.GetTempPath() + "\\" + "ikelo");

        /// <summary>
        /// Where is this measurement stored
        /// </summary>
        protected string fileName = "";

        /// <summary>
        /// Data xml
        /// </summary>
        protected DataFile dataXml = null;

        /// <summary>
        /// Configuration data
        /// </summary>
        protected ConfigFile configXml = null;

        /// <summary>
        /// Client data
        /// </summary>
        private Core.Client client = null;

        /// <summary>
        /// Antro data
        /// </summary>
        private Core.Antro antroData = null;

        /// <summary>
        /// Calibration file
        /// </summary>
        private string calibrationFile = "";

        /// <summary>
        /// Right camera mask
        /// </summary>
        private Bitmap cameraRightMask = null;

        /// <summary>
        /// Left camera mask
        /// </summary>
        private Bitmap cameraLeftMask = null;

        /// <summary>
        /// Image images, images made by the recorder
        /// </summary>
        private Bitmap imageFrontLeft = null;
        /// <summary>
        /// Like imageFrontLeft, this stays null until its getter loads it or a setter assigns it.
        /// UpdateZip skips every image that is still null, so an image that was never read keeps
        /// its existing archive entry.
        /// </summary>
        private Bitmap imageFrontRight = null;
        private Bitmap imageSideLeft = null;

        /// <summary>
        /// Edge images, preview with all the lines
        /// </summary>
        private Bitmap imageFrontLeftEdge = null;
        /// <summary>
        /// Edge previews are kept as PNG entries while the camera images above use BMP; the getters
        /// and both save methods must agree on these extensions.
        /// </summary>
        private Bitmap imageFrontRightEdge = null;
        private Bitmap imageSideLeftEdge = null;

        #endregion

        #region Properties

        /// <summary>
        /// Is the measurement altered, and not saved
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // True when this object's own flag is set or when the loaded DataFile reports
                // changes of its own; a DataFile that has not been loaded counts as clean.
                return isDirty || (dataXml != null ? dataXml.IsDirty : false);
            }
            protected set
            {
                // Setting false clears only the own flag, so IsDirty still reads true while
                // dataXml.IsDirty is true. Setting true while the DataFile is already dirty leaves
                // the own flag unchanged, because value then equals the current IsDirty.
                if (value != this.IsDirty)
                {
                    isDirty = value;
                }
            }
        }

        /// <summary>
        /// Determines if the measurement is checked
        /// </summary>
        public bool Checked
        {
            get
            {
                // Reads and writes go through DataFile, so on a measurement opened by path the
                // first access extracts data.xml.
                return DataFile.Checked;
            }
            set
            {
                DataFile.Checked = value;
                // Raises the own dirty flag, since the change lives only in memory until Save
                // writes data.xml back.
                IsDirty = true;
            }
        }

        /// <summary>
        /// If the measurement is special (for marking noteworthy measurements)
        /// </summary>
        public bool Special
        {
            get
            {
                return DataFile.Special;
            }
            set
            {
                DataFile.Special = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Where the measurement is stored
        /// </summary>
        public string FileName
        {
            // The generated name is stored in fileName, so it is computed only once and later
            // changes to the client do not rename the measurement. For a client named A it takes
            // the form DataFolder\yyyy.MM.dd HH.mm.ss - A.c8z; a client named "-" gets no suffix.
            // Generating it reads DateCreated and Client, which need a DataFile.
            get
            {
                // return the existing name if it is set
                if (fileName != "")
                    return fileName;

                // otherwise generate a name from the date and the client
                fileName = Path.Combine(DataFolder,
                    DateCreated.ToString("yyyy.MM.dd HH.mm.ss") + (Client.Name != "-" ? " - " + Client.Name : "") + ".c8z"); 

                return fileName;
            }
            set
            {
                // A path whose folder does not exist is silently ignored and the previous name
                // stays; the file itself need not exist yet.
                if (Directory.Exists(new FileInfo(value).Directory.FullName))
                {
                    fileName = value;
                }
            }
        }

        /// <summary>
        /// The name of the program used to save this measurement
        /// </summary>
        public string ProgramName
        {
            get
            {
                return DataFile.ProgramName;
            }
        }

        /// <summary>
        /// The version of the program used to save this measurement
        /// </summary>
        public string ProgramVersion
        {
            get
            {
                return DataFile.ProgramVersion;
            }
        }

        public string LabviewVersion
        {
            get
            {
                return DataFile.LabviewVersion;
            }
            set
            {
                // Unlike Checked and Special, this setter and those of Error, Remark, ErrorWeight
                // and ErrorPosture leave the own dirty flag as it is.
                DataFile.LabviewVersion = value;
            }
        }

        /// <summary>
        /// When was the measurement made
        /// </summary>
        public DateTime DateCreated
        {
            get
            {
                // Used both for the generated file name and for sorting; on a measurement opened
                // by path, reading it extracts data.xml.
                return DataFile.DateCreated;
            }
        }

        /// <summary>
        /// When was the measurement modified
        /// </summary>
        public DateTime DateLastModified
        {
            get
            {
                return DataFile.DateModified;
            }
        }

        /// <summary>
        /// Was there an error during measurement
        /// </summary>
        public bool Error
        {
            get
            {
               return DataFile.Error;
            }
            set
            {
                DataFile.Error = value;
            }
        }

        /// <summary>
        /// Error details
        /// </summary>
        public string Remark
        {
            get
            {
                return DataFile.Remark;
            }
            set
            {
               DataFile.Remark = value;
            }
        }

        /// <summary>
        /// User agreed to the warning about weighing
        /// </summary>
        public bool ErrorWeight
        {
            get
            {
                return DataFile.ErrorWeight;
            }
            set
            {
                DataFile.ErrorWeight = value;
            }
        }

        /// <summary>
        /// User agreed to the warning about posture (shoe/head)
        /// </summary>
        public bool ErrorPosture
        {
            get
            {
                return DataFile.ErrorPosture;
            }
            set
            {
                DataFile.ErrorPosture = value;
            }
        }

        /// <summary>
        /// Client data
        /// </summary>
        public Core.Client Client
        {
            get
            {
                // Cached after the first read, so the Client object returned here is the one that
                // Save writes back into DataFile, and edits made on it are kept.
                if (client == null)
                {
                    client = DataFile.Client;
                }

                return client;
            }
        }

        /// <summary>
        /// Antro data
        /// </summary>
        public Core.Antro BodyDimensions
        {
            get
            {
                // Cached like Client, and written back into the DataFile by Save.
                if (antroData == null)
                {
                    antroData = DataFile.Antro;
                }

                return antroData;
            }
        }

        /// <summary>
        /// Extracted data file
        /// </summary>
        public virtual DataFile DataFile
        {
            get
            {
                if (dataXml == null)
                {
                    // Extracts data.xml from the archive at fileName into the temp folder and
                    // parses it from there. This needs fileName to name an existing archive, which
                    // holds for measurements opened by path; new measurements get a DataFile from
                    // the constructor instead.
                    dataXml = new DataFile(getZipEntry("data.xml"));
                }

                return dataXml;
            }
            set
            {
                // Replacing the DataFile does not reset the cached client and body dimensions, and
                // Save writes those over the new DataFile.
                dataXml = value;
            }
        }

        /// <summary>
        /// Extracted config file
        /// </summary>
        public virtual ConfigFile ConfigFile
        {
            get
            {
                if (configXml == null)
                {
                    // Loaded on first read like DataFile; new measurements start with Ikelo.Config
                    // instead.
                    configXml = new ConfigFile(getZipEntry("config.xml"));
                }

                return configXml;
            }
            set
            {
                configXml = value;
            }
        }

        /// <summary>
        /// Extracted calibration file
        /// </summary>
        public string CalibrationFile
        {
            get
            {
                // An empty string means the file is not yet known. The result is a file path: in
                // the temp folder when it came from the archive, or in the settings folder for a
                // new measurement.
                if (calibrationFile == "")
                {
                    calibrationFile = getZipEntry("calibration.cal");
                }

                return calibrationFile;
            }
        }


        /// <summary>
        /// Right camera mask
        /// </summary>
        public Bitmap CameraRightMask
        {
            get
            {
                if (cameraRightMask == null)
                {
                    // The MemoryStream is left open because Bitmap.FromStream needs its stream for
                    // the life of the bitmap. Unlike the left mask, a missing entry or an
                    // unreadable image here is not caught and reaches the caller.
                    cameraRightMask = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("MaskRight.bmp"));
                }

                return cameraRightMask;
            }
            set
            {
                cameraRightMask = value;
            }
        }

        /// <summary>
        /// Left camera mask
        /// </summary>
        public Bitmap CameraLeftMask
        {
            get
            {
                if (cameraLeftMask == null)
                {
                    try
                    {
                        cameraLeftMask = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("MaskLeft.bmp"));
                    }
                    catch(Exception x)
                    {
                        // A failure to extract or decode is logged and the mask stays null, so
                        // this read returns null and the next read tries again.
                        nLogger.Error(x, "Error loading mask");
                    }
                }
                return cameraLeftMask;
            }
            set
            {
                cameraLeftMask = value;
            }
        }

        /// <summary>
        /// Image, front, left
        /// </summary>
        public Bitmap ImageFrontLeft
        {
            get
            {
                if (imageFrontLeft == null)
                {
                    // Read failures are not caught here. The decoded image is cached until
                    // Dispose, and a setter can replace it; the next Save then writes the new
                    // image.
                    imageFrontLeft = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("ImageFrontLeft.bmp"));
                }

                return imageFrontLeft;
            }
            set
            {
                imageFrontLeft = value;
            }
        }

        /// <summary>
        /// Image, front, right
        /// </summary>
        public Bitmap ImageFrontRight
        {
            get
            {
                if (imageFrontRight == null)
                {
                    imageFrontRight = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("ImageFrontRight.bmp"));
                }

                return imageFrontRight;
            }
            set
            {
                imageFrontRight = value;
            }
        }

        /// <summary>
        /// Image side left
        /// </summary>
        public Bitmap ImageSideLeft
        {
            get
            {
                if (imageSideLeft == null)
                {
                    imageSideLeft = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("ImageSideLeft.bmp"));
                }

                return imageSideLeft;
            }
            set
            {
                imageSideLeft = value;
            }
        }

        /// <summary>
        /// Edge image, front, left
        /// </summary>
        public Bitmap ImageFrontLeftEdge
        {
            get
            {
                if (imageFrontLeftEdge == null)
                {
                    imageFrontLeftEdge = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("ImageFrontLeftEdge.png"));
                }

                return imageFrontLeftEdge;
            }
            set
            {
                imageFrontLeftEdge = value;
            }
        }

        /// <summary>
        /// Image, front, right
        /// </summary>
        public Bitmap ImageFrontRightEdge
        {
            get
            {
                if (imageFrontRightEdge == null)
                {
                    imageFrontRightEdge = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("ImageFrontRightEdge.png"));
                }

                return imageFrontRightEdge;
            }
            set
            {
                imageFrontRightEdge = value;
            }
        }

        /// <summary>
        /// Image side left
        /// </summary>
        public Bitmap ImageSideLeftEdge
        {
            get
            {
                if (imageSideLeftEdge == null)
                {
                    imageSideLeftEdge = (Bitmap)Bitmap.FromStream(getZipEntryAsStream("ImageSideLeftEdge.png"));
                }

                return imageSideLeftEdge;
            }
            set
            {
                imageSideLeftEdge = value;
            }
        }

        #endregion

        #region Constructors and destructors
        static Measurement()
        {
            // Makes the legacy code-page encodings, which .NET Core does not provide by default,
            // available to the whole process before any Measurement is used.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public Measurement()
        {
            // Starts a new, unsaved measurement with the configuration from Ikelo.Config, an empty
            // DataFile, an empty client and empty body dimensions, so no property read that
            // follows touches an archive.
            configXml = Ikelo.Config;
            dataXml = new DataFile();

            client = new Core.Client();
            antroData = new Core.Antro();

            // Points into the settings folder; UpdateZip and SaveZip store that file under the
            // entry name calibration.cal.
            calibrationFile = Path.Combine(Settings.Default.SettingsFolder, configXml.CalibrationPath);

            // load masks
            if (File.Exists(Path.Combine(Settings.Default.SettingsFolder, configXml.MaskLeftPath)))
            {
                // Masks are loaded only when the configured files exist; otherwise they stay null
                // and are left out of the archive on save.
                cameraLeftMask = new Bitmap(Path.Combine(Settings.Default.SettingsFolder, configXml.MaskLeftPath));

            }

            if (File.Exists(Path.Combine(Settings.Default.SettingsFolder, configXml.MaskRightPath)))
            {
                cameraRightMask = new Bitmap(Path.Combine(Settings.Default.SettingsFolder, configXml.MaskRightPath));
            }

        }

        public Measurement(string fileName) 
        {
            // Only records the path and reads nothing. The archive must exist and hold the needed
            // entries by the time a property is first used.
            this.fileName = fileName;
        }
        public Measurement(Core.Client c) : this() 
        {
            // The parameterless constructor runs first, then the given client replaces the empty
            // one. fileName stays empty, so FileName is built from this client on first read.
            client = c;
            fileName = "";
        }

        public Measurement(Measurement m) : this()
        {
            // Only the client is taken over from m, and reading m.Client may load data.xml from
            // m's archive; everything else comes from the parameterless constructor.
            client = m.Client;
            fileName = "";
        }

        ~Measurement()
        {
            // Dispose(bool) does the same work whatever the flag, so a measurement that was never
            // disposed still releases its bitmaps and deletes its temp folder when it is
            // finalized.
            Dispose(false);
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Loads just the information about a measurement
        /// Not the entire file
        /// </summary>
        /// <param name="fileName">Where the measurement is stored</param>
        /// <returns>Infromation about the measurement</returns>
        public static Info GetInfo(string fileName)
        {
            string tmp;

            DataFile dataFile;

            // The temp folder from IO.TempDirectory.Get is deleted in the finally block, whether
            // or not reading succeeds.
            tmp = IO.TempDirectory.Get();

            try
            {
                // extract data
                using (ZipFile zip = ZipFile.Read(fileName))
                {
                    // Only data.xml is extracted, so a listing does not unpack any images. A
                    // missing or unreadable archive throws, and the exception reaches the caller
                    // after the folder is removed.
                    zip["data.xml"].Extract(tmp);
                }

                // open xml
                dataFile = new(tmp + "\\data.xml");

                // create info and return
                return new Info(fileName, dataFile);
            }
            finally
            {
                // delete temp folder, also when the archive cannot be read
                Directory.Delete(tmp, true);
            }
        }

        #endregion

        #region Measurement save, load, delete
        public virtual void Save()
        {
            // Writes the cached client back through the DataFile property, which also loads
            // data.xml when needed, so dataXml is non-null on the next line.
            DataFile.Client = Client;
            dataXml.Antro = BodyDimensions;

            // FileName may generate a name here. An existing file is updated entry by entry;
            // otherwise a new archive is written with every part held in memory.
            if (File.Exists(FileName))
            {
                UpdateZip();
            }
            else
            {
                SaveZip();
            }

            // Clears only the own flag; a DataFile that still reports changes keeps IsDirty true.
            IsDirty = false;
        }

        /// <summary>
        /// When an archive exists, the file on disk is copied, replacing any file at newFileName,
        /// and Save then writes the parts held in memory into the copy, so unsaved edits reach it.
        /// This measurement keeps its own FileName.
        /// </summary>
        public virtual void SaveAs(string newFileName)
        {
            // Tests the fileName field, so a new measurement whose name was never generated takes
            // the else branch and is written fresh to newFileName.
            if(File.Exists(fileName))
            {
                File.Copy(FileName, newFileName, true);
                string ownFileName = fileName;
                // Pointing fileName at the copy makes Save and UpdateZip work on it, and the
                // finally block restores the own name even when saving fails.
                fileName = newFileName;
                try
                {
                    Save();
                }
                finally
                {
                    fileName = ownFileName;
                }
            }
            else
            {
                // The same write-back as in Save, but into the new archive only; fileName stays
                // unchanged.
                dataXml.Client = Client;
                dataXml.Antro = BodyDimensions;
                SaveZip(newFileName);
            }

            IsDirty = false;
        }

        /// <summary>
        /// Delete this measurement
        /// </summary>
        public void Delete()
        {
            // Errors are shown in a message box and swallowed, so callers never receive an
            // exception from here. File.Delete does not throw when the file is already gone.
            try
            {
                File.Delete(fileName);
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// The same behaviour for a bare path, without a Measurement object.
        /// </summary>
        public static void Delete(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show(x.Message);
            }
        }
        #endregion

        /// <summary>
        /// Extracts one entry from the archive root at fileName into extractToFolder, overwriting
        /// any copy left by an earlier call, and returns the extracted file's path. The file stays
        /// there until Dispose deletes the folder.
        /// </summary>
        protected string getZipEntry(string name)
        {
            // open zip
            using (ZipFile zip = new ZipFile(fileName))
            {
                zip[name]
                    .Extract(extractToFolder, ExtractExistingFileAction.OverwriteSilently);

                return extractToFolder + "\\" + name; 
            }
        }

        /// <summary>
        /// Returns a MemoryStream owned by the caller, positioned at its start. The archive is
        /// closed before returning, so the stream does not depend on the file staying open.
        /// </summary>
        protected Stream getZipEntryAsStream(string name)
        {
            MemoryStream stream = new();

            // open zip
            using (ZipFile zip = new ZipFile(fileName))
            {
                zip[name].Extract(stream);
                // Rewinds after extraction so that a reader starts at the first byte rather than
                // at the end.
                stream.Position = 0;

                return stream;
            }
        }

        /// <summary>
        /// Rewrites only the parts held in memory in the archive at fileName; null fields and an
        /// empty calibrationFile are skipped, so their existing entries stay as they are. Each part
        /// is first saved into extractToFolder and then taken into the archive root with
        /// UpdateFile, which adds the entry or replaces it.
        /// </summary>
        private void UpdateZip()
        {
            // open zip
            using (ZipFile zip = new ZipFile(fileName))
            {
                // The staging folder may not exist yet, or may have been removed, when nothing was
                // extracted, so it is created before any file is saved into it.
                if (!Directory.Exists(extractToFolder)) Directory.CreateDirectory(extractToFolder);

                if (dataXml != null)
                {
                    dataXml.SaveAs(extractToFolder + "\\data.xml");
                    // UpdateFile takes dataXml.FileName, so this relies on that name pointing to
                    // the file SaveAs has just written.
                    zip.UpdateFile(dataXml.FileName, "\\");
                }

                if (configXml != null)
                {
                    configXml.SaveAs(extractToFolder + "\\config.xml");
                    zip.UpdateFile(configXml.FileName, "\\");
                }

                if (calibrationFile != "")
                {
                    try
                    {
                        if (!File.Exists(calibrationFile))
                            throw new FileNotFoundException();

                        // The old entry is removed first, and the new one is renamed to
                        // calibration.cal because the source file from the settings folder may
                        // have a different name.
                        zip.RemoveEntry("calibration.cal");
                        zip.UpdateFile(CalibrationFile, "\\").FileName = "calibration.cal";
                    }
                    catch(Exception x)
                    {
                        // Any failure here, including a missing source file, is logged as a
                        // warning and the remaining parts are still saved.
                        nLogger.Warn(x, "calibration " + calibrationFile + " file not found");
                    }
                }

                if (cameraLeftMask != null)
                {
                    // Masks and camera images are saved as BMP, matching the .bmp entry names
                    // their getters read.
                    cameraLeftMask.Save(Path.Combine(extractToFolder, "MaskLeft.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.UpdateFile(extractToFolder + "\\MaskLeft.bmp", "\\");
                }

                if (cameraRightMask != null)
                {
                    cameraRightMask.Save(Path.Combine(extractToFolder, "MaskRight.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.UpdateFile(extractToFolder + "\\MaskRight.bmp", "\\");
                }

                if (imageFrontLeft != null)
                {
                    imageFrontLeft.Save(Path.Combine(extractToFolder, "ImageFrontLeft.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.UpdateFile(extractToFolder + "\\ImageFrontLeft.bmp", "\\");
                }

                if (imageFrontRight != null)
                {
                    imageFrontRight.Save(Path.Combine(extractToFolder, "ImageFrontRight.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.UpdateFile(extractToFolder + "\\ImageFrontRight.bmp", "\\");
                }

                if (imageSideLeft != null)
                {
                    imageSideLeft.Save(Path.Combine(extractToFolder, "ImageSideLeft.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.UpdateFile(extractToFolder + "\\ImageSideLeft.bmp", "\\");
                }

                if (imageFrontLeftEdge != null)
                {
                    // Edge previews are saved as PNG, as their getters read .png entries.
                    imageFrontLeftEdge.Save(Path.Combine(extractToFolder, "ImageFrontLeftEdge.png"), System.Drawing.Imaging.ImageFormat.Png);
                    zip.UpdateFile(extractToFolder + "\\ImageFrontLeftEdge.png", "\\");
                }

                if (imageFrontRightEdge != null)
                {
                    imageFrontRightEdge.Save(Path.Combine(extractToFolder, "ImageFrontRightEdge.png"), System.Drawing.Imaging.ImageFormat.Png);
                    zip.UpdateFile(extractToFolder + "\\ImageFrontRightEdge.png", "\\");
                }

                if (imageSideLeftEdge != null)
                {
                    imageSideLeftEdge.Save(Path.Combine(extractToFolder, "ImageSideLeftEdge.png"), System.Drawing.Imaging.ImageFormat.Png);
                    zip.UpdateFile(extractToFolder + "\\ImageSideLeftEdge.png", "\\");
                }

                // The archive on disk is written by this call, after every staged file is in
                // place.
                zip.Save();
            }
        }

        /// <summary>
        /// Builds an archive at archiveFileName with AddFile for each part held in memory. Unlike
        /// UpdateZip, no entry is removed or replaced, and mask failures are caught too, so a bad
        /// mask is logged and skipped.
        /// </summary>
        private void SaveZip(string archiveFileName)
        {
            // open zip
            using (ZipFile zip = new ZipFile(archiveFileName))
            {
                if (!Directory.Exists(extractToFolder)) Directory.CreateDirectory(extractToFolder);

                if (dataXml != null)
                {
                    dataXml.SaveAs(extractToFolder + "\\data.xml");
                    zip.AddFile(dataXml.FileName, "\\");
                }

                if (configXml != null)
                {
                    configXml.SaveAs(extractToFolder + "\\config.xml");
                    zip.AddFile(configXml.FileName, "\\");
                }

                if (calibrationFile != "")
                {
                    try
                    {
                        if (!File.Exists(calibrationFile))
                            throw new FileNotFoundException();

                        // The calibration file is stored under the entry name calibration.cal,
                        // whatever its name on disk.
                        zip.AddFile(CalibrationFile, "\\").FileName = "calibration.cal";
                    }
                    catch(Exception x)
                    {
                        nLogger.Warn(x, "calibration " + calibrationFile + " file not found");
                    }
                }

                if (cameraLeftMask != null)
                {
                    try
                    {
                        cameraLeftMask.Save(Path.Combine(extractToFolder, "MaskLeft.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                        zip.AddFile(extractToFolder + "\\MaskLeft.bmp", "\\");
                    }
                    catch (Exception x)
                    {
                        // Logged as a warning; the save goes on without this mask.
                        nLogger.Warn(x, "Mask " + cameraLeftMask?.ToString() + " file not found");
                    }
                }

                if (cameraRightMask != null)
                {
                    try
                    {
                        cameraRightMask.Save(Path.Combine(extractToFolder, "MaskRight.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                        zip.AddFile(extractToFolder + "\\MaskRight.bmp", "\\");
                    }
                    catch(Exception x)
                    {
                        nLogger.Warn(x, "Mask " + cameraRightMask?.ToString() + " file not found");
                    }
                }

                if (imageFrontLeft != null)
                {
                    imageFrontLeft.Save(Path.Combine(extractToFolder, "ImageFrontLeft.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.AddFile(extractToFolder + "\\ImageFrontLeft.bmp", "\\");
                }

                if (imageFrontRight != null)
                {
                    imageFrontRight.Save(Path.Combine(extractToFolder, "ImageFrontRight.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.AddFile(extractToFolder + "\\ImageFrontRight.bmp", "\\");
                }

                if (imageSideLeft != null)
                {
                    imageSideLeft.Save(Path.Combine(extractToFolder, "ImageSideLeft.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
                    zip.AddFile(extractToFolder + "\\ImageSideLeft.bmp", "\\");
                }

                if (imageFrontLeftEdge != null)
                {
                    imageFrontLeftEdge.Save(Path.Combine(extractToFolder, "ImageFrontLeftEdge.png"), System.Drawing.Imaging.ImageFormat.Png);
                    zip.AddFile(extractToFolder + "\\ImageFrontLeftEdge.png", "\\");
                }

                if (imageFrontRightEdge != null)
                {
                    imageFrontRightEdge.Save(Path.Combine(extractToFolder, "ImageFrontRightEdge.png"), System.Drawing.Imaging.ImageFormat.Png);
                    zip.AddFile(extractToFolder + "\\ImageFrontRightEdge.png", "\\");
                }

                if (imageSideLeftEdge != null)
                {
                    imageSideLeftEdge.Save(Path.Combine(extractToFolder, "ImageSideLeftEdge.png"), System.Drawing.Imaging.ImageFormat.Png);
                    zip.AddFile(extractToFolder + "\\ImageSideLeftEdge.png", "\\");
                }

                // Writes the new archive to disk.
                zip.Save();
            }
        }

        private void SaveZip()
        {
            // Uses the FileName property, so a new measurement gets its generated date-and-client
            // name here.
            SaveZip(FileName);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, and later calls do nothing. It releases the two masks and the six image
        /// bitmaps and deletes extractToFolder along with every extracted or staged file.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (cameraLeftMask != null) cameraLeftMask.Dispose();
                if (cameraRightMask != null) cameraRightMask.Dispose();

                // image dispose
                if (imageFrontLeft != null) imageFrontLeft.Dispose();
                if (imageFrontRight != null) imageFrontRight.Dispose();
                if (imageSideLeft != null) imageSideLeft.Dispose();

                if (imageFrontLeftEdge != null) imageFrontLeftEdge.Dispose();
                if (imageFrontRightEdge != null) imageFrontRightEdge.Dispose();
                if (imageSideLeftEdge != null) imageSideLeftEdge.Dispose();

                // delete temp directory
                if (Directory.Exists(extractToFolder))
                {
                    // A failed delete, for example while a file in the folder is still open, is
                    // ignored and the folder stays.
                    try
                    {
                        Directory.Delete(extractToFolder, true);
                    }
                    catch { }
                }

                disposed = true;
            }
        }

        #region Comparator

        public int CompareTo(Measurement other)
        {
            // The same newest-first order as Info.CompareTo; reading DateCreated may extract
            // data.xml from either measurement's archive.
            return -1 * this.DateCreated.CompareTo(other.DateCreated);
        }

        #endregion
    }
}
