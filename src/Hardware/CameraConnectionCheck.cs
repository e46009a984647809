/*
 * Checks that both configured cameras are connected. If not, it power-cycles them through the
 * relay switch and polls until they return, then logs the outcome and returns it as a bool.
 */
using telmeren.Hardware.Webcam;
using NLog;
using System;
using System.Threading;

namespace telmeren.Ikelo.Hardware;

public class CameraConnectionCheck
{
    private static NLog.Logger nLogger = LogManager.GetCurrentClassLogger();
    private Camera camLeft;
    private Camera camRight;
    private RelaySwitch relaySwitch;

    public CameraConnectionCheck(ConfigFile config)
    {
        camLeft = config.CameraLeft;
        camRight = config.CameraRight;
        relaySwitch = config.RelaySwitch;
    }

    public bool Check()
    {
        if (camLeft == null || camRight == null)
            return false;

        // The non-short-circuit & queries both cameras every time.
        var ok = camLeft.IsConnected() & camRight.IsConnected();
        nLogger.Info("cam left id: {0} , connected = {1}", camLeft.DevicePath, camLeft.IsConnected());
        nLogger.Info("cam right id: {0} , connected = {1}", camRight.DevicePath, camRight.IsConnected());
        nLogger.Info("relay switch port: {0}", relaySwitch.Channel);
        if (!ok)
        {
            // Any exception from reconnecting counts as not connected.
            try { ok = ReConnect(); } catch { ok = false; }
        }
        if (ok)
        {
            nLogger.Info("CAMERA CONNECTION OK !");
        }
        else
        {
            nLogger.Warn("Camera connection NOT OK !");
        }
        return ok;
    }

    /// <summary>
    /// Returns false if the relay reset fails. Otherwise it polls every 500 ms, up to 20 times
    /// (about 10 s), while either camera is missing; | binds tighter than &amp;&amp;, so the
    /// condition reads (left missing or right missing) and fewer than 20 tries.
    /// </summary>
    public bool ReConnect()
    {
        nLogger.Info("RECONNECT CAMERAS");
        try
        {
            nLogger.Warn("Switching Labjack Relay");
            relaySwitch.Reset();
        }
        catch (telmeren.Hardware.DAQ.LabjackU3.ConnectionException ce)
        {
            nLogger.Error(ce, "PROBLEM CONNECTING TO LABJACK");
            return false;
        }
        catch (Exception e)
        {
            nLogger.Error(e, "Problem connecting to cameras");
            return false;
        }

        var cntr = 0;
        nLogger.Warn("Checking connection camera's again");
        while (!camLeft.IsConnected() | !camRight.IsConnected() && cntr < 20)
        {
            Thread.Sleep(500);
            cntr++;
        }
        nLogger.Info("cam left id: {0} , connected = {1}", camLeft.DevicePath, camLeft.IsConnected());
        nLogger.Info("cam right id: {0} , connected = {1}", camRight.DevicePath, camRight.IsConnected());
        // The final state decides the result, even when the polling ran out.
        return camLeft.IsConnected() & camRight.IsConnected();
    }
}
