/*
 * Keeps process-wide static state: the demo, trial and offline flags and the loaded configuration.
 * Assigning Config copies its Demo and Offline values over any earlier settings but leaves Trial
 * alone. Languages and Resolutions build a new instance on each get, so a caller may change the
 * result without affecting others.
 */
using telmeren.Ikelo.Core;
using telmeren.Ikelo.Hardware;

namespace telmeren.Ikelo
{
    public class Ikelo
    {
        /// <summary>
        /// Force Demo mode (without hardware).
        /// </summary>
        private static bool demo = false;
        
        /// <summary>
        /// Enable Trial mode.
        /// </summary>
        private static bool trial = false;
        
        /// <summary>
        /// Set Offline mode
        /// </summary>
        private static bool offline = false;
        
        /// <summary>
        /// Configuration file
        /// </summary>
        protected static ConfigFile config;

        public static bool Demo
        {
            get { return demo; }
            set { demo = value; }
        }

        public static bool Trial
        {
            get { return trial; }
            set { trial = value; }
        }

        public static bool Offline
        {
            get { return offline; }
            set { offline = value; }
        }

        public static ConfigFile Config
        {
            get => config;
            // The value is stored before it is read. A null value therefore throws a
            // NullReferenceException on config.Demo, with config already set to null.
            set
            {
                config = value;

                // Load default settings from config
                Demo = config.Demo;
                Offline = config.Offline;
            }
        }
        public static string[,] Languages
        {
            // Each row pairs a display name with its culture code.
            get { return new String[,] { { "Nederlands (BE)", "nl-BE" }, { "Nederlands (NL)", "nl-NL" }, { "Frans (BE)", "fr-BE" }, { "Frans (FR)", "fr-FR" }, { "Engels", "en" }, { "Duits", "de" } }; }
        }

        public static List<Size> Resolutions
        {
            get { return new List<Size> { new Size(1280, 800), new Size(1366, 768), new Size(1440, 900) }; }
        }


    }

}
