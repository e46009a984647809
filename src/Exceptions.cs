/*
 * Declares four exception types that add only constructors passing a message to Exception; the
 * camera and rLeaf connection exceptions can also carry an inner exception. Callers tell camera,
 * rLeaf connection, measurement and configuration failures apart by catching each type.
 */
namespace telmeren.Ikelo.Exceptions
{
    public class CameraConnectionException : Exception
    {
        public CameraConnectionException(string message) : base(message) { }
        public CameraConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class rLeafConnectionException : Exception
    {
        public rLeafConnectionException(string message) : base(message) { }
        public rLeafConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MeasurementException : Exception
    {
        public MeasurementException(string message) : base(message) { }
    }

    public class ConfigException : Exception
    {
        public ConfigException(string message) : base(message) { }
    }
}
