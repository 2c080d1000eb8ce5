/*
 * Plain data holder for one event-log record. It has the fields of cErrLogEntry minus the external
 * number, error state and group. Each field is an unsigned integer starting at zero, behind an
 * unchecked get/set property.
 */
namespace nDataBase
{
  /// <summary>
  /// Event entry in log file
  /// </summary>
  public class cEvtLogEntry
  {
    // own properties
    private ushort _NoIntern = new ushort();
    private uint   _TimeStamp = new uint();
    private uint   _UserData = new uint();
    private ushort _ActCount = new ushort();
    private ushort _HistID = new ushort();
    private ushort _EvtID = new ushort();

    public ushort NoIntern
    { get { return _NoIntern;} set { _NoIntern = value;} }
    public uint   TimeStamp
    { get { return _TimeStamp;} set { _TimeStamp = value;} }
    public uint   UserData
    { get { return _UserData;} set { _UserData = value;} }
    public ushort ActCount
    { get { return _ActCount;} set { _ActCount = value;} }
    public ushort HistID
    { get { return _HistID;} set { _HistID = value;} }
    public ushort EvtID
    { get { return _EvtID;} set { _EvtID = value; } }

  }
}
