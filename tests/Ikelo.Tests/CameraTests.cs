/*
 * Tests the program's camera layer on a simulated rig: the connection check that power-cycles a
 * hung camera through a relay channel, initialisation that binds the configured device paths to
 * video sources, brightness auto-calibration, and the XML round trip of camera properties. Each
 * test builds a Rig in a using block, so its cameras and relay outputs last only for that test.
 * The tests read and change the shared Settings.Default.Config, which is why the assembly runs
 * them one at a time.
 */
using System.Xml.Linq;
using telmeren.Hardware.Webcam;
using telmeren.Ikelo.Exceptions;
using telmeren.Ikelo.Hardware;

namespace telmeren.Ikelo.Tests;

public class CameraTests
{
    [Fact]
    public void ConnectionCheckReconnectsThroughTheRelay()
    {
        // The rig's relay output and the config's relay channel are both 3, so the check's pulse
        // reaches the output that the watcher below polls.
        using var rig = new Rig(relayOutput: 3);
        var config = Settings.Default.Config;
        config.RelaySwitch.Channel = 3;
        Assert.True(config.CameraLeft.IsConnected());
        Assert.Equal(new[] { "webcam-left", "webcam-right" }, Camera.ConnectedCameras());
        Assert.True(new CameraConnectionCheck(config).Check());

        // The right camera hangs until its power is cut by the relay.
        rig.RemoveCamera("webcam-right");
        // Check blocks while the right camera is missing, so the camera has to come back from
        // another thread: the watcher waits for output 3 to go high and then re-adds the camera,
        // as a power cycle would.
        bool pulsed = false;
        var watcher = Task.Run(() =>
        {
            while (!Rig.Output(3))
                Thread.Sleep(20);
            pulsed = true;
            rig.AddCamera("webcam-right", Color.Gray);
        });
        Assert.True(new CameraConnectionCheck(config).Check());
        // Check returned only after the pulse, and the output is low again, so the check switches
        // the relay back off before it returns.
        Assert.True(pulsed);
        Assert.False(Rig.Output(3));
        // The watcher is awaited before the camera is removed again, so it cannot re-add the
        // camera during the failing case.
        watcher.Wait();

        // A relay that cannot be switched.
        rig.RemoveCamera("webcam-right");
        // Clearing this variable leaves the relay unswitchable; with the camera still gone, Check
        // gives false instead of waiting.
        Rig.Set("STANDIN_CAMERA_RELAY", null);
        Assert.False(new CameraConnectionCheck(config).Check());
    }

    [Fact]
    public void InitialisationBindsTheConfiguredCameras()
    {
        // A third camera that is not in the config is listed first, so Initialise must match the
        // configured paths and not take the cameras in order.
        using var rig = new Rig(0, "a-camera", "webcam-left", "webcam-right");
        var config = Settings.Default.Config;
        config.CameraLeft.FrameSize = new Size(32, 24);
        // Left starts on the unconfigured camera; Initialise moves it to "webcam-left", which is
        // device number 1 in the rig's list.
        using var left = new VideoSourceControl("a-camera");
        using var right = new VideoSourceControl();
        left.Start();
        var init = new CameraInitialisation(left, right, config.CameraLeft, config.CameraRight);

        Assert.True(init.Initialise());
        Assert.Equal("webcam-left", left.DevicePath);
        Assert.Equal(1, left.DeviceNumber);
        Assert.Equal(new Size(32, 24), left.FrameSize);
        Assert.Equal(RotateFlipType.Rotate270FlipNone, right.RotateFlip);
        // A 32x24 frame comes out as 24x32, so a quarter-turn rotation is applied to the left
        // capture.
        Assert.Equal(new Size(24, 32), left.CaptureImage().Size);

        left.VideoProcessingSettings.Gain.Value = 7;
        left.CameraSettings.Exposure.Value = -2;
        config.CameraLeft.Contrast = 40;
        // Values set by hand are discarded by ResetCameraSettings: gain goes back to 50 and
        // exposure to its range default, while configured values such as the new contrast of 40
        // are applied.
        init = new CameraInitialisation(left, right, config.CameraLeft, config.CameraRight);
        init.ResetCameraSettings();
        Assert.Equal(50, left.VideoProcessingSettings.Gain.Value);
        Assert.Equal(left.CameraSettings.Exposure.ValueRange.Default, left.CameraSettings.Exposure.Value);
        Assert.Equal(CameraSettings.Property.Mode.Manual, left.CameraSettings.Exposure.PropertyMode);
        Assert.Equal(CameraSettings.Property.Mode.Manual, right.CameraSettings.Focus.PropertyMode);
        Assert.Equal(40, left.VideoProcessingSettings.Contrast.Value);
        Assert.Equal(52, right.VideoProcessingSettings.Saturation.Value);
        Assert.Equal(127, right.VideoProcessingSettings.Brightness.Value);

        rig.RemoveCamera("webcam-right");
        // One configured camera missing out of two left gives a connection error; with only one
        // camera left, the camera count is checked first and fails.
        Assert.Throws<CameraConnectionException>(() => init.Initialise());
        rig.RemoveCamera("a-camera");
        Assert.Throws<WrongNumberCamerasConnectedException>(() => init.Initialise());
    }

