/*
 * Drives an rLeaf device over MQTT, using either a local broker or a private one chosen by Type.
 * StartConnection must be called before SendNewTargets or SetPreset, because it creates the device
 * those methods use. It checks the settings, replaces any earlier device, connects and subscribes
 * to the device's topics. Parse and SaveToXml read and write the same attribute names, so a saved
 * element can be parsed back.
 */
using System;
using System.Xml.Linq;

namespace telmeren.Ikelo.Hardware
{
    public class rLeafMqtt : rLeaf
    {
        private telmeren.rLeaf.MQTT.MqttBroker localMqttBroker;
        private telmeren.rLeaf.MQTT.rLeafMqtt device;

        public string UserID { get; set; }
        public string MqttServer { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string rLeafID { get; set; }

        public override void StartConnection()
        {
            // Each of the five settings must be non-empty before anything is connected.
            if(string.IsNullOrEmpty(UserID))
                throw new ArgumentNullException("User not set");
            if(string.IsNullOrEmpty(MqttServer))
                throw new ArgumentNullException("Mqtt Server not set");
            if(string.IsNullOrEmpty(Login))
                throw new ArgumentNullException("Mqtt Login not set");
            if(string.IsNullOrEmpty(Password))
                throw new ArgumentNullException("Mqtt Password not set");
            if (string.IsNullOrEmpty(rLeafID))
                throw new ArgumentNullException("rLeaf ID not set");

            // A device from an earlier call is disconnected before it is replaced.
            device?.Disconnect();
            device = new telmeren.rLeaf.MQTT.rLeafMqtt();
            device.TargetReached += Mqtt_TargetReached;

            // For a Type other than MQTT_LOCAL or MQTT, this stays null. The property access
            // inside the try then throws, and that surfaces as rLeafConnectionException.
            telmeren.rLeaf.MQTT.MqttBrokerInfo mqttBrokerInfo = null;
            if (Type == Types.MQTT_LOCAL)
            {
                localMqttBroker.Start();
                mqttBrokerInfo = new telmeren.rLeaf.MQTT.MqttBrokerInfo()
                {
                    Name = "LOCAL",
                    Port = 1883,
                    Type = telmeren.rLeaf.MQTT.MqttBrokerInfo.Types.Local,
                    URL = "127.0.0.1",
                    User = "ikelo",
                    Password = "<LOCAL_MQTT_PASSWORD>"
                };
            }
            else if (Type == Types.MQTT)
            {
                // Port 8883 is the standard MQTT-over-TLS port, and the server and credentials
                // come from the properties.
                mqttBrokerInfo = new telmeren.rLeaf.MQTT.MqttBrokerInfo()
                {
                    Name = "mqtt.broker.example",
                    Port = 8883,
                    Type = telmeren.rLeaf.MQTT.MqttBrokerInfo.Types.Private,
                    URL = MqttServer,
                    User = Login,
                    Password = Password
                };
            }

            try
            {
                var clientID = "KRE." + mqttBrokerInfo.User;
                // Each connection gets its own "-yyyyMMddHHmmss" suffix; UserID itself, which
                // SaveToXml stores, stays as set.
                var userID = UserID + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");

                // A false result is thrown inside the try, so the catch rewraps it as "Error
                // connecting to rLeaf" with the first exception as its inner exception.
                if (!device.Connect(userID, rLeafID, mqttBrokerInfo.URL, mqttBrokerInfo.Port, clientID, mqttBrokerInfo.Password))
                    throw new Exceptions.rLeafConnectionException("Could not connect to rLeaf with specified properties");
            }
            catch (Exception ex)
            {
                throw new Exceptions.rLeafConnectionException("Error connecting to rLeaf", ex);
            }

            // '#' is the MQTT multi-level wildcard, so every topic under INFO and GET for this
            // device is received.
            device.Subscribe(rLeafID + "/INFO/#");
            device.Subscribe(rLeafID + "/GET/#");

            System.Threading.Thread.Sleep(1000);
        }

        private void Mqtt_TargetReached(object sender, telmeren.rLeaf.StatusEventArgs e)
        {
            // Only a true status is forwarded as a reached target.
            if (e.Status)
                OnTargetReached();
        }

        public override bool IsConnected
        {
            get
            {
                if (device == null)
                    return false;
                // Both the broker link and the device link must be up.
                return device.IsConnectedToMQTT & device.IsConnectedToRLeaf;
            }
        }

        public override void Dispose()
        {
            device?.Disconnect();
        }

        public override void SendNewTargets(telmeren.rLeaf.Serial.MotorValues targets)
        {
            byte[] mqttTargets = new byte[8];

            // Format the targets
            for(int i = 0; i < 8; i++)
            {
                // The cast keeps only the low 8 bits, so any value above 255 wraps around.
                mqttTargets[i] = (byte)targets[i];
            }

            device.SetTargets(mqttTargets);
        }

        public static rLeafMqtt Parse(XElement x)
        {
            // An absent attribute leaves its property null, which StartConnection later rejects.
            return new rLeafMqtt()
            {
                UserID = x.Attribute("User")?.Value,
                MqttServer = x.Attribute("MqttServer")?.Value,
                Login = x.Attribute("Login")?.Value,
                Password = x.Attribute("Password")?.Value,
                rLeafID = x.Attribute("ID")?.Value
            };
        }

        internal override XElement SaveToXml()
        {
            var xml = new XElement("rLeaf",
                new XAttribute("Type", "MQTT"));

            // Empty settings are left out rather than written as empty attributes.
            if (!string.IsNullOrEmpty(UserID))
                xml.Add(new XAttribute("User", UserID));

            if (!string.IsNullOrEmpty(MqttServer))
                xml.Add(new XAttribute("MqttServer", MqttServer));

            if (!string.IsNullOrEmpty(Login))
                xml.Add(new XAttribute("Login", Login));

            if (!string.IsNullOrEmpty(Password))
                xml.Add(new XAttribute("Password", Password));

            if (!string.IsNullOrEmpty(rLeafID))
                xml.Add(new XAttribute("ID", rLeafID));

            return xml;
        }

        public override void SetPreset(Presets preset)
        {
            // Any preset other than Soft, Medium or Firm falls back to Medium.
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

            // Every one of the eight motors gets the same preset value.
            byte[] pos = new byte[8];
            for (int i = 0; i < 8; i++)
                pos[i] = p;
            device.SetTargets(pos);
        }
    }
}
