// Stand-in for the old Facepunch.Steamworks Client (no Steam client runs here): it never starts, so Instance stays null.
using System;

namespace Facepunch.Steamworks
{
    public class Client : IDisposable
    {
        /// <summary>
        /// Set only by a client that started; with no Steam running it stays null.
        /// </summary>
        public static Client Instance { get; private set; }

        public uint AppId { get; private set; }
        public ulong SteamId { get; private set; }
        public Friends Friends { get; private set; }

        public Client(uint appId)
        {
            AppId = appId;
            Friends = new Friends();
        }

        public void Update()
        {
        }

        public void Dispose()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
