/*
 * Holds one set of camera image settings with a round trip to and from XML and two named presets.
 * Settings that have a mode store it as a Mode attribute next to the numeric value.
 */
using telmeren.Hardware.Webcam;
using System;
using System.Xml.Linq;

namespace telmeren.Ikelo.Hardware;

public class CameraProperties
{
    /// <summary>
    /// These field defaults match DefaultBacklight except Exposure, which is -8 here and -9 there.
    /// </summary>
    public int Brightness = 90;
    public int Contrast = 27;
    public int Saturation = 30;
    public VideoProcessingSettings.Property.Mode WhiteBalancePropertyMode = VideoProcessingSettings.Property.Mode.Manual;
    public int WhiteBalance = 1000;
    public VideoProcessingSettings.Property.Mode GainPropertyMode = VideoProcessingSettings.Property.Mode.Manual;
    public int Gain = 0;
    public CameraSettings.Property.Mode ExposurePropertyMode = CameraSettings.Property.Mode.Manual;
    public int Exposure = -8;
    public CameraSettings.Property.Mode FocusPropertyMode = CameraSettings.Property.Mode.Manual;
    public int Focus = 0;

    /// <summary>
    /// Writes one child element per setting, such as an Exposure element with a Mode attribute and
    /// the value as text; modes are written by enum name, which ParseFromXml reads back with
    /// Enum.Parse.
    /// </summary>
    public XElement SaveToXml()
    {
        return new XElement("CameraProperties",
            new XElement("Brightness", Brightness),
            new XElement("Contrast", Contrast),
            new XElement("Saturation", Saturation),
            new XElement("WhiteBalance", new XAttribute("Mode", WhiteBalancePropertyMode), WhiteBalance),
            new XElement("Gain", new XAttribute("Mode", GainPropertyMode), Gain),
            new XElement("Exposure", new XAttribute("Mode", ExposurePropertyMode), Exposure),
            new XElement("Focus", new XAttribute("Mode", FocusPropertyMode), Focus));
    }

    /// <summary>
    /// Every element and Mode attribute is required: a missing one makes Element or Attribute
    /// return null, and .Value then throws NullReferenceException. Non-numeric text throws
    /// FormatException, and an unknown mode name throws ArgumentException.
    /// </summary>
    public static CameraProperties ParseFromXml(XElement x)
    {
        return new CameraProperties()
        {
            Brightness = int.Parse(x.Element("Brightness").Value),
            Contrast = int.Parse(x.Element("Contrast").Value),
            Saturation = int.Parse(x.Element("Saturation").Value),
            WhiteBalance = int.Parse(x.Element("WhiteBalance").Value),
            WhiteBalancePropertyMode = (VideoProcessingSettings.Property.Mode)Enum.Parse(typeof(VideoProcessingSettings.Property.Mode), x.Element("WhiteBalance").Attribute("Mode").Value),
            Gain = int.Parse(x.Element("Gain").Value),
            GainPropertyMode = (VideoProcessingSettings.Property.Mode)Enum.Parse(typeof(VideoProcessingSettings.Property.Mode), x.Element("Gain").Attribute("Mode").Value),
            Exposure = int.Parse(x.Element("Exposure").Value),
            ExposurePropertyMode = (CameraSettings.Property.Mode)Enum.Parse(typeof(CameraSettings.Property.Mode), x.Element("Exposure").Attribute("Mode").Value),
            Focus = int.Parse(x.Element("Focus").Value),
            FocusPropertyMode = (CameraSettings.Property.Mode)Enum.Parse(typeof(CameraSettings.Property.Mode), x.Element("Focus").Attribute("Mode").Value)
        };
    }

    /// <summary>
    /// Each read builds a new instance, so a caller can change the result without affecting later
    /// reads.
    /// </summary>
    public static CameraProperties DefaultBacklight => new()
    {
        Brightness = 90,
        Contrast = 27,
        Saturation = 30,
        WhiteBalancePropertyMode = VideoProcessingSettings.Property.Mode.Manual,
        WhiteBalance = 1000,
        GainPropertyMode = VideoProcessingSettings.Property.Mode.Manual,
        Gain = 0,
        ExposurePropertyMode = CameraSettings.Property.Mode.Manual,
        Exposure = -9,
        FocusPropertyMode = CameraSettings.Property.Mode.Manual,
        Focus = 0
    };

    /// <summary>
    /// Same as DefaultBacklight apart from Exposure -6 instead of -9.
    /// </summary>
    public static CameraProperties DefaultShirt => new()
    {
        Brightness = 90,
        Contrast = 27,
        Saturation = 30,
        WhiteBalancePropertyMode = VideoProcessingSettings.Property.Mode.Manual,
        WhiteBalance = 1000,
        GainPropertyMode = VideoProcessingSettings.Property.Mode.Manual,
        Gain = 0,
        ExposurePropertyMode = CameraSettings.Property.Mode.Manual,
        Exposure = -6,
        FocusPropertyMode = CameraSettings.Property.Mode.Manual,
        Focus = 0
    };
}
