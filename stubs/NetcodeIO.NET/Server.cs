// Small working replacement for Netcode.IO.NET's Server (the library is not served by NuGet): accepts clients with signed connect tokens over real UDP.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetcodeIO.NET
{
    /// <summary>
    /// Listens on one UDP socket. A client is let in when its connect token is signed with this
    /// server's private key, names this protocol, has not expired and a slot is free. Events are
    /// raised on the server's receive thread.
    /// </summary>
    public sealed class Server
    {
        /// <summary>
        /// Runs one UDP socket and one background thread that reads datagrams, dispatches them by
        /// their first byte, admits clients and times out silent ones. Client slots live in an
        /// array guarded by a lock, because Disconnect and SendPayload can be called from other
        /// threads. A client is admitted when its token passes an HMAC-SHA256 check, names this
        /// protocol, has not expired, has no other live connection under its client ID and a slot
        /// is free. Unlike netcode.io, the token is signed rather than encrypted, there is no
        /// challenge step, and payloads travel unencrypted.
        /// </summary>
        private const double KEEPALIVE_SECONDS = 0.25;

        private int _maxSlots;
        private string _address;
        private int _port;
        private ulong _protocolID;
        private byte[] _privateKey;
        private RemoteClient[] _clients;
        private Socket _socket;
        private Thread _thread;
        private volatile bool _running;
        private volatile bool _suspended;
        private Stopwatch _clock = Stopwatch.StartNew();
        private object _lock = new object();

        public event RemoteClientConnectedEventHandler OnClientConnected;
        public event RemoteClientDisconnectedEventHandler OnClientDisconnected;
        public event RemoteClientMessageReceivedEventHandler OnClientMessageReceived;
        public event ServerStoppedEventHandler OnServerStopped;

        public Server(int maxSlots, string address, int port, ulong protocolID, byte[] privateKey)
        {
            if (maxSlots <= 0) { throw new ArgumentOutOfRangeException("maxSlots"); }
            if (privateKey == null) { throw new ArgumentNullException("privateKey"); }

            _maxSlots = maxSlots;
            _address = address;
            _port = port;
            _protocolID = protocolID;
            _privateKey = (byte[])privateKey.Clone();
            _clients = new RemoteClient[maxSlots];
            LogLevel = NetcodeLogLevel.Error;
        }

        public NetcodeLogLevel LogLevel { get; set; }

        /// <summary>
        /// The bound port once started (a port of 0 asks the system for a free one).
        /// </summary>
        public int Port { get { return _port; } }

        public int MaxSlots { get { return _maxSlots; } }

        public bool IsRunning { get { return _running; } }

        public void Start()
        {
            if (_running) { throw new InvalidOperationException("Server is already running"); }

            IPAddress address = IPAddress.Parse(_address);
            _socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(new IPEndPoint(address, _port));
            _socket.ReceiveTimeout = 50;
            _port = ((IPEndPoint)_socket.LocalEndPoint).Port;

            _running = true;
            _thread = new Thread(ReceiveLoop);
            _thread.IsBackground = true;
            _thread.Name = "NetcodeServer:" + _port;
            _thread.Start();
            Log(NetcodeLogLevel.Info, "Server listening on " + _socket.LocalEndPoint);
        }

        /// <summary>
        /// Disconnects every client, closes the socket and raises OnServerStopped(true).
        /// </summary>
        public void Stop()
        {
            if (!_running) { return; }

            for (int i = 0; i < _clients.Length; i++)
            {
                RemoteClient client = _clients[i];
                if (client != null)
                    Disconnect(client, "Server stopped");
            }

            _running = false;
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
            _thread = null;
            _socket.Close();
            OnServerStopped?.Invoke(true);
        }

        /// <summary>
        /// Stops handling traffic and timeouts without dropping anyone.
        /// </summary>
        public void SuspendServer()
        {
            _suspended = true;
        }

        /// <summary>
        /// Handles traffic again; clients get a fresh timeout. False when the server was not
        /// suspended.
        /// </summary>
        public bool ResumeServer()
        {
            if (!_suspended) { return false; }

            lock (_lock)
            {
                double now = Now();
                for (int i = 0; i < _clients.Length; i++)
                {
                    if (_clients[i] != null)
                        _clients[i].LastReceiveTime = now;
                }
            }
            _suspended = false;
            return true;
        }

        /// <summary>
        /// Tells the client it is disconnected, frees its slot and raises OnClientDisconnected.
        /// </summary>
        public void Disconnect(RemoteClient client, string reason = null)
        {
            if (client == null) { throw new ArgumentNullException("client"); }

            lock (_lock)
            {
                if (!client.Connected || _clients[client.ClientIndex] != client) { return; }
                client.Connected = false;
                _clients[client.ClientIndex] = null;
            }

            Log(NetcodeLogLevel.Info, "Client " + client.ClientID + " disconnected" + (reason != null ? ": " + reason : string.Empty));
            // Sent a few times, since a datagram may be lost.
            for (int i = 0; i < 3; i++)
                SendPacket(client.RemoteEndpoint, PacketType.Disconnect, null, 0, 0);

            OnClientDisconnected?.Invoke(client);
        }

        internal void SendPayload(RemoteClient client, byte[] payload, int payloadSize)
        {
            if (!client.Connected) { return; }
            client.LastSendTime = Now();
            SendPacket(client.RemoteEndpoint, PacketType.Payload, payload, 0, payloadSize);
        }

        private double Now()
        {
            return _clock.Elapsed.TotalSeconds;
        }

        private void SendPacket(EndPoint target, PacketType type, byte[] data, int offset, int length)
        {
            byte[] packet = new byte[length + 1];
            packet[0] = (byte)type;
            if (length > 0)
                Buffer.BlockCopy(data, offset, packet, 1, length);

            try
            {
                // Packets go out in plain form, whereas netcode.io encrypts every packet after the
                // handshake with keys for that connection.
                _socket.SendTo(packet, target);
            }
            catch (SocketException e)
            {
                Log(NetcodeLogLevel.Error, "Send failed: " + e.Message);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[65536];
            bool failed = false;
            while (_running)
            {
                EndPoint sender = new IPEndPoint(_socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int received = 0;
                try
                {
                    received = _socket.ReceiveFrom(buffer, ref sender);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode != SocketError.TimedOut && e.SocketErrorCode != SocketError.ConnectionReset)
                    {
                        Log(NetcodeLogLevel.Error, "Receive failed: " + e.Message);
                        failed = true;
                        break;
                    }
                }
                catch (ObjectDisposedException)
                {
                    break;
                }

                if (!_suspended)
                {
                    if (received > 0)
                        HandlePacket(buffer, received, sender);
                    CheckClients();
                }
            }

            if (failed && _running)
            {
                _running = false;
                OnServerStopped?.Invoke(false);
            }
        }

        private RemoteClient FindClient(EndPoint endpoint)
        {
            for (int i = 0; i < _clients.Length; i++)
            {
                if (_clients[i] != null && _clients[i].RemoteEndpoint.Equals(endpoint))
                    return _clients[i];
            }
            return null;
        }

        private void HandlePacket(byte[] buffer, int size, EndPoint sender)
        {
            PacketType type = (PacketType)buffer[0];
            RemoteClient client;
            lock (_lock)
                client = FindClient(sender);

            switch (type)
            {
                case PacketType.ConnectionRequest:
                    HandleConnectionRequest(buffer, size, sender, client);
                    break;

                case PacketType.Payload:
                    if (client == null) { return; }
                    client.LastReceiveTime = Now();
                    byte[] payload = new byte[size - 1];
                    Buffer.BlockCopy(buffer, 1, payload, 0, size - 1);
                    OnClientMessageReceived?.Invoke(client, payload, payload.Length);
                    break;

                case PacketType.KeepAlive:
                    if (client != null)
                        client.LastReceiveTime = Now();
                    break;

                case PacketType.Disconnect:
                    if (client != null)
                        Disconnect(client, "Client disconnected");
                    break;
            }
        }

        private void HandleConnectionRequest(byte[] buffer, int size, EndPoint sender, RemoteClient existing)
        {
            // A client already in (its acceptance was lost) is told again.
            if (existing != null)
            {
                SendAccepted(existing);
                return;
            }

            // The token is only checked against its signature, not decrypted. A valid request
            // takes a slot at once, where netcode.io would first send a challenge and wait for the
            // client's response.
            ConnectToken token = ConnectToken.Read(buffer, 1, size - 1);
            if (token == null || !token.IsSignedWith(_privateKey))
            {
                Log(NetcodeLogLevel.Debug, "Refused connection from " + sender + ": invalid connect token");
                SendPacket(sender, PacketType.ConnectionDenied, null, 0, 0);
                return;
            }
            if (token.ProtocolID != _protocolID)
            {
                Log(NetcodeLogLevel.Debug, "Refused connection from " + sender + ": wrong protocol");
                SendPacket(sender, PacketType.ConnectionDenied, null, 0, 0);
                return;
            }
            if (token.IsExpired(ConnectToken.Now()))
            {
                Log(NetcodeLogLevel.Debug, "Refused connection from " + sender + ": connect token expired");
                SendPacket(sender, PacketType.ConnectionDenied, null, 0, 0);
                return;
            }

            RemoteClient client = null;
            lock (_lock)
            {
                int freeSlot = -1;
                for (int i = 0; i < _clients.Length; i++)
                {
                    // One connection per client ID.
                    if (_clients[i] != null && _clients[i].ClientID == token.ClientID) { freeSlot = -2; break; }
                    if (_clients[i] == null && freeSlot == -1) { freeSlot = i; }
                }

                if (freeSlot >= 0)
                {
                    client = new RemoteClient(this, token.ClientID, freeSlot, sender, token.UserData, token.TimeoutSeconds);
                    client.Connected = true;
                    client.LastReceiveTime = Now();
                    _clients[freeSlot] = client;
                }
            }

            if (client == null)
            {
                Log(NetcodeLogLevel.Debug, "Refused connection from " + sender + ": server full or client already connected");
                SendPacket(sender, PacketType.ConnectionDenied, null, 0, 0);
                return;
            }

            Log(NetcodeLogLevel.Info, "Client " + client.ClientID + " connected from " + sender + " in slot " + client.ClientIndex);
            SendAccepted(client);
            OnClientConnected?.Invoke(client);
        }

        private void SendAccepted(RemoteClient client)
        {
            byte[] index = BitConverter.GetBytes(client.ClientIndex);
            client.LastSendTime = Now();
            SendPacket(client.RemoteEndpoint, PacketType.ConnectionAccepted, index, 0, index.Length);
        }

        /// <summary>
        /// Times out silent clients and keeps idle connections alive.
        /// </summary>
        private void CheckClients()
        {
            double now = Now();
            for (int i = 0; i < _clients.Length; i++)
            {
                RemoteClient client = _clients[i];
                if (client == null) { continue; }

                if (client.TimeoutSeconds > 0 && now - client.LastReceiveTime > client.TimeoutSeconds)
                {
                    Disconnect(client, "Timed out");
                    continue;
                }

                if (now - client.LastSendTime > KEEPALIVE_SECONDS)
                {
                    client.LastSendTime = now;
                    SendPacket(client.RemoteEndpoint, PacketType.KeepAlive, null, 0, 0);
                }
            }
        }

        private void Log(NetcodeLogLevel level, string message)
        {
            if (level <= LogLevel && LogLevel != NetcodeLogLevel.None)
                Console.WriteLine("[Netcode] " + message);
        }
    }
}
