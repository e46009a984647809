using System.Xml.Linq;
using telmeren.Ikelo.Exceptions;
using telmeren.Ikelo.Hardware;
using telmeren.rLeaf.Serial;
using Device = telmeren.rLeaf.MQTT.rLeafMqtt;

namespace telmeren.Ikelo.Tests;

public class rLeafTests
{
    [Fact]
    public void ParseReadsTheTypesAndTheConfigKeepsThem()
    {
        var serial = Assert.IsType<rLeafSerial>(Hardware.rLeaf.Parse(XElement.Parse("<rLeaf Type=\"SERIAL\" Port=\"4\" />")));
        Assert.Equal(4, serial.Port);
        Assert.Equal(Hardware.rLeaf.Types.SERIAL, serial.Type);
        var mqtt = Assert.IsType<rLeafMqtt>(Hardware.rLeaf.Parse(XElement.Parse("<rLeaf Type=\"MQTT\" User=\"u\" MqttServer=\"localhost\" ID=\"R1\" />")));
        Assert.Equal("localhost", mqtt.MqttServer);
        // No Password attribute leaves Password null.
        Assert.Null(mqtt.Password);
        Assert.Equal(Hardware.rLeaf.Types.MQTT, mqtt.Type);
        Assert.Null(Hardware.rLeaf.Parse(XElement.Parse("<rLeaf Type=\"NONE\" />")));
        // A missing Type is expected to fail with ArgumentException, while a SERIAL element
        // without a Port is expected to fail with ArgumentNullException.
        Assert.Throws<ArgumentException>(() => Hardware.rLeaf.Parse(XElement.Parse("<rLeaf />")));
        Assert.Throws<ArgumentNullException>(() => Hardware.rLeaf.Parse(XElement.Parse("<rLeaf Type=\"SERIAL\" />")));

        TestSettings.Use();
        var config = Settings.Default.Config;
        config.rLeaf = mqtt;
        config.Save();
        var back = Assert.IsType<rLeafMqtt>(Settings.Default.Config.rLeaf);
        // Login was absent from the parsed element, so it reads back null.
        Assert.Equal(("u", "localhost", "R1", (string)null), (back.UserID, back.MqttServer, back.rLeafID, back.Login));

        config.rLeaf = serial;
        config.Save();
        Assert.Equal(4, Assert.IsType<rLeafSerial>(Settings.Default.Config.rLeaf).Port);

        config.rLeaf = null;
        config.Save();
        Assert.Null(Settings.Default.Config.rLeaf);
        // Setting rLeaf to null is expected to remove the element from the saved file, not just
        // empty it.
        Assert.Null(XDocument.Load(config.FileName).Root.Element("rLeaf"));
    }

    [Fact]
    public void SerialModuleSendsTargetsAndPresets()
    {
        using var rig = new Rig();
        // Rig.Dispose clears this variable again.
        Rig.Set("STANDIN_SERIAL_PORTS", "3, 5");
        Assert.Equal(new byte[] { 3, 5 }, rLeafSerial.ListAvailable().Select(a => a.Port).ToArray());

        var none = new rLeafSerial(0);
        none.StartConnection();
        Assert.False(none.IsConnected);
        // Sending targets to a module that did not connect is expected to do nothing rather than
        // throw.
        none.SendNewTargets(new MotorValues(20));

        var module = new rLeafSerial(5);
        int reached = 0;
        module.TargetReached += (s, e) => reached++;
        module.StartConnection();
        Assert.True(module.IsConnected);
        module.SendNewTargets(new MotorValues(33));
        Assert.Equal(33, rLeaf.Serial.rLeaf.TargetsAt(5)[7]);
        module.SetPreset(Hardware.rLeaf.Presets.Firm);
        Assert.Equal(90, rLeaf.Serial.rLeaf.TargetsAt(5)[0]);
        module.SetPreset(Hardware.rLeaf.Presets.Soft);
        Assert.Equal(10, rLeaf.Serial.rLeaf.TargetsAt(5)[3]);
        // Restarting releases the old device, so each target is reported once.
        module.StartConnection();
        module.SetPreset(Hardware.rLeaf.Presets.Medium);
        Assert.Equal(50, rLeaf.Serial.rLeaf.TargetsAt(5)[1]);
        // Four sends are counted: 33, Firm, Soft and Medium; the restart adds none.
        Assert.Equal(4, reached);
        module.Dispose();

        var absent = new rLeafSerial(9);
        absent.StartConnection();
        Assert.False(absent.IsConnected);
    }

    [Fact]
    public void MqttModuleConnectsSendsAndReports()
    {
        var module = new rLeafMqtt { UserID = "station", MqttServer = "localhost", Login = "ikelo", Password = "secret", rLeafID = "R7" };
        // Clearing any one of the five connection fields to null or empty is expected to make
        // StartConnection throw ArgumentNullException.
        foreach (var clear in new Action<rLeafMqtt>[] { m => m.UserID = "", m => m.MqttServer = null, m => m.Login = "", m => m.Password = "", m => m.rLeafID = null })
        {
            var incomplete = new rLeafMqtt { UserID = "station", MqttServer = "localhost", Login = "ikelo", Password = "secret", rLeafID = "R7" };
            clear(incomplete);
            Assert.Throws<ArgumentNullException>(() => incomplete.StartConnection());
        }
        Assert.False(module.IsConnected);

        int reached = 0;
        module.TargetReached += (s, e) => reached++;
        module.StartConnection();
        Assert.True(module.IsConnected);
        var device = Device.Connections.Last();
        // The connection is expected to use port 8883, and the client ID is expected to be "KRE."
        // followed by the Login.
        Assert.Equal(("localhost", 8883, "secret", "R7", "KRE.ikelo"), (device.Url, device.Port, device.Password, device.rLeafID, device.ClientID));
        Assert.StartsWith("station-", device.User);
        // The suffix is the connection's own: the user stored in the settings stays as it was.
        Assert.Equal("station", module.UserID);
        // Both topics are expected to be prefixed by the module's rLeafID.
        Assert.Equal(new[] { "R7/INFO/#", "R7/GET/#" }, device.Topics);

        var targets = new MotorValues(0);
        for (int i = 0; i < 8; i++)
            targets[i] = 10 * i;
        module.SendNewTargets(targets);
        Assert.Equal(new byte[] { 0, 10, 20, 30, 40, 50, 60, 70 }, device.Targets);
        module.SetPreset(Hardware.rLeaf.Presets.Soft);
        Assert.All(device.Targets, t => Assert.Equal(10, t));
        // One count is expected for the explicit targets and one for the preset.
        Assert.Equal(2, reached);

        module.Dispose();
        Assert.False(module.IsConnected);
    }
}
