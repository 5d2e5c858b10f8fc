using System.IO;
using UnityEngine;

namespace Source.Core.Util
{
    /// <summary>
    /// Tells whether the game runs as an iOS TestFlight build: on iOS such builds carry a sandbox
    /// App Store receipt.
    /// </summary>
    public static class TestFlightChecker
    {
        private const string SandboxReceiptName = "sandboxReceipt";

        public static bool IsRunningInTestFlight()
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return false;
            }

            string receiptPath = Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? string.Empty, "StoreKit", SandboxReceiptName);
            return File.Exists(receiptPath);
        }
    }
}
