namespace telmeren.Ikelo.Forms
{
    /// <summary>
    /// Holds the splash screen the program shows, handed in by the library's caller.
    /// </summary>
    public static class Splasher
    {
        public static ISplashScreen SplashScreen { get; set; }

        /// <summary>
        /// Passes the top-most state to the splash screen; without one it does nothing.
        /// </summary>
        public static bool TopMostValue
        {
            set => SplashScreen?.SetTopMostValue(value);
        }
    }
}
