/*
 * Keeps the latest loadout per player from network signals and exposes the local player's copy.
 * Initialize subscribes handlers to four injected signals and to the scene loader. Dispose
 * unsubscribes them and skips any injected member that is null. Each loadout update is written to
 * two dictionaries keyed by player ID. The "last" map keeps an entry until that player despawns or
 * the client disconnects. The "round" map is also emptied when the scene leaves gameplay.
 */
using NorviRio.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.NeonService;
using Source.Core.Scenes;
using System;
using System.Collections.Generic;

namespace Source.Core.ArmajetClientService
{
	public sealed class ArmajetClientLoadouts : IInitialize, IDisposable
	{
		public delegate void LoadoutChangedHandler(LoadoutInfo[] loadouts);
		public event LoadoutChangedHandler LocalPlayerLoadoutChanged;

		[Inject] private ISceneLoader SceneLoader { get; set; }
		[Inject] private ISBMLog Logger { get; set; }

		[Inject] private LoadoutChangedSignal LoadoutChangedSignal { get; set; }
		[Inject] private JoinRequestGrantedSignal JoinRequestGrantedSignal { get; set; }
		[Inject] private EntityDespawnedSignal EntityDespawnedSignal { get; set; }
		[Inject] private DisconnectedSignal DisconnectedSignal { get; set; }

		public LoadoutInfo[] LastLocalLoadout
		{
			get
			{
				LoadoutInfo[] result = null;
				if (this._localPlayerID >= 0)
				{
					this._lastLoadouts.TryGetValue(this._localPlayerID, out result);
				}
				return result;
			}
		}

		/// <summary>
		/// Differs from LastLocalLoadout only after leaving gameplay, when this returns null while
		/// the last loadout is still kept.
		/// </summary>
		public LoadoutInfo[] RoundLoadout
		{
			get
			{
				LoadoutInfo[] result = null;
				if (this._localPlayerID >= 0)
				{
					this._roundLoadouts.TryGetValue(this._localPlayerID, out result);
				}
				return result;
			}
		}

		private Dictionary<int, LoadoutInfo[]> _lastLoadouts;
		private Dictionary<int, LoadoutInfo[]> _roundLoadouts;
		/// <summary>
		/// Stays -1 until a join is granted, so both properties return null before that.
		/// </summary>
		private int _localPlayerID = -1;
		public ArmajetClientLoadouts()
		{
			this._lastLoadouts = new Dictionary<int, LoadoutInfo[]>();
			this._roundLoadouts = new Dictionary<int, LoadoutInfo[]>();
		}

		public void Initialize()
		{
			this.LoadoutChangedSignal.Event += this.OnLoadoutChanged;
			this.JoinRequestGrantedSignal.Event += this.OnJoinRequest;
			this.EntityDespawnedSignal.Event += this.OnEntityDespawned;
			this.DisconnectedSignal.Event += this.OnDisconnected;
			this.SceneLoader.SceneChanged += this.OnSceneChanged;
		}

		public void Dispose()
		{
			if (this.LoadoutChangedSignal != null)
			{
				this.LoadoutChangedSignal.Event -= this.OnLoadoutChanged;
			}
			if (this.JoinRequestGrantedSignal != null)
			{
				this.JoinRequestGrantedSignal.Event -= this.OnJoinRequest;
			}
			if (this.EntityDespawnedSignal != null)
			{
				this.EntityDespawnedSignal.Event -= this.OnEntityDespawned;
			}
			if (this.DisconnectedSignal != null)
			{
				this.DisconnectedSignal.Event -= this.OnDisconnected;
			}
			if (this.SceneLoader != null)
			{
				this.SceneLoader.SceneChanged -= this.OnSceneChanged;
			}
		}

		private void OnJoinRequest(int localPlayerID)
		{
			this._localPlayerID = localPlayerID;
			// The loadout may be null here if none arrived for this ID before the join.
			this.LocalPlayerLoadoutChanged?.Invoke(this.LastLocalLoadout);
		}

		private void OnLoadoutChanged(int playerID, LoadoutInfo[] loadouts)
		{
			this._lastLoadouts[playerID] = loadouts;
			// Both maps hold the same array reference, and a later update for the player replaces
			// both entries.
			this._roundLoadouts[playerID] = loadouts;
			if (playerID == this._localPlayerID)
			{
				// Updates for other players are stored but raise no event.
				this.LocalPlayerLoadoutChanged?.Invoke(loadouts);
			}
		}

		private void OnDisconnected(ConnectionStatus status, String message)
		{
			this._lastLoadouts.Clear();
			this._roundLoadouts.Clear();
			// Resetting to -1 makes both properties return null until the next join grant.
			this._localPlayerID = -1;
		}

		private void OnEntityDespawned(INetworkedEntity entity)
		{
			// Other despawned entity types leave both maps unchanged.
			if (entity is BasePlayerController p)
			{
				if (this._lastLoadouts.ContainsKey(p.PlayerID))
				{
					this._lastLoadouts.Remove(p.PlayerID);
				}
				if (this._roundLoadouts.ContainsKey(p.PlayerID))
				{
					this._roundLoadouts.Remove(p.PlayerID);
				}
			}
		}

		private void OnSceneChanged(String oldScene, String newScene)
		{
			// Only a transition out of gameplay clears round loadouts, and last loadouts survive
			// every scene change.
			if (oldScene == SceneNames.Gameplay)
			{
				this._roundLoadouts.Clear();
			}
		}
	}
}
