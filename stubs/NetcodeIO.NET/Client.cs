// Small working replacement for Netcode.IO.NET's Client (the library is not served by NuGet): connects to a Server with a connect token over real UDP.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetcodeIO.NET
{
    /// <summary>
    /// Sends the connect token to the first server address until the server accepts or denies it,
    /// then exchanges payloads. Events are raised on the client's receive thread.
    /// </summary>
    public sealed class Client
    {
        /// <summary>
        /// Connects to one server over UDP by resending the connect token until the server answers,
        /// then trades payloads that start with a one-byte packet type. Connect checks the token,
        /// opens the socket and starts a background receive thread, and that thread drives resends,
        /// keep-alives, timeouts and incoming packets. Disconnect and Close end the thread, and the
        /// thread itself ends the connection on a timeout, a denial or a disconnect from the
        /// server. Unlike the netcode.io standard, the connection has no challenge step and packets
        /// are not encrypted.
        /// </summary>
        private const double REQUEST_INTERVAL_SECONDS = 0.1;
        private const double KEEPALIVE_SECONDS = 0.25;
        private const int DEFAULT_TIMEOUT_SECONDS = 5;

        private Socket _socket;
        private Thread _thread;
        private volatile bool _running;
        private byte[] _connectToken;
        private IPEndPoint _serverEndpoint;
        private int _timeoutSeconds;
        private double _lastReceiveTime;
        private double _lastSendTime;
        private double _connectStartTime;
        private Stopwatch _clock = Stopwatch.StartNew();
        private object _lock = new object();

        public event ClientStateChangedHandler OnStateChanged;
        public event ClientMessageReceivedHandler OnMessageReceived;

        public ClientState State { get; private set; }

        /// <summary>
        /// The slot the server gave this client, once connected.
        /// </summary>
        public int ClientIndex { get; private set; }

        public void Connect(byte[] connectToken)
        {
            if (connectToken == null) { throw new ArgumentNullException("connectToken"); }
            if (_running) { throw new InvalidOperationException("Client is already connecting or connected"); }

            ConnectToken token = ConnectToken.Read(connectToken, 0, connectToken.Length);
            if (token == null || token.ServerEndpoints.Length == 0)
            {
                SetState(ClientState.InvalidConnectToken);
                return;
            }
            if (token.IsExpired(ConnectToken.Now()))
            {
                SetState(ClientState.ConnectTokenExpired);
                return;
            }

            _connectToken = connectToken;
            // Only the first server address is ever tried, whereas the netcode.io standard has the
            // client move on to the next address in the token when one fails.
            _serverEndpoint = token.ServerEndpoints[0];
            _timeoutSeconds = token.TimeoutSeconds > 0 ? token.TimeoutSeconds : DEFAULT_TIMEOUT_SECONDS;

            // Bound to the loopback address when the server is on this machine.
            IPAddress local = IPAddress.IsLoopback(_serverEndpoint.Address)
                ? _serverEndpoint.Address
                : (_serverEndpoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any);
            _socket = new Socket(_serverEndpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(new IPEndPoint(local, 0));
            _socket.ReceiveTimeout = 50;

            _connectStartTime = Now();
            _lastReceiveTime = _connectStartTime;
            _lastSendTime = double.MinValue;
            SetState(ClientState.SendingConnectionRequest);

            _running = true;
            _thread = new Thread(ReceiveLoop);
            _thread.IsBackground = true;
            _thread.Name = "NetcodeClient";
            _thread.Start();
        }

        /// <summary>
        /// Tells the server and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            if (!_running) { return; }

            if (State == ClientState.Connected)
            {
                for (int i = 0; i < 3; i++)
                    SendPacket(PacketType.Disconnect, null, 0);
            }
            Close(ClientState.Disconnected);
        }

        /// <summary>
        /// Sends the first payloadSize bytes of payload to the server; ignored unless connected.
        /// </summary>
        public void Send(byte[] payload, int payloadSize)
        {
            if (payload == null) { throw new ArgumentNullException("payload"); }
            if (State != ClientState.Connected) { return; }
            SendPacket(PacketType.Payload, payload, payloadSize);
        }

        private double Now()
        {
            return _clock.Elapsed.TotalSeconds;
        }

        private void SetState(ClientState state)
        {
            if (State == state) { return; }
            State = state;
            OnStateChanged?.Invoke(state);
        }

        private void Close(ClientState state)
        {
            _running = false;
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
            _thread = null;
            _socket?.Close();
            _socket = null;
            SetState(state);
        }

        private void SendPacket(PacketType type, byte[] data, int length)
        {
            byte[] packet = new byte[length + 1];
            packet[0] = (byte)type;
            if (length > 0)
                Buffer.BlockCopy(data, 0, packet, 1, length);

            try
            {
                _lastSendTime = Now();
                _socket.SendTo(packet, _serverEndpoint);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[65536];
            ClientState endState = ClientState.Disconnected;
            bool ended = false;

            while (_running && !ended)
            {
                double now = Now();
                if (State == ClientState.SendingConnectionRequest)
                {
                    if (now - _connectStartTime > _timeoutSeconds)
                    {
                        endState = ClientState.ConnectionRequestTimedOut;
                        ended = true;
                        break;
                    }
                    if (now - _lastSendTime > REQUEST_INTERVAL_SECONDS)
                        SendPacket(PacketType.ConnectionRequest, _connectToken, _connectToken.Length);
                }
                else if (State == ClientState.Connected)
                {
                    if (now - _lastReceiveTime > _timeoutSeconds)
                    {
                        endState = ClientState.ConnectionTimedOut;
                        ended = true;
                        break;
                    }
                    if (now - _lastSendTime > KEEPALIVE_SECONDS)
                        SendPacket(PacketType.KeepAlive, null, 0);
                }

                EndPoint sender = new IPEndPoint(_serverEndpoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int received;
                try
                {
                    received = _socket.ReceiveFrom(buffer, ref sender);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                if (received <= 0 || !sender.Equals(_serverEndpoint)) { continue; }
                _lastReceiveTime = Now();

                switch ((PacketType)buffer[0])
                {
                    case PacketType.ConnectionAccepted:
                        if (State == ClientState.SendingConnectionRequest && received >= 5)
                        {
                            ClientIndex = BitConverter.ToInt32(buffer, 1);
                            SetState(ClientState.Connected);
                        }
                        break;

                    case PacketType.ConnectionDenied:
                        if (State == ClientState.SendingConnectionRequest)
                        {
                            endState = ClientState.ConnectionDenied;
                            ended = true;
                        }
                        break;

                    case PacketType.Payload:
                        if (State == ClientState.Connected)
                        {
                            byte[] payload = new byte[received - 1];
                            Buffer.BlockCopy(buffer, 1, payload, 0, received - 1);
                            OnMessageReceived?.Invoke(payload, payload.Length);
                        }
                        break;

                    case PacketType.Disconnect:
                        if (State == ClientState.Connected)
                        {
                            endState = ClientState.Disconnected;
                            ended = true;
                        }
                        break;
                }
            }

            if (ended && _running)
                Close(endState);
        }
    }
}
