using telmeren.Hardware.DAQ;

namespace telmeren.Ikelo.Tests;

/// <summary>
/// The stand-in station: a folder of camera images, the LabJack with its relay output, the
/// scale's voltage and the serial ports, set through the stand-ins' environment variables.
/// </summary>
public sealed class Rig : IDisposable
{
    public string Cameras { get; } = TestSettings.NewFolder();

    public Rig(int relayOutput = 0, params string[] cameras)
    {
        TestSettings.Use();
        Environment.SetEnvironmentVariable("STANDIN_CAMERAS", Cameras);
        Environment.SetEnvironmentVariable("STANDIN_CAMERA_RELAY", relayOutput.ToString());
        for (int ch = 0; ch < 16; ch++)
            new LabjackU3().SetDigitalOutput(ch, false);
        foreach (var name in cameras.Length == 0 ? new[] { "webcam-left", "webcam-right" } : cameras)
            AddCamera(name, Color.FromArgb(100, 100, 100));
    }

    public void AddCamera(string name, Color color) => TestSettings.Solid(64, 48, color).Save(Path.Combine(Cameras, name + ".bmp"));

    public void RemoveCamera(string name) => File.Delete(Path.Combine(Cameras, name + ".bmp"));

    public static bool Output(int channel) => new LabjackU3().GetDigitalOutput(channel);

    public static void Set(string variable, string value) => Environment.SetEnvironmentVariable(variable, value);

    public void Dispose()
    {
        foreach (var name in new[] { "STANDIN_CAMERAS", "STANDIN_CAMERA_RELAY", "STANDIN_SCALE_VOLTAGE", "STANDIN_SERIAL_PORTS" })
            Environment.SetEnvironmentVariable(name, null);
    }
}