    [Fact]
    public void AutoCalibrationTunesGainToTheTarget()
    {
        using var rig = new Rig();
        var cam = new VideoSourceControl("webcam-left");
        var steps = new List<int>();
        CameraAutoCalibration.CameraSettingEventArgs finished = null;
        var calibration = new CameraAutoCalibration(ref cam, new Rectangle(10, 10, 20, 20));
        calibration.Updated += (s, e) => steps.Add(e.Value);
        calibration.Finished += (s, e) => finished = e;

        // The calibration aims for a brightness of 110, measured inside the 20x20 rectangle given
        // above.
        calibration.Go(110);

        // The second update lands within 5 of the target, and the run stops there.
        Assert.Equal(2, steps.Count);
        Assert.InRange(steps[1], 105, 115);
        // Finished reports the brightness reached, not the one it started from.
        Assert.Equal(steps[1], finished.Value);
        Assert.NotNull(finished.Image);
        Assert.Equal(53, finished.Gain);
        Assert.Equal(cam.CameraSettings.Exposure.ValueRange.Default, finished.Exposure);

        // A black camera: exposure runs to its limit, then gain leaves its band.
        rig.AddCamera("dark", Color.Black);
        var dark = new VideoSourceControl("dark");
        steps.Clear();
        calibration = new CameraAutoCalibration(ref dark, new Rectangle(0, 0, 8, 8));
        calibration.Updated += (s, e) => steps.Add(e.Exposure);
        // Here each update records the exposure, so the 11 steps count the exposure changes made
        // on the way to its minimum.
        calibration.Go(110);
        Assert.Equal(dark.CameraSettings.Exposure.ValueRange.Min, dark.CameraSettings.Exposure.Value);
        Assert.True(dark.VideoProcessingSettings.Gain.Value > 120);
        Assert.Equal(11, steps.Count);
    }

    [Fact]
    public void CameraPropertiesRoundTripAndLiveInTheConfig()
    {
        var shirt = CameraProperties.DefaultShirt;
        var backlight = CameraProperties.DefaultBacklight;
        // The two defaults differ only in exposure, -6 against -9; once that is copied across,
        // their XML is identical.
        Assert.Equal(-6, shirt.Exposure);
        Assert.Equal(-9, backlight.Exposure);
        backlight.Exposure = shirt.Exposure;
        Assert.Equal(shirt.SaveToXml().ToString(), backlight.SaveToXml().ToString());

        shirt.Gain = 12;
        shirt.FocusPropertyMode = CameraSettings.Property.Mode.Auto;
        var back = CameraProperties.ParseFromXml(XElement.Parse(shirt.SaveToXml().ToString()));
        Assert.Equal(shirt.SaveToXml().ToString(), back.SaveToXml().ToString());
        // An element with no children cannot be parsed.
        Assert.Throws<NullReferenceException>(() => CameraProperties.ParseFromXml(new XElement("CameraProperties")));

        // With fresh test settings no camera properties are stored, so the saved ones can only
        // come from the Save below.
        TestSettings.Use();
        var config = Settings.Default.Config;
        Assert.Null(config.CameraProperties);
        config.CameraProperties = shirt;
        config.Save();
        var again = Settings.Default.Config;
        Assert.Equal(12, again.CameraProperties.Gain);
        Assert.Equal(CameraSettings.Property.Mode.Auto, again.CameraProperties.FocusPropertyMode);
    }
}
