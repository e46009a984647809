/*
 * Abstract base for a device reached over serial or MQTT, with an XML factory that picks the
 * concrete class from a Type attribute.
 */
using telmeren.rLeaf.MQTT;
using telmeren.rLeaf.Serial;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace telmeren.Ikelo.Hardware;

public abstract class rLeaf : IDisposable
{
    public enum Types { NONE, SERIAL, MQTT, MQTT_LOCAL }

    public enum Presets : byte
    {
        Soft = 10,
        Medium = 50,
        Firm = 90
    }

    /// <summary>
    /// Matches the exact runtime type only, so subclasses of these classes report NONE, and
    /// MQTT_LOCAL is never returned here.
    /// </summary>
    public Types Type => GetType() == typeof(rLeafMqtt) ? Types.MQTT : GetType() == typeof(rLeafSerial) ? Types.SERIAL : Types.NONE;

    public abstract bool IsConnected { get; }

    /// <summary>
    /// select setting based upon minimum strength of rLeaf btween 10-90
    ///</summary>
    public Dictionary<byte, byte> Modules = [];

    public delegate void TargetReached_EventHandler(object sender, EventArgs e);

    public event TargetReached_EventHandler TargetReached;

    public abstract void SetPreset(Presets preset);

    /// <summary>
    /// Lets derived classes raise TargetReached; does nothing when there are no subscribers.
    /// </summary>
    protected void OnTargetReached()
    {
        if (TargetReached != null)
            TargetReached(this, EventArgs.Empty);
    }

    public abstract void StartConnection();

    public abstract void SendNewTargets(MotorValues targets);

    public abstract void Dispose();

    internal abstract XElement SaveToXml();

    /// <summary>
    /// Throws ArgumentException when Type is absent or not a valid Types value, and delegates MQTT
    /// to rLeafMqtt.Parse. SERIAL needs a Port attribute that byte.Parse accepts (0-255), while
    /// NONE and MQTT_LOCAL return null.
    /// </summary>
    public static rLeaf Parse(XElement x)
    {
        var typeAttribute = x.Attribute("Type");
        if (typeAttribute == null)
        {
            throw new ArgumentException("rLeaf Type not specified");
        }
        switch (Enum.Parse<rLeaf.Types>(typeAttribute.Value))
        {
            case Types.MQTT:
                return rLeafMqtt.Parse(x);
            case Types.SERIAL:
                XAttribute portAttribute = x.Attribute("Port");
                if (portAttribute == null)
                    throw new ArgumentNullException("Serial rLeaf Port Number not specified");
                return new rLeafSerial(byte.Parse(portAttribute.Value));
            default:
                return null;
        }
    }
}
