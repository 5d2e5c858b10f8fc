using UnityEngine;

namespace NorviRio.Unity.Debugging
{
    /// <summary>
    /// The on-screen graph of the client's network traffic. Enabling it is what the debug menu
    /// toggles; the traffic itself is recorded by the game client while the monitor signal says so.
    /// </summary>
    public sealed class NetworkMonitorGraph : MonoBehaviour
    {
    }
}
