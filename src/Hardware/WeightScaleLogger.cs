/*
 * Writes the scale's voltage, offset and gain to an NLog logger once when it is constructed and
 * then on every timer tick. Starting and stopping control only the periodic logging.
 */
using System;
using NLog;
using telmeren.Hardware.WeightScale;
using System.Timers;

namespace telmeren.Ikelo.Hardware
{
    public class WeightScaleLogger
    {
        private WeightScale ws;
        private NLog.Logger logger;
        private System.Timers.Timer timer;
        /// <summary>
        /// The timer reads this value only in the constructor, so changing it afterwards does not
        /// alter the logging period.
        /// </summary>
        public int Interval = 60000;

        public WeightScaleLogger(WeightScale ws, NLog.Logger logger)
        {
            this.ws = ws;
            this.logger = logger;

            //first log
            this.LogScaleMethod();

            timer = new System.Timers.Timer(Interval);
            timer.Elapsed += Timer_Elapsed;
            // The timer is already running once the constructor returns. Start is needed only to
            // resume after Stop.
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //log every interval
            this.LogScaleMethod();
        }

        private void LogScaleMethod()
        {
            try
            {
                // Writes one semicolon-separated line: date and time, voltage, offset, gain.
                logger.Info(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ";" + ws.GetVoltage() + ";" + ws.Offset + ";" + ws.Gain);
            }
            catch (Exception ex)
            {
                // Any failure is logged and not rethrown, so one bad reading does not stop the
                // later ticks.
                logger.Error(ex, "problem");
            }
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}
