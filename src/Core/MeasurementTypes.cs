/*
 * Names two measurement kinds, Backlight as 0 and Shirt as 1.
 */
using telmeren.rLeaf.Serial;
using System.Runtime.CompilerServices;
using System.Timers;

namespace telmeren.Ikelo.Core
{
    public enum MeasurementTypes
    {
        Backlight = 0,
        Shirt = 1
    }
}
