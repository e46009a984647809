/*
 * Reads the weight from a LabJack U3 scale by averaging several readings, and adds a
 * CalibrationDate property. Each GetWeight call blocks for at least 1.25 s.
 */
using telmeren.Math;
using System;

namespace telmeren.Ikelo.Hardware
{
    public class WeightScale : telmeren.Hardware.WeightScale.LabjackU3Scale, IDisposable
    {
        public WeightScale()
            : base()
        {

        }

        public WeightScale(int serialNumber, byte channel)
            : base(serialNumber, channel)
        {

        }

        public DateTime CalibrationDate { get; set; }

        public override double GetWeight()
        {
            int averageCount = 5;
            MovingAverage movingAverage = new MovingAverage(averageCount);

            // Five readings, each followed by a 250 ms sleep. The MovingAverage window equals the
            // count, so the result is the average over exactly these five.
            for (int i = 0; i < averageCount; i++)
            {
                movingAverage.AddValue(base.GetWeight(20));
                System.Threading.Thread.Sleep(250);
            }

            return movingAverage.Average;
        }
    }

}
