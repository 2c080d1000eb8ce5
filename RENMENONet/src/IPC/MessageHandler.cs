/*
 * Reads length-framed messages from a set of sockets on one thread and dispatches them to
 * registered protocol handlers on a second thread. The receive thread selects over the read
 * sockets and accepts new connections on the server socket. It stores messages with the response
 * bit in a single shared response slot and queues all other messages for the handle thread. The
 * handle thread drains that queue, drops requests from senders whose authentication has not
 * succeeded, calls the matching ProtocolHandler, and then sends any events buffered while it was
 * processing. Request sends a message and blocks until the receive thread posts a matching
 * response or the wait times out. Both threads start in the constructor and stop once Disconnect
 * clears the running flag.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using RENMENO.Diagnostics;

namespace RENMENO.Net.IPC
{
    /// <summary>
    /// Message handling classe.
    /// </summary>
    public class MessageHandler
    {
        #region defines
        /// <summary>
        /// Bounds how long the receive loop blocks before it re-checks _running and rebuilds its
        /// socket snapshot, so sockets added meanwhile start being watched within that time.
        /// </summary>
        const int SelectTimeout = 200000;   // microseconds: 200 ms
        /// <summary>
        /// Milliseconds passed to Thread.Join in Disconnect before the handle thread is aborted.
        /// </summary>
        const int HandleTimeout = 20;       
        /// <summary>
        /// Seconds, since Request converts it with TimeSpan.FromSeconds for each wait on a
        /// response.
        /// </summary>
        const int ResponseTimeout = 20;     
        const int IdleTimeout = 20;         

        /// <summary>
        /// Requests with this id are the only ones an unauthenticated sender may have processed;
        /// with no handler registered under it they reach the built-in authentication case in
        /// HandleThread.
        /// </summary>
        const UInt16 InternalProtocolId = 0;
        const byte AuthenticateCmd = 0x01;

        /// <summary>
        /// Fixed header length read before the payload; Message.DataSizeOf and the Message
        /// constructor decode it.
        /// </summary>
        const int HeaderSize = 8;
        /// <summary>
        /// Top bit of the command id marks a response; Request expects its command id OR'd with it,
        /// e.g. 0x05 is answered by 0x85.
        /// </summary>
        const byte ResponseBit = 0x80;
        const uint MaxDataSize = 0x1000000;  // 16 MB: a larger length is taken for a corrupted header
        #endregion
        #region private fields
        /// <summary>
        /// Number of live receive/handle threads, changed with Interlocked; Disconnect and the
        /// finalizer wait for it to drop to zero.
        /// </summary>
        protected int _runningThreads;

        private EventHandler _removedAllReadingSockets;
        /// <summary>
        /// Sockets watched by the receive thread, the server socket included; accesses lock the
        /// list object itself.
        /// </summary>
        protected ArrayList _readSockets = new ArrayList();
        protected bool _running;
        /// <summary>
        /// While true, SendEvent queues messages in _events instead of sending them, so they go out
        /// after the current Process call returns.
        /// </summary>
        protected bool _processing;                 // Currently running/processing?
        protected Thread _receiveThread;
        protected Thread _handleThread;
        protected Socket _serverSocket;

        /// <summary>
        /// Requests waiting for the handle thread, filled by the receive thread.
        /// </summary>
        protected MessageQueue _queue = new MessageQueue();

        /// <summary>
        /// Wakes the handle thread after a push; Disconnect and the finalizer also set it so the
        /// thread can see _running is false.
        /// </summary>
        protected AutoResetEvent _messageReceived = new AutoResetEvent(false);
        /// <summary>
        /// Tells a waiting Request that the receive thread stored a new message in _response.
        /// </summary>
        protected AutoResetEvent _responseReceived = new AutoResetEvent(false);
        protected MessageQueue _events = new MessageQueue();           // Events to send back to the client
        /// <summary>
        /// Single response slot: the receive thread replaces the object with each received
        /// response, and Request writes the command id of the request it is sending.
        /// </summary>
        protected Message _response = new Message();                      // Expected response

        /// <summary>
        /// Count of consecutive partial headers, shared by all sockets and reset by any full
        /// header; past 10 the socket being read is dropped.
        /// </summary>
        protected int _corruptedHeader;
        /// <summary>
        /// Maps a protocol id to its ProtocolHandler.
        /// </summary>
        protected Hashtable _protocolRegister = new Hashtable();
        protected AuthenticationHandler _authentication;
        /// <summary>
        /// The handle thread drops non-internal requests from these sockets and prunes entries
        /// whose socket has left _readSockets.
        /// </summary>
        protected ArrayList _unauthenticated = new ArrayList();   // accepted sockets whose authentication has not succeeded
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHandler"/> class.
        /// </summary>
        public MessageHandler()
        {
            // Set before the threads start so their loops do not exit at once.
            _running = true;
            _receiveThread = new Thread(new ThreadStart(ReceiveThread));
            _receiveThread.Name = "IPC.MessageHandler.ReceiveThread";
            _receiveThread.Start();

            _handleThread = new Thread(new ThreadStart(HandleThread));
            _handleThread.Name = "IPC.MessageHandler.HandleThread";
            _handleThread.Start();

            // The handle thread only uses this for an authentication message, which needs an
            // accepted connection and so cannot arrive before the constructor returns.
            _authentication = new AuthenticationHandler(this);
        }
        /// <summary>
        /// Finalizes an instance of the <see cref="MessageHandler"/> class.
        /// </summary>
        ~MessageHandler()
        {
            // Stops the threads only if Disconnect has not already done so, waking the handle
            // thread once a second until both loops have ended.
            if (_running)
            {
                _running = false;

                while (_runningThreads > 0)
                {
                    _messageReceived.Set();
                    Thread.Sleep(1000);
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Disconnects this instance from other instances;threads and sockets.
        /// </summary>
        public void Disconnect()
        {
            // Both loops exit at their next check of the flag; the handle thread blocks in
            // WaitOne, so it must also be woken.
            _running = false;

            while (_runningThreads > 0)
            {
                try
                {

                    // force WaitOne to return
                    _messageReceived.Set();

                    // Gives the handle thread 20 ms to leave its loop, otherwise aborts it.
                    if (!_handleThread.Join(HandleTimeout))
                    {
                        _handleThread.Abort();
                        // decrement the reference count, because of .Abort
                        Interlocked.Decrement(ref _runningThreads);
                    }

                    // The receive thread is not joined; the loop relies on it leaving Select
                    // within SelectTimeout and decrementing the count itself.
                    Thread.Sleep(1000);
                }
                catch (ThreadStateException)
                {
                    // Join or Abort throw this when the handle thread is in a state they cannot
                    // act on, for example never started; the wait then ends.
                    break;
                }
            }
            // close the sockets
            foreach (Socket socket in _readSockets)
            {
                socket.Close();
            }

        }
        /// <summary>
        /// Adds the protocol.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        public void AddProtocol(ProtocolHandler protocol)
        {
            // A later registration with the same ProtocolId replaces the earlier handler.
            lock (_protocolRegister)
            {
                _protocolRegister[protocol.ProtocolId] = protocol;
            }
        }

        /// <summary>
        /// Adds a reading socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        public void AddReadingSocket(Socket socket)
        {
            lock (_readSockets)
            {
                _readSockets.Add(socket);
            }
        }

        /// <summary>
        /// Removes the reading socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        public void RemoveReadingSocket(Socket socket)
        {
            // Removal also closes the socket, so callers must not use it afterwards;
            // ReceiveMessage and a failed authentication both come through here.
            lock (_readSockets)
            {
                _readSockets.Remove(socket);
                socket.Close();
            }
            // For example, the last client disconnecting while no server socket is set raises
            // RemovedAllReadingSockets, outside the lock.
            if (_readSockets.Count == 0 && _removedAllReadingSockets != null)
            {
                // read all messages from all sockets
                _removedAllReadingSockets(this, new EventArgs());
            }
        }

        public event EventHandler RemovedAllReadingSockets
        {
            // Synchronized accessors lock the instance, so concurrent add and remove calls do not
            // race on the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _removedAllReadingSockets += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _removedAllReadingSockets -= value;
            }

        }

        /// <summary>
        /// Sets the server socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        public void SetServerSocket(Socket socket)
        {
            // Holding the lock across remove and add keeps the receive thread from taking its
            // snapshot in between; Monitor is reentrant, so the nested locks do not block. Passing
            // null only removes the current server socket.
            lock (_readSockets)
            {
                if (_serverSocket != null)
                {
                    // This also closes the previous server socket.
                    RemoveReadingSocket(_serverSocket);
                }

                _serverSocket = socket;
                if (_serverSocket != null)
                {
                    AddReadingSocket(socket);
                }
            }
        }
        /// <summary>
        /// Gets the client socket.
        /// </summary>
        /// <returns></returns>
        public Socket GetClientSocket()
        {
            Socket socket;

            lock (_readSockets)
            {
                // Returns the first entry of the list, or null when no socket is registered.
                if (_readSockets.Count > 0)
                    socket = _readSockets[0] as Socket;
                else
                    socket = null;
            }

            return socket;
        }
        /// <summary>
        /// Sends the specified socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public bool Send(Socket socket, Message message)
        {
            bool ok = true;
            try
            {
                // Sends the whole raw message, header and data, in one call.
                socket.Send(message.RawMessage);
            }
            catch (System.Exception)
            {
                // Failure statistics are kept separately for responses and requests, by the
                // response bit.
                if ((message.CommandId & ResponseBit) > 0)
                    Statistics.OnResponseSendFailed();
                else
                    Statistics.OnRequestSendFailed();
                ok = false;
            }

            if ((message.CommandId & ResponseBit) > 0)
                Statistics.OnResponseSend();
            else
                Statistics.OnRequestSend();

            return ok;
        }
        /// <summary>
        /// Requests the specified socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public Parameter Request(Socket socket, Message message)
        {
            Parameter parameter;

            // Locking the instance serializes Request calls, so only one caller waits on the
            // single response slot at a time.
            lock (this)
            {
                parameter = null;
                Message response = null;

                // reset response-message
                lock (_response)
                {
                    // The request's command id lacks the response bit, so a response already in
                    // the slot no longer matches cmd until a new one is received.
                    _response.CommandId = message.CommandId;
                }

                // send and wait for response-message
                if (Send(socket, message))
                {
                    lock (this)
                    {
                        // get expected response id
                        byte cmd = (byte)(message.CommandId | ResponseBit);

                        // read all responses until we get the expected one
                        bool pending = true;
                        while (pending)
                        {
                            // Each wait lasts up to ResponseTimeout seconds, and every mismatched
                            // response starts a new wait.
                            if (!_responseReceived.WaitOne(TimeSpan.FromSeconds(ResponseTimeout), false))
                            {
                                InfoMsg("WARNING: No response received ({0})!\n", cmd);
                                break;
                            }
                            lock (_response)
                            {
                                // is this the expected response?
                                if (_response.CommandId == cmd)
                                {
                                    // Keeps a reference to this message; a later response replaces
                                    // _response with another object rather than overwriting this
                                    // one.
                                    response = _response;
                                    pending = false;

                                    Statistics.OnResponseHandled();
                                }
                                else
                                {
                                    InfoMsg("WARNING: Ignoring unexpected response ({0} != {1})!\n", cmd, _response.CommandId);
                                    Statistics.OnResponseIgnored();
                                }
                            }
                        }
                    }
                }

                // Deserialize response if available
                if (response != null && _protocolRegister.Contains(message.ProtocolId))
                {
                    // Decodes with the handler of the request's protocol; parameter stays null
                    // after a send failure, a timeout or an unregistered protocol.
                    parameter = ((ProtocolHandler)_protocolRegister[message.ProtocolId]).Decode(response, false);
                }
            }
            return parameter;
        }
        /// <summary>
        /// Sends the event.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <param name="message">The message.</param>
        public void SendEvent(Socket socket, Message message)
        {
            // Send now or later?
            if (_processing)
            {
                // The message is tagged with its target socket so HandleThread can send it once
                // the current Process call has returned.
                lock (_events)
                {
                    message.Sender = socket;
                    _events.Push(message);
                }
            }
            else
            {
                // Outside processing the event is sent at once and the send result is discarded.
                Send(socket, message);
            }
        }
        #endregion
        #region InfoMessages
        /// <summary>
        /// Calls are removed at compile time, argument evaluation included, unless RODB_DEBUG is
        /// defined.
        /// </summary>
        [Conditional("RODB_DEBUG")]
        internal static void DbgMsg(string format, params object[] args)
        {
            Logging.WriteLine("RENMENO.Net.IPC.MessageHandler.DbgMsg: " + String.Format(format, args));
        }
        /// <summary>
        /// Logs at Info level with the class name as prefix.
        /// </summary>
        internal static void InfoMsg(string format, params object[] args)
        {
            Logging.WriteLine(MessageType.Info, "RENMENO.Net.IPC.MessageHandler.InfoMsg: " + String.Format(format, args));
        }
        #endregion
        #region private methods
        // ------------------ Receive ------------------

        protected void ReceiveThread()
        {
            Interlocked.Increment(ref _runningThreads);

            while (_running)
            {
                // create array
                ArrayList readSockets = new ArrayList();
                // Works on a copy because Select trims the list to readable sockets and other
                // threads add and remove entries meanwhile.
                lock (_readSockets)
                {
                    foreach (Socket socket in _readSockets)
                    {
                        readSockets.Add(socket);
                    }
                }

                // select
                if (readSockets.Count != 0)
                {
                    try
                    {
                        // Select leaves only readable sockets in the list; a listening socket
                        // stays when a connection is pending.
                        Socket.Select(readSockets, null, null, SelectTimeout);
                    }
                    catch (ObjectDisposedException)
                    {
                        // a socket was closed meanwhile, rebuild the list
                        continue;
                    }
                }
                else Thread.Sleep(20);

                // check all sockets
                if (readSockets.Contains(_serverSocket))
                {
                    // Select reported a pending connection, so Accept returns without waiting for
                    // one.
                    Socket clientSocket = _serverSocket.Accept();
                    // Only connections with an IP endpoint are registered and counted.
                    IPEndPoint endpoint = clientSocket.RemoteEndPoint as IPEndPoint;
                    if (endpoint != null)
                    {
                        InfoMsg("Accepting connection from {0}:{1}, socket {2}\n", endpoint.Address, endpoint.Port, clientSocket.Handle);
                        // accept remote client
                        AddReadingSocket(clientSocket);
                        Statistics.OnConnect();

                        // do not create an artificial request, see below
                        readSockets.Remove(_serverSocket);

                        // skip authentication for loopback connections
                        if (!endpoint.Address.Equals(IPAddress.Loopback))
                        {
                            // Marked before the artificial request is queued, so requests this
                            // client sends before authentication succeeds are dropped. Loopback is
                            // matched by equality with IPAddress.Loopback, 127.0.0.1.
                            lock (_unauthenticated) _unauthenticated.Add(clientSocket);

                            // create artifical authentication request
                            Message msg = new Message();
                            // The artificial request carries no data; HandleThread routes it to
                            // the internal authentication case.
                            msg.ProtocolId = InternalProtocolId;
                            msg.CommandId = AuthenticateCmd;
                            msg.Sender = clientSocket;

                            _queue.Push(msg);
                            _messageReceived.Set();
                        }
                    }
                }

                // Each remaining socket had data or a closed connection; one message is read from
                // each per pass.
                foreach (Socket socket in readSockets)
                {
                    // get message
                    Message message = ReceiveMessage(socket);

                    if (message != null)
                    {
                        // emulate unserialized data
                        if ((message.CommandId & ResponseBit) > 0)
                        {
                            // store response for later use
                            lock (_response) _response = message;
                            // Responses never enter the request queue; they only update the slot
                            // Request waits on.
                            Statistics.OnResponseReceived();

                            _responseReceived.Set();
                        }
                        else
                        {
                            // Requests and events from peers go to the handle thread.
                            _queue.Push(message);
                            Statistics.OnRequestReceived();

                            _messageReceived.Set();
                        }
                    }
                }
            }

            Interlocked.Decrement(ref _runningThreads);
        }


        /// <summary>
        /// Alternative receive loop that holds the monitor of the current _response object during
        /// each pass and queues only non-response messages, discarding responses; it does not count
        /// itself in _runningThreads.
        /// </summary>
        protected void ReceiveEventsThread()
        {
            while (_running)
            {
                // get lock for response (so we get exclusive sockets-access)
                Monitor.Enter(_response);

                ArrayList readSockets = new ArrayList();
                foreach (Socket socket in _readSockets)
                {
                    readSockets.Add(socket);
                }

                // select
                if (readSockets.Count != 0)
                {
                    Socket.Select(readSockets, null, null, SelectTimeout);
                    foreach (Socket socket in readSockets)
                    {
                        // get message
                        Message message = ReceiveMessage(socket);

                        // if it is not a response then it must be an event!
                        if (message != null && (message.CommandId & ResponseBit) <= 0)
                        {
                            // notify event available
                            _queue.Push(message);
                            Statistics.OnRequestReceived();
                            _messageReceived.Set();
                        }
                        // else: ignore message
                    }
                }
                // free lock
                Monitor.Exit(_response);

                // Sleeps with the lock released so other code can take it between passes.
                Thread.Sleep(20);
            }
        }

        protected Message ReceiveMessage(Socket socket)
        {

            Message message = null;
            byte[] preamble = new byte[HeaderSize];

            // read message header
            int pos = 0;
            try
            {
                // Loops because Receive can return fewer bytes than asked; 0 means the peer closed
                // the connection.
                while (pos < preamble.Length)
                {
                    int cnt = socket.Receive(preamble, pos, HeaderSize - pos, SocketFlags.None);
                    if (cnt == 0) break;

                    pos += cnt;
                }
            }
            catch (System.Exception)
            {
                // A receive error is treated like a closed connection, so the socket is removed
                // below.
                pos = 0;
            }

            // a length past MaxDataSize ends the connection like a closed one, before anything is allocated
            if (pos == preamble.Length && Message.DataSizeOf(preamble) > MaxDataSize)
            {
                InfoMsg("ERROR: Message too large!\n");
                pos = 0;
            }

            if (pos == preamble.Length)
            {
                // A full header resets the corruption count for every socket.
                _corruptedHeader = 0;

                // decode message
                message = new Message(socket, preamble);

                // get the rest of the data
                int msgSize = (int)message.DataSize;
                // The payload is written after the header, at offset HeaderSize, into the
                // message's own raw buffer.
                byte[] buffer = message.RawMessage;

                pos = 0;
                try
                {
                    while (pos < msgSize)
                    {
                        // E.g. with DataSize 100 and a first Receive of 60 bytes, the next call
                        // reads 40 bytes into offset 68.
                        int cnt = socket.Receive(buffer, preamble.Length + pos, msgSize - pos, SocketFlags.None);
                        // connection lost?
                        if (cnt == 0) break;

                        pos += cnt;
                    }
                }
                catch (System.Exception)
                {
                }

                // An incomplete payload drops the message but leaves the socket registered.
                if (pos != msgSize)
                {
                    // we may have not received all message
                    message = null;
                    Statistics.OnReadMessageError();
                }
            }
            else 
            {
                // Some but not all header bytes arrived; an oversize length or a receive error set
                // pos to 0 instead.
                if (pos > 0)
                {
                    // we may have not received the whole header
                    InfoMsg("ERROR: Header corrputed!\n");
                    _corruptedHeader++;
                }

                // Zero bytes means closed, failed or oversize; 11 partial headers in a row without
                // a full one between them also drop the socket.
                if (pos == 0 || _corruptedHeader > 10)
                {
                    // Remove closed or corrupted connection
                    InfoMsg("Removing client-socket {0}!\n", socket.Handle);

                    // Closes the socket and may raise RemovedAllReadingSockets on the receive
                    // thread.
                    RemoveReadingSocket(socket);
                    Statistics.OnDisconnect();
                }

                // Counted for every failed header read, normal closes included.
                Statistics.OnReadHeaderError();
            }

            return message;
        }

        // ------------------ Handle ------------------

        protected void HandleThread()
        {
            // Counted so Disconnect can wait for this loop to end.
            Interlocked.Increment(ref _runningThreads);

            while (_running)
            {
                try
                {
                    // process all messages
                    while (_queue.Size > 0)
                    {
                        // The whole queue is drained before waiting, since an AutoResetEvent can
                        // fold several Set calls into one wake.
                        Message message = _queue.Pop();

                        bool unauthenticated;
                        // Looked up under the lock because the receive thread adds entries
                        // concurrently.
                        lock (_unauthenticated) unauthenticated = _unauthenticated.Contains(message.Sender);

                        // who is responsible?
                        if (unauthenticated && message.ProtocolId != InternalProtocolId)
                        {
                            // the sender's authentication failed: its requests are dropped
                            InfoMsg("ERROR: Request of unauthenticated socket {0} dropped!\n", message.Sender.Handle);
                            // A dropped request is counted as a failed handle.
                            Statistics.OnRequestHandleFailed();
                        }
                        else if (_protocolRegister.Contains(message.ProtocolId))
                        {
                            // handle message
                            Statistics.OnRequestHandled();

                            // Brackets Process so SendEvent calls made while it runs queue their
                            // messages instead of sending them.
                            _processing = true;
                            ((ProtocolHandler)_protocolRegister[message.ProtocolId]).Process(message);
                            _processing = false;

                            // send delayed events
                            while (_events.Size != 0)
                            {
                                // Each delayed event goes to the socket SendEvent tagged it with.
                                Message msg = _events.Pop();
                                Send(msg.Sender, msg);
                                Statistics.OnEventSend();
                            }
                        }
                        else
                        {
                            // Internal messages reach this case only when no handler is registered
                            // under id 0; command ids other than AuthenticateCmd are ignored
                            // without a message.
                            if (message.ProtocolId == InternalProtocolId)
                            {
                                switch (message.CommandId)
                                {
                                    case AuthenticateCmd:
                                    {
                                        InfoMsg("Authenticating socket {0} ...\n", message.Sender.Handle);

                                        // Authenticate works on the sender's socket; on success
                                        // the sender's later requests pass the check above.
                                        if (_authentication.Authenticate(message.Sender))
                                        {
                                            lock (_unauthenticated) _unauthenticated.Remove(message.Sender);
                                            Statistics.OnAuthentication();
                                        }
                                        else
                                        {
                                            // remove unauthenticated connection
                                            InfoMsg("ERROR: Authentication failed!\n");
                                            Statistics.OnAuthenticationFailed();
                                            // Closes the socket; requests from it still in the
                                            // queue are dropped because it stays listed until the
                                            // pruning after the queue is drained.
                                            RemoveReadingSocket(message.Sender);
                                        }
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                // Messages with an unregistered protocol other than the internal
                                // one are logged and counted as failed.
                                InfoMsg("ERROR: Unknown protocol-id received: {0}\n", message.ProtocolId);
                                Statistics.OnRequestHandleFailed();
                            }
                        }
                    }

                    // the queue holds no more requests of the sockets that were closed
                    lock (_unauthenticated) lock (_readSockets)
                        for (int i = _unauthenticated.Count - 1; i >= 0; i--)
                            if (!_readSockets.Contains(_unauthenticated[i])) _unauthenticated.RemoveAt(i);

                    // wait for more messages
                    _messageReceived.WaitOne();
                }
                catch (System.Exception)
                {
                }
            }

            // Reached only when the loop exits normally; an aborted handle thread is counted down
            // by Disconnect instead.
            Interlocked.Decrement(ref _runningThreads);
        }
        #endregion
    }
}
