// Plain stand-in for a LabJack U3 data acquisition box (a device), not a driver.
// The box is attached while STANDIN_CAMERA_RELAY is set (the number of the digital output wired
// to the camera power relay); its digital outputs are shared by every LabjackU3 instance.
// The weight scale on its analog input reads STANDIN_SCALE_VOLTAGE, in volts (0 when unset).
using System.Globalization;

namespace telmeren.Hardware.DAQ
{
    public class LabjackU3
    {
        /// <summary>
        /// The serial number of the one stand-in box, which answers to any serial number.
        /// </summary>
        public const int StandInSerialNumber = 1;

        private static readonly Dictionary<int, bool> outputs = new();

        public class ConnectionException : Exception
        {
            public ConnectionException(string message) : base(message) { }
        }

        public int SerialNumber { get; }

        /// <summary>
        /// The first available box.
        /// </summary>
        public LabjackU3() : this(StandInSerialNumber) { }

        public LabjackU3(int serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public bool IsConnected => Environment.GetEnvironmentVariable("STANDIN_CAMERA_RELAY") != null;

        /// <summary>
        /// The output of the camera relay, -1 when the box is not attached.
        /// </summary>
        public static int RelayOutput => int.TryParse(Environment.GetEnvironmentVariable("STANDIN_CAMERA_RELAY"), out int ch) ? ch : -1;

        public void SetDigitalOutput(int channel, bool state)
        {
            if (!IsConnected)
                throw new ConnectionException("No LabJack U3 with serial number " + SerialNumber + " found");
            lock (outputs)
                outputs[channel] = state;
        }

        public bool GetDigitalOutput(int channel)
        {
            lock (outputs)
                return outputs.TryGetValue(channel, out bool state) && state;
        }
    }
}

namespace telmeren.Hardware.WeightScale
{
    /// <summary>
    /// A load cell on an analog input of the LabJack: weight = voltage × Gain + Offset.
    /// </summary>
    public class LabjackU3Scale : IDisposable
    {
        public int SerialNumber { get; set; }
        public byte Channel { get; set; }
        public double Gain { get; set; } = 1;
        public double Offset { get; set; }

        public LabjackU3Scale() : this(DAQ.LabjackU3.StandInSerialNumber, 0) { }

        public LabjackU3Scale(int serialNumber, byte channel)
        {
            SerialNumber = serialNumber;
            Channel = channel;
        }

        public double GetVoltage()
        {
            string value = Environment.GetEnvironmentVariable("STANDIN_SCALE_VOLTAGE");
            return value == null ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The average voltage of that many readings, times Gain, plus Offset.
        /// </summary>
        public double GetWeight(int samples)
        {
            double sum = 0;
            for (int i = 0; i < samples; i++)
                sum += GetVoltage();
            return sum / samples * Gain + Offset;
        }

        public virtual double GetWeight() => GetWeight(1);

        public void Dispose() { }
    }
}
