/*
 * Plain data holder for one error-log record. Every field is an unsigned integer starting at zero,
 * exposed through a get/set property with no checks. It carries the fields of cEvtLogEntry plus an
 * external number, an error state and a group.
 */
namespace nDataBase
{
	/// <summary>
  /// Error-log entry
	/// </summary>
  public class cErrLogEntry
  {
    // own properties
    private ushort	_NoIntern = new ushort();
    private ushort	_NoExtern = new ushort();
    private uint		_TimeStamp = new uint();
    private ushort	_ErrState = new ushort();
    private ushort	_Group = new ushort();
    private uint		_UserData = new uint();
    private ushort	_ActCount = new ushort();
    private ushort	_HistID = new ushort();
    private ushort	_EvtID = new ushort();

    public ushort NoIntern
    { get { return _NoIntern;} set { _NoIntern = value;} }
    public ushort NoExtern
    { get { return _NoExtern;} set { _NoExtern = value;} }
    /// <summary>
    /// The timestamp is kept as a raw 32-bit value.
    /// </summary>
    public uint		TimeStamp
    { get { return _TimeStamp;} set { _TimeStamp = value;} }
    public ushort ErrState
    { get { return _ErrState;} set { _ErrState = value;} }
    public ushort Group
    { get { return _Group;} set { _Group = value;} }
    public uint		UserData
    { get { return _UserData;} set { _UserData = value;} }
    public ushort ActCount
    { get { return _ActCount;} set { _ActCount = value;} }
    public ushort HistID
    { get { return _HistID;} set { _HistID = value;} }
    public ushort EvtID
    { get { return _EvtID;} set { _EvtID = value; } }
  }
}
