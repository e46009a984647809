namespace telmeren.Ikelo
{
    /// <summary>
    /// Exception thrown when parsing of an input file fails
    /// </summary>
    public class ParseException : Exception
    {
        /// <summary>
        /// Construct a new ParseException instance with message
        /// </summary>
        /// <param name="message"></param>
        public ParseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Construct a new ParseException instance with message and inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
