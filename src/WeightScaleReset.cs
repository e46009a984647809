using telmeren.Ikelo.Forms;
using telmeren.Ikelo.Hardware;
using telmeren.Ikelo.Properties;
using telmeren.Math;

namespace telmeren.Ikelo
{
    /// <summary>
    /// Reset offset of weight scale => set weightscale to zero
    /// </summary>
    public class WeightScaleReset
    {
        /// <summary>
        /// Backing field for Weight Scale instance
        /// </summary>
        private WeightScale ws;

        /// <summary>
        /// Constructor with parameter
        /// </summary>
        /// <param name="ws">Weight Scale</param>
        public WeightScaleReset(WeightScale ws)
        {
            this.ws = ws;
        }

        /// <summary>
        /// Look at weight scale data. If the weight deviates from 0, the offset of the scale is recalculated.
        /// This means the zero-load point shifts and the scale will set a weight measure to 0. 
        /// </summary>
        /// <returns>User correctly cleared the person on the scale</returns>
        public bool Go(bool checkIfPersonOnScale=true)
        {
            // Five readings 250 ms apart, about 1.25 s in all, smooth out sway before the average
            // is used.
            int numMeasurements = 5;
            MovingAverage movingAverageVoltage = new MovingAverage(numMeasurements);
            for (int i = 0; i < numMeasurements; i++)
            {
                movingAverageVoltage.AddValue(ws.GetVoltage());
                System.Threading.Thread.Sleep(250);
            }
            double weightAverageVoltage = movingAverageVoltage.Average;
            // Weight = voltage × gain + offset; e.g. 0.02 V × 500 + (-3) gives 7.
            double currentWeight = weightAverageVoltage * ws.Gain + ws.Offset;
            if (checkIfPersonOnScale)
            {
                if (currentWeight < 10)
                {
                    // A weight below 10 means nobody is on the scale, that's good
                    ws.Offset = -weightAverageVoltage * ws.Gain;
                    return true;
                }
                else
                {
                    // Drops the splash screen's top-most state so the prompt is not hidden behind
                    // it.
                    Splasher.TopMostValue = false;
                    Prompt dialog = new Prompt(Resources.ErrorWeightScaleResetOffset, PromptButton.YesNo);
                    if (dialog.ShowDialog() == DialogResult.No)
                    {
                        return false;
                    }
                    else
                    {
                        // Yes measures again; this repeats until the scale reads under 10 or the
                        // user answers No.
                        return Go(true);
                    }
                }
            }
            else
            {
                ws.Offset = -weightAverageVoltage * ws.Gain;
                return true;
            }
            

        }
    }
}
