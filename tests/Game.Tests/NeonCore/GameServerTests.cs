using System;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.IO;
using Neon.Core.Server;
using Xunit;

namespace Game.Tests.NeonCore
{
    public sealed class GameServerTests : IDisposable
    {
        private readonly byte[] _key = NetTestKit.NewKey();
        private readonly GameServer _server;
        private readonly GameClient _client = new GameClient();
        /// <summary>
        /// Nullable so "no failure yet" is different from every status value.
        /// </summary>
        private ConnectionStatus? _failure;
        private bool _connected;

        public GameServerTests()
        {
            // Port 0 is passed. StartAndConnect builds the token from _server.Port only after
            // Start.
            _server = new GameServer(4, "127.0.0.1", 0, NetTestKit.ProtocolID, _key);
            _server.DebugLogger = new Foundation.RecordingLog();
            _client.OnConnected += () => _connected = true;
            _client.OnConnectionFailed += (status, message) => _failure = status;
        }

        public void Dispose()
        {
            _client.Disconnect();
            _server.Stop();
        }

        private void StartAndConnect(byte[] token = null)
        {
            _server.Start();
            // By default the token is signed with this server's key, names its port and uses
            // client ID 7.
            _client.Connect(token ?? NetTestKit.Token(_key, _server.Port, 7));
        }

        [Fact]
        public void ApprovedClientExchangesReliableMessages()
        {
            ServerClientApproval seen = null;
            // The handler keeps the approval so the test can read the client's user data from it.
            _server.OnApproveClient += approval => { seen = approval; approval.Approve(); };
            string atServer = null;
            _server.AddMessageListener(100, (sender, reader) =>
            {
                reader.ReadUInt16(); // every client message starts with its snapshot ack
                atServer = reader.ReadString();
                DataWriter reply = _server.BeginMessage(101);
                reply.WriteString(atServer + " back");
                // Replies to the sender on the reliable channel, with message ID 101, which the
                // client listens for.
                _server.EndMessage(sender, reply, QoSChannel.Reliable);
            });
            string atClient = null;
            _client.AddMessageListener(101, reader => atClient = reader.ReadString());

            StartAndConnect();
            Assert.True(NetTestKit.PumpUntil(_client, () => _connected));
            Assert.Equal(ConnectionStatus.Connected, _client.Status);
            // These bytes are the user data 1, 2, 3 that NetTestKit.Token puts into every token.
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { seen.Client.UserData[0], seen.Client.UserData[1], seen.Client.UserData[2] });
            Assert.Single(_server.RemoteClients);
            // The server's only remote client and the client itself must agree on the ID.
            Assert.Equal(_server.RemoteClients[0].ClientID, _client.ClientID);

            DataWriter message = _client.BeginMessage(100);
            message.WriteString("hello");
            _client.EndMessage(message, QoSChannel.Reliable);

            Assert.True(NetTestKit.PumpUntil(_client, () => atClient != null));
            Assert.Equal("hello", atServer);
            Assert.Equal("hello back", atClient);
        }

        [Fact]
        public void DeniedClientFailsToConnect()
        {
            // A denial inside the callback must reach the client as ConnectionDenied.
            _server.OnApproveClient += approval => approval.Deny();

            StartAndConnect();

            Assert.True(NetTestKit.PumpUntil(_client, () => _failure != null));
            Assert.Equal(ConnectionStatus.ConnectionDenied, _failure);
            Assert.False(_connected);
            Assert.Empty(_server.RemoteClients);
        }

        [Fact]
        public void SuspendedApprovalWaitsForLaterApprove()
        {
            ServerClientApproval parked = null;
            _server.OnApproveClient += approval => { approval.Suspend(); parked = approval; };

            StartAndConnect();
            Assert.True(NetTestKit.PumpUntil(_client, () => parked != null));
            // Several endpoint ticks pass while the decision is out; the client stays waiting.
            NetTestKit.PumpUntil(_client, () => false, 150);
            Assert.Equal(ClientApprovalState.Suspended, parked.ApprovalState);
            Assert.False(_connected);
            Assert.Equal(ConnectionStatus.Connecting, _client.Status);

            // Approve is called after the callback has returned. The suspended client must then
            // connect.
            parked.Approve();

            Assert.True(NetTestKit.PumpUntil(_client, () => _connected));
            Assert.Equal(ClientApprovalState.Approved, parked.ApprovalState);
            Assert.Single(_server.RemoteClients);
        }

        [Fact]
        public void SuspendedApprovalCanBeDenied()
        {
            ServerClientApproval parked = null;
            _server.OnApproveClient += approval => { approval.Suspend(); parked = approval; };

            StartAndConnect();
            Assert.True(NetTestKit.PumpUntil(_client, () => parked != null));
            // Deny on a suspended approval must also end in ConnectionDenied and leave no remote
            // client.
            parked.Deny();

            Assert.True(NetTestKit.PumpUntil(_client, () => _failure != null));
            Assert.Equal(ConnectionStatus.ConnectionDenied, _failure);
            Assert.Empty(_server.RemoteClients);
        }

        [Fact]
        public void TokenSignedWithAnotherKeyIsRefused()
        {
            bool asked = false;
            _server.OnApproveClient += approval => { asked = true; approval.Approve(); };
            _server.Start();

            // The token is signed with a different fresh key.
            _client.Connect(NetTestKit.Token(NetTestKit.NewKey(), _server.Port, 7));

            Assert.True(NetTestKit.PumpUntil(_client, () => _failure != null));
            Assert.Equal(ConnectionStatus.ConnectionDenied, _failure);
            // The bad token is refused before OnApproveClient is raised.
            Assert.False(asked);
        }

        [Fact]
        public void TokenForAnotherProtocolIsRefused()
        {
            _server.Start();

            // Protocol 99 differs from the server's ProtocolID.
            _client.Connect(NetTestKit.Token(_key, _server.Port, 7, protocolID: 99));

            Assert.True(NetTestKit.PumpUntil(_client, () => _failure != null));
            Assert.Equal(ConnectionStatus.ConnectionDenied, _failure);
        }

        [Fact]
        public void ExpiredTokenIsRefused()
        {
            _server.Start();

            // Zero seconds of validity reports ConnectTokenExpired, unlike the other refusals that
            // report ConnectionDenied.
            _client.Connect(NetTestKit.Token(_key, _server.Port, 7, expirySeconds: 0));

            Assert.True(NetTestKit.PumpUntil(_client, () => _failure != null));
            Assert.Equal(ConnectionStatus.ConnectTokenExpired, _failure);
        }
    }
}
