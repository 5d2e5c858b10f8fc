using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SYBEVAN.Notifications;
using SYBEVAN.WebSockets;
using Xunit;

namespace Game.Tests.Foundation
{
    /// <summary>
    /// Runs against the notification stand-in, npm's socket.io 1.x in stubs/RtnServer (installed by .ci/run).
    /// </summary>
    public sealed class RtnServiceTests : IDisposable
    {
        private Process _server;
        private readonly List<string> _serverLines = new List<string>();

        public void Dispose()
        {
            if (_server != null && !_server.HasExited)
            {
                // Kill(true) ends the whole process tree so nothing node started outlives the
                // test; the wait keeps teardown to at most five seconds.
                _server.Kill(true);
                _server.WaitForExit(5000);
            }
            _server?.Dispose();
        }

        private static string ServerFolder()
        {
            // Walks up from the test binaries, so the folder is found however deep the build
            // output sits.
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "stubs", "RtnServer");
                if (File.Exists(Path.Combine(candidate, "server.js"))) return candidate;
            }
            throw new DirectoryNotFoundException("stubs/RtnServer not found");
        }

        private int StartServer()
        {
            string folder = ServerFolder();
            // Fails with the install command rather than an obscure node error when the
            // dependencies are missing.
            Assert.True(Directory.Exists(Path.Combine(folder, "node_modules", "socket.io")), "run: npm ci --prefix stubs/RtnServer");
            var port = new TaskCompletionSource<int>();
            _server = new Process
            {
                StartInfo = new ProcessStartInfo("node", "server.js 0")
                {
                    WorkingDirectory = folder,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false
                }
            };
            // Runs on a background thread, hence the lock; null Data marks the end of the stream.
            _server.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                lock (_serverLines) _serverLines.Add(e.Data);
                // Substring(10) skips the ten characters of "listening "; TrySetResult ignores any
                // later line of the same kind.
                if (e.Data.StartsWith("listening ")) port.TrySetResult(int.Parse(e.Data.Substring(10)));
            };
            _server.Start();
            // Asynchronous reading must begin after Start, or the handler never fires.
            _server.BeginOutputReadLine();
            Assert.True(port.Task.Wait(10000), "socket.io server did not start");
            return port.Task.Result;
        }

        /// <summary>
        /// Polls every 20 ms under the same lock the output handler takes, because lines arrive on
        /// another thread.
        /// </summary>
        private bool ServerPrinted(Predicate<string> line, int timeoutMS)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMS)
            {
                lock (_serverLines)
                {
                    if (_serverLines.Exists(line)) return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        [Fact]
        public void ConnectsReceivesAnEventAcknowledgesItAndCloses()
        {
            int port = StartServer();
            // With AutoReconnect off, Close ends the connection without the client trying again.
            var rtn = new RTNService(new RecordingLog()) { AutoReconnect = false };
            // Connect needs jwt_token; the channel must match the one named in the posted
            // notification.
            var options = new WebSocketClient.Options { Query = new Dictionary<string, string> { { "jwt_token", "abc" }, { "channel", "user-42" } } };

            Assert.True(rtn.Connect("http://127.0.0.1:" + port, options));
            Assert.True(rtn.Connected);

            var received = new TaskCompletionSource<object>();
            rtn.On("notification", data => received.TrySetResult(data));
            // The backend hands the server an event for the channel.
            using (var http = new System.Net.Http.HttpClient())
            {
                string notification = "{\"channel\":\"user-42\",\"event\":\"notification\",\"data\":{\"text\":\"hello\"},\"userId\":42}";
                Assert.True(http.PostAsync("http://127.0.0.1:" + port + "/notify", new System.Net.Http.StringContent(notification)).Result.IsSuccessStatusCode);
            }

            Assert.True(received.Task.Wait(5000), "no notification received");
            Assert.Equal("hello", (string)((JObject)received.Task.Result)["text"]);
            // The server prints an "ack" line ending in the notification's userId, 42, once the
            // client acknowledges.
            Assert.True(ServerPrinted(line => line.StartsWith("ack ") && line.EndsWith(" 42"), 5000), "no acknowledgement reached the server");

            rtn.Close();
            Assert.False(rtn.Connected);
        }

        [Fact]
        public void ConnectRefusesWithoutAJwtToken()
        {
            var log = new RecordingLog();
            var rtn = new RTNService(log);

            // The options carry no jwt_token, so Connect must refuse and log exactly one error.
            Assert.False(rtn.Connect("http://127.0.0.1:9", new WebSocketClient.Options()));
            Assert.False(rtn.Connected);
            Assert.Equal(new[] { "Connect attempted without a JWT" }, log.Errors);
            // Registering a handler while not connected throws.
            Assert.Throws<Exception>(() => rtn.On("notification", data => { }));
        }

        [Fact]
        public void ConnectReturnsFalseWhenNoServerAnswers()
        {
            var rtn = new RTNService(new RecordingLog()) { AutoReconnect = false };
            var options = new WebSocketClient.Options { Query = new Dictionary<string, string> { { "jwt_token", "abc" } } };

            // Nothing is expected to listen on loopback port 9, so the connect must fail.
            Assert.False(rtn.Connect("http://127.0.0.1:9", options));
            Assert.False(rtn.Connected);
            // Close on a service that never connected must not throw.
            rtn.Close();
        }
    }
}
