/*
 * Runs a challenge-and-answer exchange over the IPC protocol handler. Authenticate sends a version
 * and a random number through SendRequest and accepts the peer only if its answer equals CalcRes
 * of the same pair. IPCAuthenticate is the peer's side and computes that answer for an incoming
 * request. Because both sides share CalcRes, they agree only on versions it knows. The two
 * parameter classes carry the same method id, which pairs a request with its result, and each
 * serializes its fields in declaration order.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics.CodeAnalysis;

namespace RENMENO.Net.IPC
{
    /// <summary>
    /// authentication class
    /// </summary>
    public class AuthenticationHandler : ProtocolHandler
    {
        #region enums
        /// <summary>
        /// Method id of the only request, used by both parameter classes.
        /// </summary>
        private enum Methods
        {
            AuthenticationId=1
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationHandler"/> class.
        /// </summary>
        /// <param name="messageHandler">The message handler.</param>
        public AuthenticationHandler(MessageHandler messageHandler)
            : base((ushort)ProtocolHandler.Protocols.Authentication, messageHandler)
        {
        }
        #endregion
        #region public methods
        /// <summary>
        /// Authenticates the specified socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <returns></returns>
        public bool Authenticate(Socket socket)
        {
            // create authentication parameter
            Random random = new Random();
            AuthenticationParam request = new AuthenticationParam();
            request.Version = 1;
            // Random.Next(Int32.MaxValue) returns 0 to Int32.MaxValue - 1, so adding the version
            // cannot wrap the uint.
            request.Rand = (uint)random.Next(Int32.MaxValue);

            // send parameter and get result
            try
            {
                // Any failure, including a reply of another type that fails the cast, is logged in
                // the catch and ends as false.
                AuthenticationRes response = (AuthenticationRes)SendRequest(socket, request);
                return response.Res == CalcRes(socket, request.Version, request.Rand);
            }
            catch (Exception e)
            {
                RENMENO.Diagnostics.Logging.WriteLine(RENMENO.Diagnostics.MessageType.Error, "EXCEPTION in AuthenticationHandler.Authenticate: " + e);
            }

            return false;
        }

        /// <summary>
        /// IPCs the authenticate.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        public AuthenticationRes IPCAuthenticate(AuthenticationParam p)
        {
            AuthenticationRes res = new AuthenticationRes();
            // Answers on whatever client socket the message handler reports; the socket does not
            // enter the calculation.
            res.Res = CalcRes(_messageHandler.GetClientSocket(), p.Version, p.Rand);

            return res;
        }
        /// <summary>
        /// Calculates the result.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <param name="version">The version.</param>
        /// <param name="rand">The rand.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "socket")]
        private static UInt32 CalcRes(Socket socket, UInt16 version, UInt32 rand)
        {
            UInt32 _result = 0;

            // Version 1 answers rand + 1, so a challenge of 1000 expects 1001; any other version
            // yields 0.
            switch (version)
            {
                case 0x01:
                    _result = rand + version;
                    break;
            }

            return _result;
        }
        #endregion
        #region ParameterClasses

        /// <summary>
        /// Authentication parameter.
        /// </summary>
        public class AuthenticationParam : Parameter
        {
            /// <summary>
            /// On the wire, Version is a word followed by Rand as a double word, in both reading
            /// and writing.
            /// </summary>
            public UInt16 Version;
            public UInt32 Rand;

            public AuthenticationParam()
            {
                // Setting the method id in the constructor routes every instance to
                // AuthenticationId with no further setup.
                _methodId = (byte)AuthenticationHandler.Methods.AuthenticationId;
            }
            public override void Deserialize(Message message)
            {
                ByteReader reader = new ByteReader(message);
                reader.Word(ref Version);
                reader.DWord(ref Rand);
            }

            public override Message Serialize()
            {
                ByteWriter writer = new ByteWriter(100);
                writer.Word(ref Version);
                writer.DWord(ref Rand);

                return writer.GetMessage();
            }
        }
        /// <summary>
        /// Authentication result.
        /// </summary>
        public class AuthenticationRes : Parameter
        {
            /// <summary>
            /// Res alone forms the reply, written as one double word.
            /// </summary>
            public UInt32 Res;

            public AuthenticationRes()
            {
                _methodId = (byte)AuthenticationHandler.Methods.AuthenticationId;
            }
            public override void Deserialize(Message message)
            {
                ByteReader reader = new ByteReader(message);
                reader.DWord(ref Res);
            }
            public override Message Serialize()
            {
                ByteWriter writer = new ByteWriter(100);
                writer.DWord(ref Res);

                return writer.GetMessage();
            }
        }
        #endregion

    }
}
