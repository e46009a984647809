/*
 * Tests how ConfigFile reads and writes the program's XML configuration: the shipped file through
 * Settings and Ikelo, a save-and-reload round trip, the version 0 layout and its conversion to
 * version 1, the errors the reader raises, and a failed save. Load writes the given XML as
 * config.xml into the folder that TestSettings.NewFolder returns and opens it there. Shipped edits
 * the shipped file in memory and passes it through Load, so every test works on a copy of its own.
 */
using System.Xml.Linq;
using telmeren.Ikelo.Exceptions;

namespace telmeren.Ikelo.Tests;

public class ConfigFileTests
{
    private static ConfigFile Load(string xml)
    {
        string path = Path.Combine(TestSettings.NewFolder(), "config.xml");
        File.WriteAllText(path, xml);
        return new ConfigFile(path);
    }

    /// <summary>
    /// The shipped config.xml, changed and loaded from a folder of its own.
    /// </summary>
    internal static ConfigFile Shipped(Action<XElement> change)
    {
        // The shipped file is taken from the test run's base directory.
        var x = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"));
        change(x.Root);
        return Load(x.ToString());
    }

    [Fact]
    public void ShippedConfigLoadsThroughSettingsAndIkelo()
    {
        var settings = TestSettings.Use();
        Assert.Equal(Path.Combine(settings.SettingsFolder, "config.xml"), settings.DefaultConfigPath);
        var config = settings.Config;

        Assert.Equal(1, config.Version);
        Assert.Equal(1, config.IkeloID);
        Assert.Equal("IK-0001", config.SerialNumber);
        Assert.Equal(new DateTime(2026, 1, 5), config.ProductionDate);
        Assert.Equal("calibration.cal", config.CalibrationPath);
        Assert.Equal("webcam-left", config.CameraLeft.DevicePath);
        Assert.Equal(RotateFlipType.Rotate270FlipNone, config.CameraRight.RotateFlipType);
        Assert.Equal(new Size(640, 480), config.CameraLeft.FrameSize);
        Assert.Equal(500, config.WeightScale.Gain);
        Assert.Equal(4, config.WeightScale.Channel);
        Assert.Equal(0, config.RelaySwitch.Channel);
        Assert.Equal(new Point(240, 450), config.ImagePropertiesLeft.Center);
        Assert.Equal(8, config.ImagePropertiesRight.FactorHueMax);
        Assert.Null(config.rLeaf);
        // An empty HardwareID becomes this machine's id.
        Assert.Equal(SoftActivate.Licensing.KeyHelper.GetCurrentHardwareId(), config.HardwareID);

        config.Demo = true;
        config.Offline = true;
        // Ikelo.Demo and Ikelo.Offline follow whichever config is assigned. Assigning
        // settings.Config again yields Demo false, so that property returns an object untouched by
        // the changes above.
        Ikelo.Config = config;
        Assert.True(Ikelo.Demo);
        Assert.True(Ikelo.Offline);
        Ikelo.Config = settings.Config;
        Assert.False(Ikelo.Demo);
    }

    [Fact]
    public void SaveWritesWhatLoadReadsBack()
    {
        // An empty change gives the shipped file as it is.
        var config = Shipped(r => { });
        config.IkeloID = 42;
        config.Demo = true;
        config.WeightScale.Offset = -3.5;
        config.CameraLeft.Brightness = 99;
        config.ImagePropertiesLeft.Center = new Point(12, 34);
        config.RelaySwitch.Channel = 5;
        config.LicenseExpireDate = new DateTime(2030, 2, 3);
        config.LogLevel = NLog.LogLevel.Warn;
        config.Save();

        // FileName is the path the file was loaded from and saved to, so this reads back what Save
        // wrote.
        var again = new ConfigFile(config.FileName);
        Assert.Equal(42, again.IkeloID);
        Assert.True(again.Demo);
        Assert.Equal(-3.5, again.WeightScale.Offset);
        Assert.Equal(99, again.CameraLeft.Brightness);
        // The right camera shares the left camera's attributes in the file.
        Assert.Equal(99, again.CameraRight.Brightness);
        Assert.Equal(new Point(12, 34), again.ImagePropertiesLeft.Center);
        Assert.Equal(5, again.RelaySwitch.Channel);
        Assert.Equal(new DateTime(2030, 2, 3), again.LicenseExpireDate);
        Assert.Equal(NLog.LogLevel.Warn, again.LogLevel);
        Assert.True(again.DateModified >= config.DateCreated);
    }

