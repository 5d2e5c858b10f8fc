using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Host
{
    /// <summary>
    /// The real-time notification stand-in (stubs/RtnServer, run by node) beside the backend
    /// stand-in: started on 127.0.0.1 at the given port (0 takes any free one), stopped with the host.
    /// </summary>
    public sealed class NotificationServer : IDisposable
    {
        private readonly Process _process;

        /// <summary>Where it listens, or null when it could not start (node or its packages missing).</summary>
        public string URL { get; }

        public NotificationServer(string folder, int port)
        {
            if (!Directory.Exists(Path.Combine(folder, "node_modules", "socket.io")))
            {
                GameHost.Print("no notification stand-in: run npm ci --prefix stubs/RtnServer");
                return;
            }
            var listening = new TaskCompletionSource<string>();
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("node", "server.js " + port)
                {
                    WorkingDirectory = folder,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false
                }
            };
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("listening "))
                {
                    listening.TrySetResult("http://127.0.0.1:" + e.Data.Substring("listening ".Length));
                }
            };
            try
            {
                _process.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                GameHost.Print("no notification stand-in: node is not on PATH");
                _process = null;
                return;
            }
            _process.BeginOutputReadLine();
            if (listening.Task.Wait(10000))
            {
                URL = listening.Task.Result;
                GameHost.Print("notification stand-in on " + URL);
            }
            else
            {
                GameHost.Print("the notification stand-in did not start on port " + port);
            }
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                // Its stdin closes with the host as well; this ends it at once.
                _process.Kill(true);
                _process.WaitForExit(5000);
            }
            _process?.Dispose();
        }
    }
}
