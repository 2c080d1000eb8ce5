/*
 * Named string constants for configuration values: interface names, an off value, read-only and
 * read-write access codes, and two serial port names.
 */
namespace nWebBox.Config
{
  public class CfgValue
  {
    public const string RENMENO_COM = "SMACOM";
    public const string ETHERNET = "ETHERNET";
    public const string RENMENO_NET = "RENMENO-NET";
    public const string SUNNY_NET = "SUNNY-NET";
    public const string OFF = "off";
    public const string READ_ONLY = "r";
    public const string READ_WRITE = "rw";
    public const string PORT_SMACOM = "COM2";
    public const string PORT_AUXCOM = "COM1";
  }
}
