/*
 * Drives one digital output of a LabjackU3 that switches camera power, so pulsing it makes the
 * cameras drop out and reconnect. The channel is given, loaded from XML or found by AutoDetect,
 * and Reset pulses it.
 */
using telmeren.Hardware.DAQ;
using NLog;
using System;
using System.Threading;
using System.Xml.Linq;
using static telmeren.Hardware.DAQ.LabjackU3;

namespace telmeren.Ikelo.Hardware;

public class RelaySwitch
{
    private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();
    private LabjackU3 daq;
    private int ch;
    public int Channel
    {
        get => ch;
        set => ch = value;
    }

    /// <summary>
    /// Reads "-1" when there is no device object. Setting it parses the text, throwing
    /// FormatException on non-numbers, and creates a new LabjackU3 for that serial.
    /// </summary>
    public string SerialNumber
    {
        get
        {
            if (daq == null) { return "-1"; }
            else { return daq.SerialNumber.ToString(); }
        }
        set
        {
            var sn = int.Parse(value);
            daq = new LabjackU3(sn);
        }
    }

    public bool IsConnected => daq != null && daq.IsConnected;

    /// <summary>
    /// With -1, no output index in the loops below is ever skipped.
    /// </summary>
    private readonly int weightScaleIO = -1;

    /// <summary>
    /// first available LJ
    /// </summary>
    public RelaySwitch()
    {
        daq = new LabjackU3();
        ch = 0;
    }

    /// <summary>
    /// Autodetect
    /// </summary>
    public RelaySwitch(int serialNumber)
    {
        // AutoDetect may pulse outputs, block for many seconds, and throw when no channel is
        // found.
        daq = new LabjackU3(serialNumber);
        AutoDetect();
    }

    /// <summary>
    /// specified ch
    /// </summary>
    public RelaySwitch(int serialNumber, int ch)
    {
        daq = new LabjackU3(serialNumber);
        this.ch = ch;
    }

    public void SetOn()
    {
        daq.SetDigitalOutput(ch, true);
        Thread.Sleep(1000);
    }

    public void SetOff()
    {
        daq.SetDigitalOutput(ch, false);
    }

    /// <summary>
    /// Replaces daq with a parameterless LabjackU3 and pulses the channel: on for 2 s in total,
    /// then off for 1 s. It then polls once a second, up to 15 times, until at least two cameras
    /// are listed, and returns without error even if they did not come back.
    /// </summary>
    public void Reset()
    {
        daq = new LabjackU3();
        SetOn();
        Thread.Sleep(1000);
        SetOff();
        Thread.Sleep(1000);
        int cntr = Camera.ConnectedCameras().Length;
        nLogger.Warn("  -> waiting for cameras to reconnect");
        for (int trycounter = 0; cntr < 2 & trycounter < 15; cntr = Camera.ConnectedCameras().Length, trycounter++)
        {
            nLogger.Warn("  -> waiting for cameras to reconnect");
            Thread.Sleep(1000);
        }
    }

    public bool AutoDetect()
    {
        int cntr = Camera.ConnectedCameras().Length;
        // When no cameras are present, outputs 0..6 are raised together for 1 s and the method
        // waits up to 15 s; it returns false only if there are still zero cameras.
        if (cntr == 0)
        {
            nLogger.Warn("No cameras connected ?");
            nLogger.Warn("  -> switching  all io ports (<> weightscale port)");
            for (int i = 0; i < 7; i++)
                if (i != weightScaleIO)
                    daq.SetDigitalOutput(i, true);
            Thread.Sleep(1000);
            for (int i = 0; i < 7; i++)
                if (i != weightScaleIO)
                    daq.SetDigitalOutput(i, false);

            nLogger.Warn("  -> waiting for cameras to reconnect");
            for (int trycounter = 0; cntr < 2 & trycounter < 15; cntr = Camera.ConnectedCameras().Length, trycounter++)
                Thread.Sleep(1000);
            if (cntr == 0)
            {
                nLogger.Warn("  -> no cameras connected -> check cables");
                return false;
            }
        }
        // Each channel 0..9 is raised for 1 s, and the first one that leaves zero cameras is kept
        // in ch. With the cameras on output 3, channels 0-2 still show cameras and 3 shows none,
        // so Channel becomes 3.
        ch = 0;
        while (ch < 10)
        {
            if (ch != weightScaleIO)
            {
                daq.SetDigitalOutput(ch, true);
                Thread.Sleep(1000);
                cntr = Camera.ConnectedCameras().Length;
                daq.SetDigitalOutput(ch, false);

                if (cntr == 0)
                {
                    nLogger.Warn(" OK");
                    return true;
                }
            }
            ch++;
        }
        throw new Exception(" Could not find ResetSwitch IO Number");
    }

    public XElement SaveToXml()
    {
        return new XElement("RelaySwitch", new XAttribute("Serial", daq.SerialNumber), new XAttribute("Channel", Channel.ToString()));
    }

    /// <summary>
    /// A serial of -1 is rejected; the two-argument constructor is used, so loading never runs
    /// auto-detection.
    /// </summary>
    public static RelaySwitch ParseXml(XElement x)
    {
        int sr = int.Parse(x.Attribute("Serial").Value);
        if (sr == -1)
            throw new Exception();
        int ch = int.Parse(x.Attribute("Channel").Value);
        return new RelaySwitch(sr, ch);
    }
}
