/*
 * Describes one 96-byte order record made of integer fields, a 16-byte text name and three
 * selection blocks of the same shape, and moves it to and from a byte buffer. Serialize and
 * Deserialize call each field in declaration order, passing one buffer position by reference so
 * every field starts where the one before it ended. The constructor has to create every field
 * first, because the other methods call each field directly and an unset field would throw.
 * ToString lists the fields in the same order.
 */
using RENMENO.Data.Odb.Types;
using System.Text;

// Generated source code
namespace RENMENO.Data.Odb.Types.Generated
{
public class OrderListEntry : OdbRecord
{
public U32 ID;
public U32 SerNumInitiator;
public U16 SusyIDInitiator;
public U08 TriggerOnce;
public U08 Reserved;
public U32 SerNumSource;
public U16 SusyIDSource;
public U16 LoggerObjID;
public U32 StartTime;
public U32 EndTime;
public U08 TriggertypeID;
public U08 ReservedPrio;
public U16 Intervall;
public U16 MinAge;
public U16 MaxAge;
public Str LoggerName;
public U32 LoggerSize;
public U32 MesswertID;
public U16 Selection1ObjID;
public U08 Selection1AddrArtRD;
public U08 Selection1AddrArtWR;
public U32 Selection1StartXRI;
public U32 Selection1EndXRI;
public U16 Selection2ObjID;
public U08 Selection2AddrArtRD;
public U08 Selection2AddrArtWR;
public U32 Selection2StartXRI;
public U32 Selection2EndXRI;
public U16 Selection3ObjID;
public U08 Selection3AddrArtRD;
public U08 Selection3AddrArtWR;
public U32 Selection3StartXRI;
public U32 Selection3EndXRI;

public OrderListEntry()
{
	ID = new U32();
	SerNumInitiator = new U32();
	SusyIDInitiator = new U16();
	TriggerOnce = new U08();
	Reserved = new U08();
	SerNumSource = new U32();
	SusyIDSource = new U16();
	LoggerObjID = new U16();
	StartTime = new U32();
	EndTime = new U32();
	TriggertypeID = new U08();
	ReservedPrio = new U08();
	Intervall = new U16();
	MinAge = new U16();
	MaxAge = new U16();
	// Fixes the name at 16 bytes. Str's setter cuts longer UTF-8 text to 16 bytes and fills the
	// rest with zeros, so a 20-byte name keeps only its first 16 bytes. On a non-empty buffer,
	// Str's Serialize and Deserialize move the position by the full 16 even when fewer bytes are
	// left before the end of the buffer.
	LoggerName = new Str(16);
	LoggerSize = new U32();
	MesswertID = new U32();
	Selection1ObjID = new U16();
	Selection1AddrArtRD = new U08();
	Selection1AddrArtWR = new U08();
	Selection1StartXRI = new U32();
	Selection1EndXRI = new U32();
	Selection2ObjID = new U16();
	Selection2AddrArtRD = new U08();
	Selection2AddrArtWR = new U08();
	Selection2StartXRI = new U32();
	Selection2EndXRI = new U32();
	Selection3ObjID = new U16();
	Selection3AddrArtRD = new U08();
	Selection3AddrArtWR = new U08();
	Selection3StartXRI = new U32();
	Selection3EndXRI = new U32();
}

public override int Size()
{
	// This is a constant, not a sum of the field sizes. It has to equal the bytes the Serialize
	// calls write, so adding, removing or resizing any field, including the 16-byte LoggerName,
	// means updating this number by hand.
	return 96;
}

/// <summary>
/// Writes from pos onward and returns the final position, which equals pos plus Size() when the
/// layout and the constant agree. The order of these calls is the byte layout and must match
/// Deserialize line for line.
/// </summary>
public override int Serialize(byte[] buffer, ref int pos)
{
	ID.Serialize(buffer, ref pos);
	SerNumInitiator.Serialize(buffer, ref pos);
	SusyIDInitiator.Serialize(buffer, ref pos);
	TriggerOnce.Serialize(buffer, ref pos);
	Reserved.Serialize(buffer, ref pos);
	SerNumSource.Serialize(buffer, ref pos);
	SusyIDSource.Serialize(buffer, ref pos);
	LoggerObjID.Serialize(buffer, ref pos);
	StartTime.Serialize(buffer, ref pos);
	EndTime.Serialize(buffer, ref pos);
	TriggertypeID.Serialize(buffer, ref pos);
	ReservedPrio.Serialize(buffer, ref pos);
	Intervall.Serialize(buffer, ref pos);
	MinAge.Serialize(buffer, ref pos);
	MaxAge.Serialize(buffer, ref pos);
	LoggerName.Serialize(buffer, ref pos);
	LoggerSize.Serialize(buffer, ref pos);
	MesswertID.Serialize(buffer, ref pos);
	// The three selection blocks share one layout: an object id, two one-byte fields, and a start
	// value and an end value. Each block's five calls must stay together in this order.
	Selection1ObjID.Serialize(buffer, ref pos);
	Selection1AddrArtRD.Serialize(buffer, ref pos);
	Selection1AddrArtWR.Serialize(buffer, ref pos);
	Selection1StartXRI.Serialize(buffer, ref pos);
	Selection1EndXRI.Serialize(buffer, ref pos);
	Selection2ObjID.Serialize(buffer, ref pos);
	Selection2AddrArtRD.Serialize(buffer, ref pos);
	Selection2AddrArtWR.Serialize(buffer, ref pos);
	Selection2StartXRI.Serialize(buffer, ref pos);
	Selection2EndXRI.Serialize(buffer, ref pos);
	Selection3ObjID.Serialize(buffer, ref pos);
	Selection3AddrArtRD.Serialize(buffer, ref pos);
	Selection3AddrArtWR.Serialize(buffer, ref pos);
	Selection3StartXRI.Serialize(buffer, ref pos);
	Selection3EndXRI.Serialize(buffer, ref pos);

	return pos;
}

/// <summary>
/// Overwrites every field from the buffer starting at pos, in the order Serialize writes, and
/// returns the advanced position. Reordering either list would shift every later field onto the
/// wrong bytes.
/// </summary>
public override int Deserialize(byte[] buffer, ref int pos)
{
	ID.Deserialize(buffer, ref pos);
	SerNumInitiator.Deserialize(buffer, ref pos);
	SusyIDInitiator.Deserialize(buffer, ref pos);
	TriggerOnce.Deserialize(buffer, ref pos);
	Reserved.Deserialize(buffer, ref pos);
	SerNumSource.Deserialize(buffer, ref pos);
	SusyIDSource.Deserialize(buffer, ref pos);
	LoggerObjID.Deserialize(buffer, ref pos);
	StartTime.Deserialize(buffer, ref pos);
	EndTime.Deserialize(buffer, ref pos);
	TriggertypeID.Deserialize(buffer, ref pos);
	ReservedPrio.Deserialize(buffer, ref pos);
	Intervall.Deserialize(buffer, ref pos);
	MinAge.Deserialize(buffer, ref pos);
	MaxAge.Deserialize(buffer, ref pos);
	// Str copies up to 16 bytes into the name's own array. Bytes it does not copy keep their
	// earlier contents, and the readable name later stops at the first zero byte.
	LoggerName.Deserialize(buffer, ref pos);
	LoggerSize.Deserialize(buffer, ref pos);
	MesswertID.Deserialize(buffer, ref pos);
	Selection1ObjID.Deserialize(buffer, ref pos);
	Selection1AddrArtRD.Deserialize(buffer, ref pos);
	Selection1AddrArtWR.Deserialize(buffer, ref pos);
	Selection1StartXRI.Deserialize(buffer, ref pos);
	Selection1EndXRI.Deserialize(buffer, ref pos);
	Selection2ObjID.Deserialize(buffer, ref pos);
	Selection2AddrArtRD.Deserialize(buffer, ref pos);
	Selection2AddrArtWR.Deserialize(buffer, ref pos);
	Selection2StartXRI.Deserialize(buffer, ref pos);
	Selection2EndXRI.Deserialize(buffer, ref pos);
	Selection3ObjID.Deserialize(buffer, ref pos);
	Selection3AddrArtRD.Deserialize(buffer, ref pos);
	Selection3AddrArtWR.Deserialize(buffer, ref pos);
	Selection3StartXRI.Deserialize(buffer, ref pos);
	Selection3EndXRI.Deserialize(buffer, ref pos);

	return pos;
}

/// <summary>
/// Joins every field as name=value followed by "; ", in declaration order, with each value
/// formatted by that field's own ToString.
/// </summary>
public override string ToString()
{
	StringBuilder sb = new StringBuilder();

	sb.Append(string.Format("ID={0}; ", ID.ToString()));
	sb.Append(string.Format("SerNumInitiator={0}; ", SerNumInitiator.ToString()));
	sb.Append(string.Format("SusyIDInitiator={0}; ", SusyIDInitiator.ToString()));
	sb.Append(string.Format("TriggerOnce={0}; ", TriggerOnce.ToString()));
	sb.Append(string.Format("Reserved={0}; ", Reserved.ToString()));
	sb.Append(string.Format("SerNumSource={0}; ", SerNumSource.ToString()));
	sb.Append(string.Format("SusyIDSource={0}; ", SusyIDSource.ToString()));
	sb.Append(string.Format("LoggerObjID={0}; ", LoggerObjID.ToString()));
	sb.Append(string.Format("StartTime={0}; ", StartTime.ToString()));
	sb.Append(string.Format("EndTime={0}; ", EndTime.ToString()));
	sb.Append(string.Format("TriggertypeID={0}; ", TriggertypeID.ToString()));
	sb.Append(string.Format("ReservedPrio={0}; ", ReservedPrio.ToString()));
	sb.Append(string.Format("Intervall={0}; ", Intervall.ToString()));
	sb.Append(string.Format("MinAge={0}; ", MinAge.ToString()));
	sb.Append(string.Format("MaxAge={0}; ", MaxAge.ToString()));
	// Str.ToString returns only the text before the first zero byte, so "abc" followed by 13 zero
	// bytes prints as LoggerName=abc; .
	sb.Append(string.Format("LoggerName={0}; ", LoggerName.ToString()));
	sb.Append(string.Format("LoggerSize={0}; ", LoggerSize.ToString()));
	sb.Append(string.Format("MesswertID={0}; ", MesswertID.ToString()));
	sb.Append(string.Format("Selection1ObjID={0}; ", Selection1ObjID.ToString()));
	sb.Append(string.Format("Selection1AddrArtRD={0}; ", Selection1AddrArtRD.ToString()));
	sb.Append(string.Format("Selection1AddrArtWR={0}; ", Selection1AddrArtWR.ToString()));
	sb.Append(string.Format("Selection1StartXRI={0}; ", Selection1StartXRI.ToString()));
	sb.Append(string.Format("Selection1EndXRI={0}; ", Selection1EndXRI.ToString()));
	sb.Append(string.Format("Selection2ObjID={0}; ", Selection2ObjID.ToString()));
	sb.Append(string.Format("Selection2AddrArtRD={0}; ", Selection2AddrArtRD.ToString()));
	sb.Append(string.Format("Selection2AddrArtWR={0}; ", Selection2AddrArtWR.ToString()));
	sb.Append(string.Format("Selection2StartXRI={0}; ", Selection2StartXRI.ToString()));
	sb.Append(string.Format("Selection2EndXRI={0}; ", Selection2EndXRI.ToString()));
	sb.Append(string.Format("Selection3ObjID={0}; ", Selection3ObjID.ToString()));
	sb.Append(string.Format("Selection3AddrArtRD={0}; ", Selection3AddrArtRD.ToString()));
	sb.Append(string.Format("Selection3AddrArtWR={0}; ", Selection3AddrArtWR.ToString()));
	sb.Append(string.Format("Selection3StartXRI={0}; ", Selection3StartXRI.ToString()));
	sb.Append(string.Format("Selection3EndXRI={0}; ", Selection3EndXRI.ToString()));

	return sb.ToString();
}
}
}
