/*
 * Carries one measurement's Info to event handlers; it is null when several are added at once.
 */
using System;

namespace telmeren.Ikelo.Data
{
    public class MeasurementEventArgs : EventArgs
    {
        public Measurement.Info? Info { get; private set; }

        public MeasurementEventArgs(Measurement.Info? m)
        {
            Info = m;
        }
    }
}
