/*
 * Holds seven integer fields as one fixed-size record and copies them to and from a byte buffer in
 * declaration order. Each field's Serialize or Deserialize moves the shared position past its own
 * bytes, so the next field starts where the last one ended.
 */
using RENMENO.Data.Odb.Types;
using System.Text;

// Generated source code
namespace RENMENO.Data.Odb.Types.Generated
{
public class LoggerReaderConfigEntry : OdbRecord
{
public U32 SN;
public U16 SusyID;
public U16 ObjectNr;
public U32 FirstIdx;
public U32 LastIdx;
public U32 StepSize;
public U32 MaxRequest;

public LoggerReaderConfigEntry()
{
	SN = new U32();
	SusyID = new U16();
	ObjectNr = new U16();
	FirstIdx = new U32();
	LastIdx = new U32();
	StepSize = new U32();
	MaxRequest = new U32();
}

public override int Size()
{
	// This is a constant, not a sum of the field sizes, so it stays right only while the seven
	// fields' sizes add up to 24. Adding, removing or resizing a field means changing this number
	// by hand.
	return 24;
}

public override int Serialize(byte[] buffer, ref int pos)
{
	SN.Serialize(buffer, ref pos);
	SusyID.Serialize(buffer, ref pos);
	ObjectNr.Serialize(buffer, ref pos);
	FirstIdx.Serialize(buffer, ref pos);
	LastIdx.Serialize(buffer, ref pos);
	StepSize.Serialize(buffer, ref pos);
	MaxRequest.Serialize(buffer, ref pos);

	return pos;
}

/// <summary>
/// Reads the fields in the same order Serialize writes them; swapping two lines would put values
/// into the wrong fields.
/// </summary>
public override int Deserialize(byte[] buffer, ref int pos)
{
	SN.Deserialize(buffer, ref pos);
	SusyID.Deserialize(buffer, ref pos);
	ObjectNr.Deserialize(buffer, ref pos);
	FirstIdx.Deserialize(buffer, ref pos);
	LastIdx.Deserialize(buffer, ref pos);
	StepSize.Deserialize(buffer, ref pos);
	MaxRequest.Deserialize(buffer, ref pos);

	return pos;
}

public override string ToString()
{
	StringBuilder sb = new StringBuilder();

	sb.Append(string.Format("SN={0}; ", SN.ToString()));
	sb.Append(string.Format("SusyID={0}; ", SusyID.ToString()));
	sb.Append(string.Format("ObjectNr={0}; ", ObjectNr.ToString()));
	sb.Append(string.Format("FirstIdx={0}; ", FirstIdx.ToString()));
	sb.Append(string.Format("LastIdx={0}; ", LastIdx.ToString()));
	sb.Append(string.Format("StepSize={0}; ", StepSize.ToString()));
	sb.Append(string.Format("MaxRequest={0}; ", MaxRequest.ToString()));

	return sb.ToString();
}
}
}
