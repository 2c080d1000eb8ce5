/*
 * Provides the stream-based form of an IPC parameter. Serialize and Deserialize create a fresh
 * BinaryWriter or BinaryReader over a memory stream and then call the Write or Read hook, which
 * subclasses override to move their fields through _writer or _reader. The string dictionary
 * helpers give those hooks one shared wire layout.
 */
using System.Collections.Specialized;
using System.IO;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for StreamedParameter.
	/// </summary>
	public class StreamedParameter : IPCParameter
	{
		protected BinaryWriter _writer;
		protected BinaryReader _reader;
		
		public StreamedParameter() : base()
		{
			methodId = 0;
		}
		
		public override void Deserialize(byte[] data)
		{
			_reader = new BinaryReader((Stream) new MemoryStream(data));
			Read();
		}

		public override byte[] Serialize()
		{
			_writer = new BinaryWriter((Stream) new MemoryStream());
			Write();
			return ((MemoryStream)_writer.BaseStream).ToArray();
		}

		public virtual void Read()
		{ }

		public virtual void Write()
		{ }

		public ListDictionary ReadStringListDictionary()
		{
			ListDictionary ld = new ListDictionary();
			int count = _reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string key = _reader.ReadString();
				ld[key] = _reader.ReadString();
			}
			return ld;
		}

		public void WriteStringListDictionary(ListDictionary dictionary)
		{
			// The layout is a 32-bit count followed by that many key and value pairs, each written
			// as a length-prefixed string. Keys and values must be strings, and
			// ReadStringListDictionary reads the same order back.
			_writer.Write(dictionary.Count);
			foreach (string key in dictionary.Keys)
			{
				_writer.Write(key);
				_writer.Write((dictionary[key] as string));
			}
		}
    }
}
