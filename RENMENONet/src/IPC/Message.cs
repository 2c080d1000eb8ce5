using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;

namespace RENMENO.Net.IPC
{
	/// <summary>
	/// Implementation of the transferred message
	/// </summary>
	public class Message
	{
		/// <summary>
		/// Offset of protocol id in data 
		/// </summary>
		public const int ProtocolOffset = 0;
		
		/// <summary>
		/// Offset of command id in data
		/// </summary>
		public const int CommandOffset = 2;
		
		/// <summary>
		/// Offset of parameter length in data
		/// </summary>
		public const int ParamLengthOffset = 4;
		
		/// <summary>
		/// Length of message header
		/// </summary>
		public const int HeaderLength = 8;
		
		/// <summary>
		/// Reference to sender of message. May be null !
		/// </summary>
		protected Socket _sender = null;
		
		/// <summary>
		/// raw message
		/// </summary>
		protected byte[] _data;
		
		/// <summary>
		/// Default Ctor
		/// </summary>
		public Message()
		{
			_data = new byte[HeaderLength];
		}
		
		/// <summary>
		/// Create a message
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId="8+dataSize")]
		public Message( byte[] data, int dataSize )
		{
			_data = new byte[HeaderLength+dataSize];
			DataSize = (uint)dataSize;
			Array.Copy( data, 0, _data, HeaderLength, dataSize );
		}
		
		/// <summary>
		/// Create a message
		/// </summary>
		public Message(Socket sender, byte[] header)
		{
			_sender = sender;
			uint dataSize = DataSizeOf( header );
			
			_data = new byte[HeaderLength + dataSize]; 
			Array.Copy( header, 0, _data, ProtocolOffset, HeaderLength ); 
		}

		/// <summary>
		/// The size of the attached data that a received header declares
		/// </summary>
		public static uint DataSizeOf( byte[] header )
		{
			return (uint)( header[ParamLengthOffset] << 24 ) |
                   (uint)( header[ParamLengthOffset+1] << 16 ) |
                   (uint)( header[ParamLengthOffset+2] << 8) |
                   header[ParamLengthOffset+3];
		}

		/// <summary>
		/// Get/Set the cam 16 value handling the destination/source server/client
		/// </summary>
		public ushort ProtocolId
		{
			get { try { return (ushort)( _data[ProtocolOffset] << 8 | _data[ProtocolOffset+1] ); } catch( Exception ) { return 0; } }
			set
			{
				_data[ProtocolOffset] = (byte)( value >> 8 );
				_data[ProtocolOffset+1] = (byte)value;
			}
		}
		
		/// <summary>
		/// Get/Set the command identification
		/// </summary>
		public byte CommandId
		{
			get { try { return (byte)( _data[CommandOffset] ); } catch( Exception ) { return 0; } }
			set { _data[CommandOffset] = value; }
		}
		
		/// <summary>
		/// Get/Set the size of the attached data
		/// </summary>
		public uint DataSize
		{
			get { try { return (uint)( _data[ParamLengthOffset] << 24 ) |
					           (uint)( _data[ParamLengthOffset+1] << 16 ) |
					           (uint)( _data[ParamLengthOffset+2] << 8) |
					           _data[ParamLengthOffset+3]; } catch( Exception ) { return 0; } }
			set 
			{ 
				_data[ParamLengthOffset] = (byte)( value >> 24 );
				_data[ParamLengthOffset+1] = (byte)( value >> 16 );
				_data[ParamLengthOffset+2] = (byte)( value >> 8 );
				_data[ParamLengthOffset+3] = (byte)value; 
			}
		}
		
		/// <summary>
		/// Get/Set the message Data
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public byte[] Data
		{
			get 
			{ 
				if( _data.Length > HeaderLength )
				{
					byte[] data = new byte[_data.Length - HeaderLength];
					Array.Copy( _data, HeaderLength, data, 0, _data.Length - HeaderLength );
					return data; 
				}
				return null;
			}
			set
			{
				if( _data.Length != value.Length + HeaderLength )
				{
					byte[] data = new byte[value.Length + HeaderLength];
					Array.Copy( _data, 0, data, 0, HeaderLength );
					_data = data;
				}
				Array.Copy( value, 0, _data, HeaderLength, value.Length );
				DataSize = (uint)value.Length;
			}
		}
		
		/// <summary>
		/// Get the total, raw message
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public byte[] RawMessage
		{
			get { return (byte[])_data; }
		}
		
		/// <summary>
		/// Get the size of the message
		/// </summary>
		public int Size
		{
			get { return _data.Length; }
		}
		
		/// <summary>
		/// Get/Set the sender
		/// </summary>
		public Socket Sender
		{
			get { return _sender; }
			set { _sender = value; }
		}
	}//class
}//namespace
