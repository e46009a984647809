/*
 * Sends NLog output to one file under MyDocuments\CompanyName\ProductName\Logs, named after the
 * start time to the minute. A single rule routes every logger at LogLevel or above to that file.
 * Initialize must run first: SetLogLevel looks up the "file" target it registers, replaces the
 * rules and refreshes existing loggers. GetProductInfo is independent of this setup and formats
 * configuration fields as an aligned text block.
 */
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Targets;
using System.Text;

namespace telmeren.Ikelo
{
    /// <summary>
    /// Utilities for application logging, catching exceptions and tracing components
    /// </summary>
    public static class Logger
    {
        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read by Initialize when it builds the rule, so it must be set before Initialize runs, or
        /// the overload that takes a level must be used.
        /// </summary>
        public static LogLevel LogLevel { get; set; }=LogLevel.Info;

        /// <summary>
        /// Initialize logging
        /// </summary>
        public static void Initialize()
        {
            string logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Application.CompanyName,
                Application.ProductName,
                "Logs");

            // Minute precision means that two starts within the same minute produce the same file
            // name.
            string logFilename = Path.Combine(
                logDir,
                DateTime.Now.ToString("yyyy.MM.dd HH.mm") + ".log");

            var target = new FileTarget
            {
                FileName = logFilename,
                Name = "file",
                Layout = "${time} ${callsite} ${message} ${exception:format=Message,StackTrace}"
            };

            var logConfig = new LoggingConfiguration();
            logConfig.AddTarget("file", target);
            // "*" matches every logger name; events at LogLevel and above reach the target.
            var rule = new LoggingRule("*", LogLevel, target);
            logConfig.LoggingRules.Add(rule);
            LogManager.Configuration = logConfig;
        }

        public static void Initialize(LogLevel logLevel)
        {
            // Assigned first so that the rule built by Initialize uses the new level.
            LogLevel = logLevel;
            Initialize();
        }

        /// <summary>
        /// Starts with two line breaks so that the block begins on a fresh line when placed in a
        /// log message. Each label is padded to 40 characters to align the values. A null
        /// SerialNumber falls back to IkeloID.
        /// </summary>
        public static string GetProductInfo(ConfigFile config)
        {
            StringBuilder strTrace = new StringBuilder();
            strTrace.Append("\r\n");
            strTrace.Append("\r\n");
            int width = 40;

            strTrace.Append("Ikelo ".PadRight(width) + (config.SerialNumber ?? config.IkeloID.ToString()) + "\r\n");
            strTrace.Append("Measurement Type ".PadRight(width) + config.MeasurementType.ToString() + "\r\n");
            strTrace.Append("Production Date: ".PadRight(width) + config.ProductionDate.ToShortDateString() + "\r\n");
            strTrace.Append("License Expire Date: ".PadRight(width) + config.LicenseExpireDate.ToShortDateString() + "\r\n");
            strTrace.Append("Last Calibration Date: ".PadRight(width) + config.CalibrationDate.ToShortDateString() + "\r\n");
            return strTrace.ToString();
        }

        public static void SetLogLevel(LogLevel logLevel)
        {
            LogLevel = logLevel;
            // The earlier rule is removed, so only the new level applies.
            LogManager.Configuration.LoggingRules.Clear();
            var rule = new LoggingRule("*", logLevel, LogManager.Configuration.FindTargetByName("file"));
            LogManager.Configuration.LoggingRules.Add(rule);
            // Loggers made before the change take the new rule only when reconfigured.
            LogManager.ReconfigExistingLoggers();
            nLogger.Info("Log level set to {0}", logLevel);
        }
    }
}
