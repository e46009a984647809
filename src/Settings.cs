using System.Drawing;
using telmeren.Ikelo.Core;

namespace telmeren.Ikelo
{
    /// <summary>
    /// Ikelo Program Settings class
    /// This a Singleton.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Created lazily on first access to Default; the getter has no locking.
        /// </summary>
        protected static Settings defaultInstance;

        /// <summary>
        /// Access shared/default instance of Settings class.
        /// </summary>
        public static Settings Default
        {
            get
            {
                if (defaultInstance == null) defaultInstance = new Settings();
                return defaultInstance;
            }
        }

        /// <summary>
        /// Settings constructor. Only one instance allowed => singleton 
        /// </summary>
        protected internal Settings()
        {
            this.Demo = false;
            this.Offline = false;
            this.Trial = false;
            // Paths must be set before folders are created, since CreateDirectory needs a non-null
            // path.
            InitializeDefaultFolders();
            CreateDefaultFolders();
        }

        /// <summary>
        /// Create default data and settings folders 
        /// </summary>
        protected internal virtual void CreateDefaultFolders()
        {
            // CreateDirectory does nothing for a folder that already exists, so this can run on
            // every start.
            System.IO.Directory.CreateDirectory(DataFolder);
            System.IO.Directory.CreateDirectory(ErrorFolder);
            System.IO.Directory.CreateDirectory(SettingsFolder);
            System.IO.Directory.CreateDirectory(LabViewFolder);
        }

        /// <summary>
        /// Initialize default application data folders. Typical initialization is
        /// %HOMEDRIVE%\%HOMEPATH%\My Documents\norbevik\Ikelo\Data
        /// </summary>
        protected internal virtual void InitializeDefaultFolders()
        {
            this.DataFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "norbevik", "Ikelo", "Data");

            this.ErrorFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "norbevik", "Ikelo", "Error");

            // Settings live in the all-users application data folder, unlike the per-user data
            // folders.
            this.SettingsFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                "norbevik", "Ikelo");

            this.LabViewFolder = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "norbevik", "Ikelo", "LabView");
        }


        #region Properties



        /// <summary>
        /// Application settings folder and file
        /// </summary>
        public string DefaultConfigPath
        {
            get { return System.IO.Path.Combine(SettingsFolder, "config.xml"); }
        }

        /// <summary>
        /// Location where session data is stored.
        /// </summary>
        public string DataFolder { get; set; }

        /// <summary>
        /// Location where "Error" data is stored (session has been aborted for some reason). It comprises everything up until the abort point.
        /// </summary>
        public string ErrorFolder { get; set; }

        /// <summary>
        /// Location of Ikelo settings
        /// </summary>
        public string SettingsFolder { get; protected set; }

        /// <summary>
        /// Location of LabView data
        /// </summary>
        public string LabViewFolder { get; private set; }

        /// <summary>
        /// The Measurement type
        /// </summary>
        public MeasurementTypes MeasurementType { get; set; }

        /// <summary>
        /// Demo mode without hardware
        /// </summary>
        public bool Demo { get; set; }

        /// <summary>
        /// Trial mode without storage of data
        /// </summary>
        public bool Trial { get; set; }

        /// <summary>
        /// Offline mode (not connected to the network)
        /// </summary>
        public bool Offline { get; set; }

        /// <summary>
        /// Ikelo configuration (from config.xml file).
        /// </summary>
        public ConfigFile Config
        {
            // Each read builds a new ConfigFile from disk, so changes made to one instance are not
            // seen by the next read.
            get { return new ConfigFile(DefaultConfigPath); }
        }
        #endregion

        #region static values

        /// <summary>
        /// Get an array of supported languages
        /// </summary>
        public static string[,] Languages
        {
            get { return new String[,] { { "Nederlands (BE)", "nl-BE" }, { "Nederlands (NL)", "nl-NL" }, { "Frans (BE)", "fr-BE" }, { "Frans (FR)", "fr-FR" }, { "Engels", "en" }, { "Duits", "de" } }; }
        }

        /// <summary>
        /// Get supported display resolutions
        /// </summary>
        public static List<Size> Resolutions
        {
            get
            {
                return new List<Size> { new Size(1280, 800), new Size(1366, 768), new Size(1440, 900) };
            }
        }

        #endregion
    }
}
