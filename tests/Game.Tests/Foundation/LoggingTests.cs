using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Foundation
{
    [Collection("Engine")]
    public sealed class LoggingTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// Stands between UnityLogger and the console handler, keeping what passes.
        /// </summary>
        private sealed class ConsoleTap : ILogHandler
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the real handler is captured
            /// before this tap replaces it and every line still reaches the console.
            /// </summary>
            private readonly ILogHandler _console = Debug.unityLogger.logHandler;
            public readonly List<(string, LogType)> Lines = new List<(string, LogType)>();

            public ConsoleTap()
            {
                Debug.unityLogger.logHandler = this;
            }

            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
            {
                // Formats only when there are arguments, so a message with no args is kept as
                // written instead of going through string.Format.
                Lines.Add((args != null && args.Length > 0 ? string.Format(format, args) : format, logType));
                _console.LogFormat(logType, context, format, args);
            }

            public void LogException(Exception exception, UnityEngine.Object context)
            {
                Lines.Add((exception.Message, LogType.Exception));
                _console.LogException(exception, context);
            }
        }

        [Fact]
        public void UnityLoggerWritesToTheConsoleAndForwardsToTheCoreLogger()
        {
            var console = new ConsoleTap();
            string folder = Path.Combine(_engine.DataFolder, "logs");
            // The logger is disposed before the file is read.
            using (var file = new FileLogger(folder))
            {
                // The settings allow only Warning | Error, but SetLogLevel(All) then widens that.
                var logger = new UnityLogger(new LogSettings { LogLevel = LogLevel.Warning | LogLevel.Error }, file);
                logger.SetLogLevel(LogLevel.All);
                // Each line is prefixed with the user ID. Without one the prefix is 0, as the
                // level-filter test shows.
                logger.SetUserID(42);

                logger.LogWarning("Low ammo {0}", 3);
                logger.LogError("Lost [link]");
            }

            // The console copy drops the square brackets ("[link]" becomes "link") while the file
            // keeps them.
            Assert.Equal(new[] { ("42 Low ammo 3", LogType.Warning), ("42 Lost link", LogType.Error) }, console.Lines);
            string text = File.ReadAllText(Path.Combine(folder, FileLogger.LogFileName));
            Assert.Contains("42 Low ammo 3", text);
            Assert.Contains("42 Lost [link]", text);
        }

        [Fact]
        public void UnityLoggerFiltersTheConsoleByLevel()
        {
            var console = new ConsoleTap();
            var logger = new UnityLogger(LogLevel.Error);

            logger.LogWarning("hidden {0}", 1);
            logger.LogError("shown {0}", 2);

            Assert.Equal(new[] { ("0 shown 2", LogType.Error) }, console.Lines);
        }

        [Fact]
        public void FileLoggerAppendsToLogTxt()
        {
            string folder = Path.Combine(_engine.DataFolder, "filelog");
            using (var first = new FileLogger(folder))
            {
                first.SetLogLevel(LogLevel.All);
                first.Log("first {0}", 1);
            }
            // A second logger on the same folder appends to Log.txt. Its Error level drops the
            // plain Log call.
            using (var second = new FileLogger(folder))
            {
                second.SetLogLevel(LogLevel.Error);
                second.Log("skipped");
                second.LogError("second");
            }

            string text = File.ReadAllText(Path.Combine(folder, "Log.txt"));
            Assert.Contains("0 first 1", text);
            Assert.Contains("0 second", text);
            Assert.DoesNotContain("skipped", text);
            Assert.True(text.IndexOf("first", StringComparison.Ordinal) < text.IndexOf("second", StringComparison.Ordinal));
        }

        [Fact]
        public void GrayLogLoggerSendsAGelfDatagram()
        {
            // Port 0 lets the OS pick a free port. The 5 s receive timeout makes a missing
            // datagram fail the test instead of hanging it.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                listener.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                using (var logger = new GrayLogLogger(new LogSettings { Facility = "UnityClient", Host = "127.0.0.1", Port = port, LogLevel = LogLevel.All }))
                {
                    logger.SetUserID(7);
                    logger.LogError("Room {0} lost", 12);

                    IPEndPoint from = null;
                    JObject gelf = JObject.Parse(Encoding.UTF8.GetString(listener.Receive(ref from)));

                    Assert.Equal("1.1", (string)gelf["version"]);
                    Assert.Equal("Room 12 lost", (string)gelf["short_message"]);
                    // GELF carries the int value of LogLevel.Error as level. Custom fields such as
                    // user ID and facility take a leading underscore.
                    Assert.Equal((int)LogLevel.Error, (int)gelf["level"]);
                    Assert.Equal(7, (int)gelf["_user_id"]);
                    Assert.Equal("UnityClient", (string)gelf["_facility"]);
                }
            }
        }
    }
}
