/*
 * Asset holding network settings: protocol ID, the entity manifest as text and as an asset, and
 * simulated network conditions for the client and the loopback server. It also holds flags for
 * logging and debug overlays, and a loopback key. The key is typed in as Base64 text and decoded
 * into bytes whenever Unity deserializes the asset. LoopbackPrivateKey returns those decoded
 * bytes, not the string.
 */
using NeonUnityClient;
using UnityEngine;

namespace Source.Core.NeonService
{
	[CreateAssetMenu(fileName = "NeonSettings")]
	public sealed class NeonSettings : ScriptableObject, ISerializationCallbackReceiver
	{
		[SerializeField]
		private ulong _protocolID;
		[SerializeField]
		private TextAsset _entityManifestFile;
		[SerializeField]
		private EntityManifest _entityManifestAsset;
		[SerializeField]
		private NetworkSimSettings _clientNetworkSim;
		[SerializeField]
		private NetworkSimSettings _loopbackServerNetworSim;
		[SerializeField]
		private bool _logSnapshots;
		[SerializeField]
		private bool _drawClientDebugOverlay;
		[SerializeField]
		private bool _drawLoopbackServerDebugOverlay;

		/// <summary>
		/// Base64 text entered in the inspector and decoded in OnAfterDeserialize.
		/// </summary>
		[SerializeField]
		private string _loopbackPrivateKey = string.Empty;
		/// <summary>
		/// Not serialized itself; it stays null until OnAfterDeserialize has run.
		/// </summary>
		private byte[] _loopbackPrivateBytes;

		public ulong ProtocolID => _protocolID;
		/// <summary>
		/// Returns the cached array itself, so a caller that writes into it changes the key seen by
		/// every later reader until the next deserialization.
		/// </summary>
		public byte[] LoopbackPrivateKey => _loopbackPrivateBytes;
		public TextAsset EntityManifestFile => _entityManifestFile;
		public EntityManifest EntityManifestAsset => _entityManifestAsset;
		public NetworkSimSettings ClientNetworkSim => _clientNetworkSim;
		public NetworkSimSettings LoopbackServerNetworkSim => _loopbackServerNetworSim;
		/// <summary>
		/// The only property with a setter; every other property is a read-only view of an
		/// inspector value.
		/// </summary>
		public bool LogSnapshots { get => _logSnapshots; set => _logSnapshots = value; }
		public bool DrawClientDebugOverlay => _drawClientDebugOverlay;
		public bool DrawLoopbackServerDebugOverlay => _drawLoopbackServerDebugOverlay;

		/// <summary>
		/// Convert.FromBase64String throws FormatException on text that is not valid Base64, so a
		/// malformed key fails while the asset is deserialized.
		/// </summary>
		public void OnAfterDeserialize()
		{
			_loopbackPrivateBytes = System.Convert.FromBase64String(_loopbackPrivateKey);
		}

		/// <summary>
		/// Nothing is written back, because the bytes are derived and the string field stays the
		/// serialized source.
		/// </summary>
		public void OnBeforeSerialize()
		{ }
	}

	/// <summary>
	/// Inspector-editable simulated network conditions, used once for the client and once for the
	/// loopback server and exposed read-only.
	/// </summary>
	[System.Serializable]
	public struct NetworkSimSettings
	{
		[SerializeField]
		private bool _enabled;
		[SerializeField]
		private int _baseLatency;
		[SerializeField]
		private int _latencyVariance;
		/// <summary>
		/// Range only limits editing in the inspector to 0–100 and does not clamp the value at
		/// runtime.
		/// </summary>
		[SerializeField]
		[Range(0, 100)]
		private int _packetLoss;
		[SerializeField]
		[Range(0, 100)]
		private int _packetDuplication;

		public bool Enabled => _enabled;
		public int BaseLatency => _baseLatency;
		public int LatencyVariance => _latencyVariance;
		public int PacketLoss => _packetLoss;
		public int PacketDuplication => _packetDuplication;
	}
}
