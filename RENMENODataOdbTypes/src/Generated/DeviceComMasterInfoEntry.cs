/*
 * Packs two U64 values into one record whose Serialize and Deserialize move a single shared buffer
 * position through them in a fixed order, 8 bytes each and 16 in all.
 */
using RENMENO.Data.Odb.Types;
using System.Text;

// Generated source code
namespace RENMENO.Data.Odb.Types.Generated
{
public class DeviceComMasterInfoEntry : OdbRecord
{
public U64 LastDataReceive = new U64();
public U64 LoginStatus = new U64();

public DeviceComMasterInfoEntry()
{
}

public override int Size()
{
	int size = 0;

	size += LastDataReceive.Size();
	size += LoginStatus.Size();

	return size;
}

public override int Serialize(byte[] buffer, ref int pos)
{
	LastDataReceive.Serialize(buffer, ref pos);
	LoginStatus.Serialize(buffer, ref pos);

	return pos;
}

public override int Deserialize(byte[] buffer, ref int pos)
{
	LastDataReceive.Deserialize(buffer, ref pos);
	LoginStatus.Deserialize(buffer, ref pos);

	return pos;
}

public override string ToString()
{
	StringBuilder sb = new StringBuilder();

	// U64.ToString gives the decimal value and then the hex value, so a value of 5 prints as
	// LastDataReceive=5, a tab, and then [0x0000000000000005]; .
	sb.Append(string.Format("LastDataReceive={0}; ", LastDataReceive.ToString()));
	sb.Append(string.Format("LoginStatus={0}; ", LoginStatus.ToString()));

	return sb.ToString();
}
}
}