    [Fact]
    public void VersionZeroFileIsReadWithItsOwnRules()
    {
        // The version 0 layout has no Version element. It keeps the relay switch as a ResetSwitch
        // attribute on Cameras and the weight scale calibration in a nested block.
        var config = Load(@"<config>
  <ProductID>7</ProductID>
  <Demo>yes</Demo>
  <StartUpDate>31/12/2025</StartUpDate>
  <LabviewProcessing><Calibration>cal.cal</Calibration></LabviewProcessing>
  <ImageProcessing>
    <MaskLeft>L.bmp</MaskLeft><MaskRight>R.bmp</MaskRight>
    <FilterLeft><Width>10</Width><Height>20</Height><CenterPoint>1;2</CenterPoint><FactorHueMin>500</FactorHueMin><FactorHueMax>6</FactorHueMax><FactorSatMin>0</FactorSatMin><FactorSatMax>1</FactorSatMax><FactorLumMin>0</FactorLumMin><FactorLumMax>1</FactorLumMax><BinaryThresholdMin>25</BinaryThresholdMin><BinaryMedianSize>7</BinaryMedianSize></FilterLeft>
    <FilterRight><Width>10</Width><Height>20</Height><CenterPoint>3;4</CenterPoint><FactorHueMin>6</FactorHueMin><FactorHueMax>6</FactorHueMax><FactorSatMin>0</FactorSatMin><FactorSatMax>1</FactorSatMax><FactorLumMin>0</FactorLumMin><FactorLumMax>1</FactorLumMax><BinaryThresholdMin>25</BinaryThresholdMin><BinaryMedianSize>7</BinaryMedianSize></FilterRight>
  </ImageProcessing>
  <WeightScale><SerialNumber>9</SerialNumber><Channel>0</Channel><Calibration><Gain>2</Gain><Offset>1</Offset></Calibration></WeightScale>
  <Cameras ResetSwitch=""3"" Brightness=""300""><Left>a__b</Left><Right>c</Right></Cameras>
</config>");

        Assert.Equal(0, config.Version);
        Assert.Equal(7, config.IkeloID);
        // A Demo value of "yes" reads as false.
        Assert.False(config.Demo);
        Assert.Equal(new DateTime(2025, 12, 31), config.LastStartUpDate);
        // This file gives no calibration expiry, so it is set to one month from today, and the
        // licence expiry copies it.
        Assert.Equal(DateTime.Today.AddMonths(1), config.CalibrationExpireDate);
        Assert.Equal(config.CalibrationExpireDate, config.LicenseExpireDate);
        // Out of range: the default.
        Assert.Equal(6, config.ImagePropertiesLeft.FactorHueMin);
        Assert.Equal(new Point(3, 4), config.ImagePropertiesRight.Center);
        Assert.Equal(2, config.WeightScale.Gain);
        // The ResetSwitch attribute becomes the relay channel, and the weight scale's serial
        // number, 9, becomes the relay's serial number.
        Assert.Equal(3, config.RelaySwitch.Channel);
        Assert.Equal("9", config.RelaySwitch.SerialNumber);
        // The version 0 reader turns the double underscore in "a__b" into an ampersand.
        Assert.Equal("a&b", config.CameraLeft.DevicePath);
        // A brightness of 300 is capped at 255.
        Assert.Equal(255, config.CameraLeft.Brightness);
        // A version 0 file gives the left camera a quarter turn one way and the right camera a
        // quarter turn the other way.
        Assert.Equal(RotateFlipType.Rotate90FlipNone, config.CameraLeft.RotateFlipType);
        Assert.Equal(RotateFlipType.Rotate270FlipNone, config.CameraRight.RotateFlipType);

        // Saving writes the version 1 layout, which the version 1 reader takes back.
        config.Save();
        var again = new ConfigFile(config.FileName);
        Assert.Equal(1, again.Version);
        Assert.Equal("c", again.CameraRight.DevicePath);
        Assert.Equal(2, again.WeightScale.Gain);
    }

    [Fact]
    public void ReaderErrorPaths()
    {
        // A non-numeric ProductID, an unreadable ProductionDate and a missing Contrast attribute
        // each raise ParseException.
        Assert.Throws<ParseException>(() => Shipped(r => { r.Element("ProductID").Value = "x"; }));
        Assert.Throws<ParseException>(() => Shipped(r => { r.Element("ProductionDate").Value = "x"; }));
        Assert.Throws<ParseException>(() => Shipped(r => { r.Element("Cameras").Attribute("Contrast").Remove(); }));
        // Element returns the first match, so the original MeasurementType is removed and the
        // appended "Dress" is what gets read, which gives ArgumentException.
        Assert.Throws<ArgumentException>(() => Shipped(r => { r.Add(new XElement("MeasurementType", "Dress")); r.Element("MeasurementType").Remove(); }));
        // A missing filter block fails the whole load.
        Assert.Throws<NullReferenceException>(() => Shipped(r => { r.Element("ImageProcessing").Element("FilterRight").Remove(); }));
        // An unreadable calibration date is taken from the calibration path.
        var config = Shipped(r => { r.Element("CalibrationDate").Value = "x"; r.Element("LabviewProcessing").Element("Calibration").Value = "Calibrate_20230415.cal"; });
        // The eight digits after the underscore in "Calibrate_20230415.cal" are read as year,
        // month and day: 15 April 2023.
        Assert.Equal(new DateTime(2023, 4, 15), config.CalibrationDate);
        // An absent ProductID keeps the id and leaves the licence key unread.
        config = Shipped(r => { r.Element("ProductID").Remove(); r.Element("LicenseKey").Value = "K"; });
        Assert.Equal(0, config.IkeloID);
        Assert.Null(config.LicenseKey);
    }

    [Fact]
    public void SaveFailureGivesConfigException()
    {
        var config = Shipped(r => { });
        // Deleting the config's folder makes the save fail, and Save reports this as
        // ConfigException.
        Directory.Delete(Path.GetDirectoryName(config.FileName), true);
        Assert.Throws<ConfigException>(() => config.Save());
    }
}
