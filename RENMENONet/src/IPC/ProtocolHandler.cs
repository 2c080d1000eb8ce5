/*
 * Dispatches the messages of one protocol to methods of a subclass, which are found by reflection.
 * On construction the handler registers itself with its MessageHandler and maps each public
 * method's Parameter-derived argument type to that method, keyed by the parameter's MethodId.
 * Incoming requests are decoded into that type, the method is invoked, and a returned Parameter is
 * sent back with the command's high bit set to mark it as a reply; Decode also turns replies into
 * the method's return type. Outgoing requests and events are stamped with the protocol id and the
 * parameter's method id.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Net.Sockets;

namespace RENMENO.Net.IPC
{
	/// <summary>
	/// Abstract base class for all protocol handler implementations. Defines the skeleton for all, standard protocol assignments
	/// </summary>
	public abstract class ProtocolHandler
	{
		/// <summary>
		/// The identifier of the protocol
		/// </summary>
		protected ushort _protocolId;
		
		/// <summary>
		/// A reference to the connected messagehandler. Needed for dispatching the messages
		/// </summary>
		protected MessageHandler _messageHandler;
		
		/// <summary>
		/// The list with all registered methods. Methodid is the key
		/// </summary>
		protected ListDictionary _methodRegister = new ListDictionary();

		/// <summary>
		/// Temporary storage for the necessary parameters. Methodid is the key
		/// </summary>
		protected ListDictionary _methodParameter = new ListDictionary();

		/// <summary>
		/// Protocol ids of the handlers the framework registers itself (0 is the internal protocol)
		/// </summary>
		public enum Protocols : ushort
		{
			Authentication = 1
		}

		/// <summary>
		/// Creates a new protocollhandler. 
		/// </summary>
		/// <param name="protoclId">the identifier for the protocolhandler</param>
		/// <param name="messageHandler"> a reference to the message-handler the protocolhandler is running for</param>
		public ProtocolHandler(ushort protoclId, MessageHandler messageHandler)
		{
			_protocolId = protoclId;
			_messageHandler = messageHandler;
			
			// Register runs from this base constructor, so GetType already yields the derived type
			// and its methods are found, but the derived constructor body has not run yet.
			_messageHandler.AddProtocol(this);
			//we register just for this protocol-handler
			Register();
		}
		
		/// <summary>
		/// To register the methods at runtime. Each public method, that has a parameter
		/// derived from class Parameter is registered for message handling. The methodid is taken
		/// from the calling parameter
		/// </summary>
		protected void Register()
		{
			//we use reflection to determine what messages we expect
			MethodInfo[] methods = GetType().GetMethods( BindingFlags.Instance | BindingFlags.Public );
			if( methods != null )
			{
				for( int i = 0; i < methods.Length; i++ )
              	{
              		ParameterInfo[] parameters = methods[i].GetParameters();
              		if( parameters != null )
              		{
              			for( int j = 0; j < parameters.Length; j++ )
              			{
							Type parameter = parameters[j].ParameterType;
              				// Only the first Parameter-derived argument of a method counts,
              				// because the break below stops the scan there; methods with none are
              				// not registered.
              				if( parameter.IsSubclassOf( typeof( Parameter ) ) )
              				{
              					//we instanciate a temporary parameter object for determining the identifier
              					Parameter p = (Parameter)Activator.CreateInstance( parameter );
              					byte methodId = p.MethodId;
              				    // Keys are boxed bytes, and a second method with the same id
              				    // overwrites the first. Lookups must also use a byte, because a
              				    // boxed int never equals a boxed byte.
              				    _methodRegister[methodId] = methods[i];
              				    _methodParameter[methodId] = parameter;
              				    break;
              				}
              			}//for j
              		}//if
              	}//for i
			}//if
		}//Register

		/// <summary>
		/// To decode a certain message. Use this message for manually parameter decoding for a certain message
		/// Cave! internal cams used for result assignments are masked out
		/// </summary>
		/// <returns>the appropriate parameter object or null</returns>
		public Parameter Decode(Message message, bool isRequest)
		{
			// Clearing the high bit maps a reply back to its request id, e.g. 0x85 & 0x7F = 0x05,
			// and the byte cast keeps the key type matching the register.
			byte cmd = (byte)( message.CommandId & 0x7F );
			Parameter param = null;
			if( _methodRegister.Contains( cmd ) )
			{
				if( isRequest )
				{
					// For a request the payload is the registered argument type; for a reply it is
					// the return type of the registered method, which must itself derive from
					// Parameter.
					Type paramType = _methodParameter[cmd] as Type;
					//we create a temporar parameter object to attach the certain data-object to it
					param = (Parameter)Activator.CreateInstance( paramType );
					param.Deserialize( message );
				}
				else
				{
					MethodInfo info = _methodRegister[cmd] as MethodInfo;
					Type retType = info.ReturnType;
					param = (Parameter)Activator.CreateInstance( retType );
					param.Deserialize( message );
				}
			}//if
			// Null when no method is registered for the id.
			return param;
		}
		
		/// <summary>
		/// Processes the message for a certain method
		/// </summary>
		public void Process(Message message)
		{
			if( _methodRegister.Contains( message.CommandId ) )
			{
				//we have to do some reflection for finding the message/methid dispatcher
				Parameter param = Decode( message, true );
				
				MethodInfo info = _methodRegister[message.CommandId] as MethodInfo;
				//the method doesnt use a return value so we invoke it and we're done
				if( info.ReturnType.IsSubclassOf( typeof( void ) ) )
				{
					info.Invoke( this, new object[]{ param } );
					return;
				}
				//something to return, so we use the return value and send it back to the sender
				Parameter retParam = null;

				// A failing method is logged, with the inner exception that Invoke wraps when
				// present, and counted; retParam then stays null, so no reply is sent.
				try
				{
					retParam = info.Invoke( this, new object[]{ param } ) as Parameter;
				}
				catch( Exception ex )
				{
					MessageHandler.InfoMsg( "ERROR: Method {0} of protocol {1} failed: {2}\n", message.CommandId, message.ProtocolId, ex.InnerException ?? ex );
					Statistics.OnRequestHandleFailed();
				}

				if( retParam != null )
				{
					Message outMsg = retParam.Serialize();
					outMsg.ProtocolId = message.ProtocolId;
					// Setting the high bit marks the message as the reply to this command, e.g.
					// command 5 goes back as 0x85 (133).
					outMsg.CommandId = (byte)( ( message.CommandId | 0x80 ) );
    				_messageHandler.Send( message.Sender, outMsg );
				}			
			}//if
		}

		/// <summary>
		/// Sends a request to a server. If the server-answer arrives it returns with the appropriate Parameter-object otherwise internal types
		/// </summary>
		public Parameter SendRequest(Socket receiver, Parameter parameter)
		{
			Message outMsg = parameter.Serialize();     
			outMsg.ProtocolId = ProtocolId;        
			outMsg.CommandId = parameter.MethodId; 
			return _messageHandler.Request( receiver, outMsg );
		}
				
		/// <summary>
		/// Sends a message to a client
		/// </summary>
		public void SendEvent(Socket receiver, Parameter parameter)
		{
			Message outMsg = parameter.Serialize();     
			outMsg.ProtocolId = ProtocolId;        
			outMsg.CommandId = parameter.MethodId; 
			_messageHandler.SendEvent( receiver, outMsg );
		}
		
		/// <summary>
		/// Sends a request to a server. If the server-answer arrives it returns with the appropriate 
		/// Parameter-object otherwise internal types. Clientsocket is the local Socket assignment for thisConnection
		/// </summary>
		public Parameter SendRequest(Parameter parameter)
		{
			// These overloads take the receiver from the MessageHandler's GetClientSocket.
			return SendRequest( _messageHandler.GetClientSocket(), parameter );
		}
				
		/// <summary>
		/// Sends a message to a client. Clientsocket is the local Socket assignment for thisConnection
		/// </summary>
		public void SendEvent(Parameter parameter)
		{
			SendEvent( _messageHandler.GetClientSocket(), parameter );
		}
		
		/// <summary>
		/// Gets the protocol identifier this handler is created for
		/// </summary>
		public ushort ProtocolId
		{
			get { return _protocolId; }
		}
	}//class
}//namespace
