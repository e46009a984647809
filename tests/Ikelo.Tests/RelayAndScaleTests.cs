/*
 * Tests the relay switch and the weight scale against a Rig fixture disposed at the end of each
 * test. Rig.Set changes what the hardware reports, Rig.Output reads a digital output back, and
 * RemoveCamera takes a camera away. The scale facts also check the reading logger through an
 * in-memory NLog target, and the reset flow through a recording splash that answers its question.
 */
using System.Xml.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using telmeren.Hardware.DAQ;
using telmeren.Ikelo.Forms;
using telmeren.Ikelo.Hardware;

namespace telmeren.Ikelo.Tests;

public class RelayAndScaleTests
{
    [Fact]
    public void RelaySwitchDrivesItsOutputAndFindsTheCameraRelay()
    {
        // The rig puts the cameras on output 2.
        using var rig = new Rig(relayOutput: 2);
        var relay = Settings.Default.Config.RelaySwitch;
        relay.Channel = 5;
        relay.SetOn();
        Assert.True(Rig.Output(5));
        relay.SetOff();
        Assert.False(Rig.Output(5));

        // The cameras start without power: every output is pulsed, then each is tried in turn.
        new LabjackU3().SetDigitalOutput(2, true);
        Assert.Empty(Camera.ConnectedCameras());
        Assert.True(relay.AutoDetect());
        Assert.Equal(2, relay.Channel);
        Assert.False(Rig.Output(2));
        Assert.Equal(2, Camera.ConnectedCameras().Length);

        // No output cuts the cameras.
        Rig.Set("STANDIN_CAMERA_RELAY", "12");
        Assert.Throws<Exception>(() => new RelaySwitch(1));
    }

    [Fact]
    public void RelaySwitchAnswersFalseWhenNoCameraComesBack()
    {
        using var rig = new Rig(relayOutput: 2);
        rig.RemoveCamera("webcam-left");
        rig.RemoveCamera("webcam-right");
        // With both cameras removed, none comes back, so AutoDetect returns false.
        Assert.False(new RelaySwitch(1, 0).AutoDetect());
    }

    [Fact]
    public void RelaySwitchXmlAndConfigFallbacks()
    {
        // Channel and serial survive a round trip through XML; a serial of -1 is refused.
        var relay = RelaySwitch.ParseXml(new RelaySwitch(7, 3).SaveToXml());
        Assert.Equal("7", relay.SerialNumber);
        Assert.Equal(3, relay.Channel);
        Assert.Throws<Exception>(() => RelaySwitch.ParseXml(XElement.Parse("<RelaySwitch Serial=\"-1\" Channel=\"1\" />")));

        // A broken element: the Cameras ResetSwitch, else the channel opposite the scale's.
        Assert.Equal(6, ConfigFileTests.Shipped(r => { r.Element("RelaySwitch").SetAttributeValue("Serial", "x"); r.Element("Cameras").SetAttributeValue("ResetSwitch", "6"); }).RelaySwitch.Channel);
        var broken = ConfigFileTests.Shipped(r => r.Element("RelaySwitch").SetAttributeValue("Serial", "-1"));
        Assert.Equal(0, broken.RelaySwitch.Channel);
        Assert.Equal("1", broken.RelaySwitch.SerialNumber);
        Assert.Equal(4, ConfigFileTests.Shipped(r => { r.Element("RelaySwitch").SetAttributeValue("Serial", "x"); r.Element("WeightScale").Element("Channel").Value = "0"; }).RelaySwitch.Channel);
        // An absent element: built from ResetSwitch, left unset without it, none above 255.
        Assert.Equal(9, ConfigFileTests.Shipped(r => { r.Element("RelaySwitch").Remove(); r.Element("Cameras").SetAttributeValue("ResetSwitch", "9"); }).RelaySwitch.Channel);
        Assert.Null(ConfigFileTests.Shipped(r => r.Element("RelaySwitch").Remove()).RelaySwitch);
        Assert.Null(ConfigFileTests.Shipped(r => { r.Element("RelaySwitch").Remove(); r.Element("Cameras").SetAttributeValue("ResetSwitch", "300"); }).RelaySwitch);
    }

    [Fact]
    public void WeightScaleAveragesAndTheLoggerWritesEachReading()
    {
        using var rig = new Rig();
        // Weight is voltage × 500 + offset: 0.1 × 500 - 3 = 47.
        Rig.Set("STANDIN_SCALE_VOLTAGE", "0.1");
        var scale = Settings.Default.Config.WeightScale;
        scale.Offset = -3;
        Assert.Equal(47, scale.GetWeight(), 9);

        var factory = new LogFactory();
        var memory = new MemoryTarget { Layout = "${level}|${message}" };
        var config = new LoggingConfiguration(factory);
        config.AddRuleForAllLevels(memory);
        factory.Configuration = config;

        // Constructing the logger writes one Info line at once: the date and time, then the
        // voltage, offset and factor; commas are replaced so the check passes in any culture.
        var logger = new WeightScaleLogger(scale, factory.GetLogger("scale"));
        var line = Assert.Single(memory.Logs).Split('|');
        Assert.Equal("Info", line[0]);
        var fields = line[1].Split(';');
        Assert.Equal(DateTime.Now.ToShortDateString(), fields[0].Split(' ')[0]);
        Assert.Equal(new[] { "0.1", "-3", "500" }, fields.Skip(1).Select(f => f.Replace(',', '.')).ToArray());
        logger.Stop();
        logger.Start();
        logger.Stop();

        // An unreadable voltage is logged as an Error line starting "problem".
        Rig.Set("STANDIN_SCALE_VOLTAGE", "not a number");
        new WeightScaleLogger(scale, factory.GetLogger("scale")).Stop();
        Assert.StartsWith("Error|problem", memory.Logs.Last());
    }

    [Fact]
    public void WeightScaleResetZeroesAnEmptyScaleAndAsksWhenSomeoneIsOnIt()
    {
        using var rig = new Rig();
        var scale = Settings.Default.Config.WeightScale;
        var splash = new Ui.RecordingSplash();
        Splasher.SplashScreen = splash;

        // 0.01 V reads as 5, so the reset sets the offset to -5 and the weight to 0.
        Rig.Set("STANDIN_SCALE_VOLTAGE", "0.01");
        Assert.True(new WeightScaleReset(scale).Go());
        Assert.Equal(-5, scale.Offset, 9);
        Assert.Equal(0, scale.GetWeight(1), 9);

        // Someone on the scale: No gives up, Yes measures again once the scale is cleared.
        Rig.Set("STANDIN_SCALE_VOLTAGE", "0.2");
        using (Ui.Answer("btnNo"))
            Assert.False(new WeightScaleReset(scale).Go());
        Assert.Equal(-5, scale.Offset, 9);
        Assert.Equal(new[] { false }, splash.TopMost);

        // Yes runs the given action, which clears the scale to 0.02 V before it measures again,
        // giving an offset of -10.
        using (Ui.Answer("btnYes", () => Rig.Set("STANDIN_SCALE_VOLTAGE", "0.02")))
            Assert.True(new WeightScaleReset(scale).Go());
        Assert.Equal(-10, scale.Offset, 9);

        Rig.Set("STANDIN_SCALE_VOLTAGE", "0.2");
        // Go(false) does not ask and zeroes whatever is on the scale: -100.
        Assert.True(new WeightScaleReset(scale).Go(false));
        Assert.Equal(-100, scale.Offset, 9);
        // Clears the splash so other tests do not see it.
        Splasher.SplashScreen = null;
    }
}
