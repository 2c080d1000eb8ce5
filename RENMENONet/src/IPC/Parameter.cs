/*
 * Base for payloads exchanged between server and client; each subclass carries the byte id of the
 * handler method it belongs to and converts itself to and from a Message.
 */
namespace RENMENO.Net.IPC
{
  /// <summary>
  /// Abstract base class for all parameters that are exchanged between server and clients.
  /// </summary>
  public abstract class Parameter 
  {
      /// <summary>
      /// The identifier of the method to wich the parameter belongs. 
      /// </summary>
      protected byte _methodId;
      /// <summary>
      /// Serializes the parameter to a message.
      /// </summary>
      public abstract Message Serialize();
      /// <summary>
      /// Deserializes the parameter from a message.
      /// </summary>
      /// <param name="message">The message.</param>
      public abstract void Deserialize(Message message);
      
      /// <summary>
      /// Initializes a new instance of the <see cref="Parameter"/> class.
      /// </summary>
      public Parameter() 
      {
      }
      /// <summary>
      /// Initializes a new instance of the <see cref="Parameter"/> class.
      /// </summary>
      /// <param name="methodId">The method identifier.</param>
      public Parameter(byte methodId)
      {
          // ProtocolHandler reads MethodId from an instance built with the parameterless
          // constructor, so a subclass must set the id there for its method to be registered under
          // it rather than 0.
          _methodId = methodId;
      }
      /// <summary>
      /// Gets or sets the method identifier.
      /// </summary>
      /// <value>The method id.</value>
      public byte MethodId
      {
          get { return _methodId; }
          set { _methodId = value; }
      }
  }
}
