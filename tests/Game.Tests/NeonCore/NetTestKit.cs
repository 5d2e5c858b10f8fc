/*
 * Shared helpers for the loopback tests. They create a random 32-byte key, build a connect token
 * for a loopback port with fixed user data, and pump a GameClient in a timed poll loop.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Neon.Core.Client;
using NetcodeIO.NET;

namespace Game.Tests.NeonCore
{
    /// <summary>
    /// Keys, tokens and waiting for the loopback tests.
    /// </summary>
    internal static class NetTestKit
    {
        /// <summary>
        /// The server and default tokens share this ID; a token built with any other ID is refused.
        /// </summary>
        public const ulong ProtocolID = 0x1122334455667788UL;

        public static byte[] NewKey()
        {
            // Filled by the system cryptographic generator, so every test server gets its own key.
            byte[] key = new byte[32];
            RandomNumberGenerator.Fill(key);
            return key;
        }

        public static byte[] Token(byte[] key, int port, ulong clientID, ulong protocolID = ProtocolID, int expirySeconds = 30)
        {
            var factory = new TokenFactory(protocolID, key);
            var endpoints = new[] { new IPEndPoint(IPAddress.Loopback, port) };
            // The client ID fills two arguments. The user data 1, 2, 3 is what the approval test
            // reads back.
            return factory.GenerateConnectToken(endpoints, expirySeconds, 5, clientID, clientID, new byte[] { 1, 2, 3 });
        }

        /// <summary>
        /// Pumps the client until done() holds; false after the timeout.
        /// </summary>
        public static bool PumpUntil(GameClient client, Func<bool> done, int timeoutMs = 5000)
        {
            var clock = Stopwatch.StartNew();
            // done() is checked right after each pump, so events raised during the pump are seen
            // on the same pass. A false result after the timeout also serves as a fixed wait when
            // done always returns false.
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                client.PumpMessageQueue();
                if (done()) { return true; }
                Thread.Sleep(5);
            }
            return false;
        }
    }
}
