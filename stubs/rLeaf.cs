// Plain stand-in for the maker's rLeaf firmness module libraries (serial and MQTT), a device.
// Serial: the Arduinos are on the port numbers listed in STANDIN_SERIAL_PORTS (comma separated);
// an rLeaf is connected when its port is listed. MQTT: no broker is contacted; Connect records
// its arguments and the module reports each target as reached.
namespace telmeren.Hardware.Serial
{
    public class Arduino
    {
        public string Name { get; set; }
        public byte Port { get; }
        public int Baud { get; }

        public Arduino(byte port, int baud)
        {
            Port = port;
            Baud = baud;
            Name = "Arduino COM" + port;
        }

        internal static byte[] ListedPorts() =>
            (Environment.GetEnvironmentVariable("STANDIN_SERIAL_PORTS") ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => byte.Parse(p.Trim())).ToArray();
    }
}

namespace telmeren.rLeaf
{
    public class StatusEventArgs : EventArgs
    {
        public bool Status { get; }

        public StatusEventArgs(bool status)
        {
            Status = status;
        }
    }
}

namespace telmeren.rLeaf.Serial
{
    using telmeren.Hardware.Serial;

    /// <summary>
    /// Target positions of the eight motors.
    /// </summary>
    public class MotorValues
    {
        private readonly int[] values = new int[8];

        public MotorValues(int value)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = value;
        }

        public int this[int index]
        {
            get => values[index];
            set => values[index] = value;
        }
    }

    public class rLeaf : IDisposable
    {
        private static readonly Dictionary<byte, MotorValues> reached = new();
        private readonly Arduino arduino;
        private MotorValues targets;

        /// <summary>
        /// The last targets that reached the module on a port, null when none did.
        /// </summary>
        public static MotorValues TargetsAt(byte port)
        {
            lock (reached)
                return reached.TryGetValue(port, out var t) ? t : null;
        }

        public event EventHandler TargetReached;

        public rLeaf(Arduino arduino)
        {
            this.arduino = arduino;
        }

        public bool IsConnencted => arduino != null && Arduino.ListedPorts().Contains(arduino.Port);

        /// <summary>
        /// Setting targets moves the motors; a connected module reports them reached.
        /// </summary>
        public MotorValues Targets
        {
            get => targets;
            set
            {
                targets = value;
                if (!IsConnencted)
                    return;
                lock (reached)
                    reached[arduino.Port] = value;
                TargetReached?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose() { }

        public static Arduino[] ListAll() => Arduino.ListedPorts().Select(p => new Arduino(p, 9600)).ToArray();
    }
}

namespace telmeren.rLeaf.MQTT
{
    public class MqttBrokerInfo
    {
        public enum Types { Local, Private }

        public string Name { get; set; }
        public int Port { get; set; }
        public Types Type { get; set; }
        public string URL { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public class MqttBroker
    {
        public bool IsRunning { get; private set; }

        public void Start() => IsRunning = true;
    }

    public class rLeafMqtt
    {
        /// <summary>
        /// Every module connection made, as a broker would see them.
        /// </summary>
        public static List<rLeafMqtt> Connections { get; } = new();

        public event EventHandler<StatusEventArgs> TargetReached;

        public string User { get; private set; }
        public string rLeafID { get; private set; }
        public string Url { get; private set; }
        public int Port { get; private set; }
        public string ClientID { get; private set; }
        public string Password { get; private set; }
        public List<string> Topics { get; } = new();
        public byte[] Targets { get; private set; }
        public bool IsConnectedToMQTT { get; private set; }
        public bool IsConnectedToRLeaf { get; private set; }

        public bool Connect(string user, string id, string url, int port, string clientID, string password)
        {
            User = user;
            rLeafID = id;
            Url = url;
            Port = port;
            ClientID = clientID;
            Password = password;
            IsConnectedToMQTT = IsConnectedToRLeaf = true;
            lock (Connections)
                Connections.Add(this);
            return true;
        }

        public void Subscribe(string topic) => Topics.Add(topic);

        public void SetTargets(byte[] targets)
        {
            Targets = targets;
            TargetReached?.Invoke(this, new StatusEventArgs(true));
        }

        public void Disconnect() => IsConnectedToMQTT = IsConnectedToRLeaf = false;
    }
}
