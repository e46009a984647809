/*
 * Drives an rLeaf device attached to a serial port through an Arduino link at 9600 baud.
 * StartConnection disposes any earlier device and opens a new one unless the port is 0. When the
 * port is 0 the device stays null. IsConnected is then false, and SendNewTargets and SetPreset do
 * nothing.
 */
using System;
using System.Xml.Linq;
using NLog;

namespace telmeren.Ikelo.Hardware
{
    public class rLeafSerial : rLeaf
    {
        private telmeren.rLeaf.Serial.rLeaf device;

        private readonly byte port;

        public rLeafSerial(byte port)
        {
            this.port = port;
        }

        public override void StartConnection()
        {
            if (device != null)
            {
                // The handler is removed before disposal so that a device being discarded cannot
                // raise TargetReached on this object.
                device.TargetReached -= Device_TargetReached;
                device.Dispose();
                device = null;
            }

            // The parameterless constructor leaves the port at 0, so such an instance never opens
            // a device.
            if (port != 0)
            {
                device = new telmeren.rLeaf.Serial.rLeaf(new telmeren.Hardware.Serial.Arduino(port, 9600));
                device.TargetReached += Device_TargetReached;
            }
        }

        public byte Port => port;

        protected void Device_TargetReached(object sender, EventArgs e)
        {
            logger.Info("Target reached");
            OnTargetReached();
        }

        public override bool IsConnected => device != null && device.IsConnencted;

        public rLeafSerial() { }

        public override void SendNewTargets(telmeren.rLeaf.Serial.MotorValues targets)
        {
            if (device != null)
            {
                logger.Info("rLeaf - Send new Targets");
                // The assignment is skipped when no device exists, so targets sent before a
                // connection are dropped.
                device.Targets = targets;
            }
        }

        public override void Dispose()
        {
            if (device != null)
                device.Dispose();
        }

        internal override XElement SaveToXml()
        {
            // Only the port is saved; the device is rebuilt from it on the next StartConnection.
            return new XElement("rLeaf",
                new XAttribute("Type", "SERIAL"),
                new XAttribute("Port", Port));
        }

        public override void SetPreset(Presets preset)
        {
            byte p = (byte)Presets.Medium;
            switch (preset)
            {
                case Presets.Soft:
                    p = (byte)Presets.Soft;
                    break;
                case Presets.Medium:
                    p = (byte)Presets.Medium;
                    break;
                case Presets.Firm:
                    p = (byte)Presets.Firm;
                    break;
            }

            // MotorValues is built from the single preset byte, in place of the eight-element
            // array used by the MQTT version.
            SendNewTargets(new telmeren.rLeaf.Serial.MotorValues(p));
        }

        /// <summary>
        /// Retrieves a list of all available serial ports
        /// </summary>
        /// <returns>An array of Arduinoobjects polulated with name (Arduino.Name) and COM port (Arduino.Port)</returns>
        public static telmeren.Hardware.Serial.Arduino[] ListAvailable()
        {
            // The list is returned as built by the rLeaf serial library.
            return telmeren.rLeaf.Serial.rLeaf.ListAll();
        }

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
    }
}
