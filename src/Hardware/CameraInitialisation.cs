/*
 * Binds two video source controls to the left and right device paths from the camera settings,
 * then applies frame size and rotation. It throws when fewer than two devices exist or a
 * configured camera is absent. ResetCameraSettings restores driver defaults and then applies the
 * configured focus, exposure, colour and gain values; it is virtual, so a subclass can replace it.
 */
using System;
using System.Text;
using System.Threading;
using telmeren.Hardware.Webcam;
using NLog;

namespace telmeren.Ikelo.Hardware;

/// <summary>
/// Thrown by Initialise when fewer than two video devices are listed.
/// </summary>
public class WrongNumberCamerasConnectedException(string message) : Exception(message)
{
}

public class CameraInitialisation
{
    protected static NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

    protected VideoSourceControl camLeft;
    protected VideoSourceControl camRight;
    protected CameraLeft settingsLeft;
    protected CameraRight settingsRight;

    public CameraInitialisation(VideoSourceControl camLeft, VideoSourceControl camRight, CameraLeft settingLeft, CameraRight settingsRight)
    {
        this.camLeft = camLeft;
        this.camRight = camRight;
        this.settingsLeft = settingLeft;
        this.settingsRight = settingsRight;
    }

    public bool Initialise()
    {
        nLogger.Info("cam left id: {0}, connected = {1}", settingsLeft.DevicePath, settingsLeft.IsConnected());
        nLogger.Info("cam right id: {0}, connected = {1}", settingsRight.DevicePath, settingsRight.IsConnected());
        // A control already bound to a device (DeviceNumber not -1) but with a different path is
        // stopped and unbound before being rebound.
        if (camLeft.DeviceNumber != -1 && camLeft.DevicePath != settingsLeft.DevicePath)
        {
            camLeft.Stop();
            camLeft.DeviceNumber = -1;
        }
        if (camRight.DeviceNumber != -1 && camRight.DevicePath != settingsRight.DevicePath)
        {
            camRight.Stop();
            camRight.DeviceNumber = -1;
        }
        var devices = VideoSourceControl.ListDevices();
        // Counts every listed device, not only the configured ones.
        if (devices.Length < 2)
            throw new WrongNumberCamerasConnectedException("Problem connecting to webcams [" + devices.Length + " camera's connected]");
        if (!settingsLeft.IsConnected() | !settingsRight.IsConnected())
        {
            nLogger.Warn("Could not connect to cameras");
            var devs = "";
            // Lists each device with its index in the warning log, so it can be matched against
            // the configured paths.
            for (int i = 0; i < devices.Length; i++)
            {
                devs += "[" + i + "] - " + devices[i]?.ToString() + "\r\n";
            }
            nLogger.Warn("connected camereIDs: " + devs);
            throw new telmeren.Ikelo.Exceptions.CameraConnectionException("Could not connect to webcams");
        }

        // The paths are assigned, then re-read and compared after a 500 ms pause.
        camLeft.DevicePath = settingsLeft.DevicePath;
        camRight.DevicePath = settingsRight.DevicePath;
        Thread.Sleep(500);
        // Because | and & bind tighter than &&, this reads (both paths match) and (both cameras
        // still connected); a false result returns false without throwing.
        if (camLeft.DevicePath == settingsLeft.DevicePath & camRight.DevicePath == settingsRight.DevicePath && settingsLeft.IsConnected() & settingsRight.IsConnected())
        {
            try
            {
                // Frame size is set before rotation, with 500 ms after each pair; a failure is
                // logged and rethrown as CameraConnectionException with the original as the inner
                // exception.
                camLeft.FrameSize = settingsLeft.FrameSize;
                camRight.FrameSize = settingsRight.FrameSize;
                Thread.Sleep(500);
                camLeft.RotateFlip = settingsLeft.RotateFlipType;
                camRight.RotateFlip = settingsRight.RotateFlipType;
                Thread.Sleep(500);
                var s = new StringBuilder();
                s.Append("\r\n");
                s.Append("CAM LEFT");
                s.Append("\r\n");
                s.Append(camLeft.Settings);
                s.Append("\r\n");
                s.Append("CAM RIGHT");
                s.Append("\r\n");
                s.Append(camRight.Settings);
                s.Append("\r\n");
                nLogger.Info(s.ToString());
                return true;
            }
            catch (Exception e)
            {
                nLogger.Error(e, "Error Initialising cameras, could not camera framesize & rotateflip properties");
                throw new telmeren.Ikelo.Exceptions.CameraConnectionException("Error setting camera properties", e);
            }
        }
        else
        {
            nLogger.Error("Error Initialising cameras, could not camera framesize & rotateflip properties");
            return false;
        }
    }

