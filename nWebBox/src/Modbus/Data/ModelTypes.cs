namespace Modbus.Data
{
    /// <summary> Profile version (register 30001) of the built-in stores. </summary>
    public enum Devicetype : uint
    {
        GatewayImplementation = 1,
        WebBox = 2
    }

    /// <summary> Main model (register 30051) of the built-in stores. </summary>
    public enum Mainmodeltype : uint
    {
        Gateway = 1,
        Webbox = 2
    }

    /// <summary> Model (register 30053) of the built-in stores. </summary>
    public enum Modeltype : uint
    {
        GatewayImplementation = 1,
        WebBox = 2
    }
}
