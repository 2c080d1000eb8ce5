/*
 * Lists temperature units with fixed numeric values starting at zero.
 */
namespace RENMENO.Globalization
{
    public enum TemperatureUnit
    {
        Kelvin = 0,
        Celsius = 1,
        Fahrenheit = 2
    }
}