    /// <summary>
    /// For each camera, resets the camera and video processing settings, then sets focus to auto or
    /// manual per AutoFocus, exposure to manual at the driver's default value, white balance to
    /// auto, gain to 50, and contrast, saturation and brightness from the config. Waits 500 ms
    /// after the left reset and 1 s at the end.
    /// </summary>
    public virtual void ResetCameraSettings()
    {
        nLogger.Info("RESET LEFT CAMERA SETTINGS");
        camLeft.CameraSettings.Reset();
        camLeft.VideoProcessingSettings.Reset();
        Thread.Sleep(500);
        nLogger.Info("SET LEFT CAMERA SETTINGS TO CONFIG FILE SETTINGS");
        camLeft.CameraSettings.Focus.PropertyMode = settingsLeft.AutoFocus ? CameraSettings.Property.Mode.Auto : CameraSettings.Property.Mode.Manual;
        camLeft.CameraSettings.Exposure.PropertyMode = CameraSettings.Property.Mode.Manual;
        camLeft.CameraSettings.Exposure.Value = camLeft.CameraSettings.Exposure.ValueRange.Default;
        camLeft.VideoProcessingSettings.WhiteBalance.PropertyMode = VideoProcessingSettings.Property.Mode.Auto;
        camLeft.VideoProcessingSettings.Gain.Value = 50;
        camLeft.VideoProcessingSettings.Contrast.Value = settingsLeft.Contrast;
        camLeft.VideoProcessingSettings.Saturation.Value = settingsLeft.Saturation;
        camLeft.VideoProcessingSettings.Brightness.Value = settingsLeft.Brightness;
        nLogger.Info(camLeft.CameraSettings.ToString());
        nLogger.Info(camLeft.VideoProcessingSettings.ToString());

        nLogger.Info("RESET RIGHT CAMERA SETTINGS");
        camRight.CameraSettings.Reset();
        camRight.VideoProcessingSettings.Reset();
        nLogger.Info("SET RIGHT CAMERA SETTINGS TO CONFIG FILE SETTINGS");

        camRight.CameraSettings.Focus.PropertyMode = settingsRight.AutoFocus ? CameraSettings.Property.Mode.Auto : CameraSettings.Property.Mode.Manual;
        camRight.CameraSettings.Exposure.PropertyMode = CameraSettings.Property.Mode.Manual;
        camRight.CameraSettings.Exposure.Value = camRight.CameraSettings.Exposure.ValueRange.Default;
        camRight.VideoProcessingSettings.WhiteBalance.PropertyMode = VideoProcessingSettings.Property.Mode.Auto;
        camRight.VideoProcessingSettings.Gain.Value = 50;
        camRight.VideoProcessingSettings.Contrast.Value = settingsRight.Contrast;
        camRight.VideoProcessingSettings.Saturation.Value = settingsRight.Saturation;
        camRight.VideoProcessingSettings.Brightness.Value = settingsRight.Brightness;
        nLogger.Info(camRight.CameraSettings.ToString());
        nLogger.Info(camRight.VideoProcessingSettings.ToString());
        Thread.Sleep(1000);
    }
}
