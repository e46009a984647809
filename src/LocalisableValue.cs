using System;
using System.Resources;
using telmeren.Ikelo.Properties;

namespace telmeren.Ikelo
{
    /// <summary>
    /// The LocalisableValue class is used as the base class for all attribute classes that need
    /// localisation support. It gives access to the application's resource manager.
    /// </summary>
    public abstract class LocalisableValue
    {
        /// <summary>
        /// The Resource Manager used to find strings to localise.
        /// </summary>
        protected ResourceManager rm = new ResourceManager(typeof(Resources));

        /// <summary>
        /// Constructor, initializes the resource manager.
        /// </summary>
        public LocalisableValue(Type type)
        {
            // The type argument is not used; every instance reads the same application resources.
            rm = new ResourceManager(typeof(Resources));
        }
    }
}
