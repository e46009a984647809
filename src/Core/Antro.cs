/*
 * Holds the body values of a measurement as independent double properties: weight, length, a
 * height and width for each of five body levels (shoulder, sternum, waist, hip, buttocks), and
 * kyphosis and lordosis. Nothing is checked or derived, and every value stays 0 until set.
 */
namespace telmeren.Ikelo.Core
{
    /// <summary>
    /// The body dimensions of a measurement.
    /// </summary>
    public class Antro
    {
        public double Weight { get; set; }
        public double Length { get; set; }
        public double ShoulderHeight { get; set; }
        public double ShoulderWidth { get; set; }
        public double SternumHeight { get; set; }
        public double SternumWidth { get; set; }
        public double WaistHeight { get; set; }
        public double WaistWidth { get; set; }
        public double HipHeight { get; set; }
        public double HipWidth { get; set; }
        public double ButtocksHeight { get; set; }
        public double ButtocksWidth { get; set; }
        public double Kyphosis { get; set; }
        public double Lordosis { get; set; }
    }
}
