/*
 * Tracks which player owns an actor by a player ID plus a cached controller, and replicates that
 * ownership. On the server, each outgoing state carries the owner ID and an ownership flag worked
 * out for the receiving client. Clients store both values when the state arrives.
 */
using NorviRio.Data;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Newtonsoft.Json;

namespace NorviRio.Core
{
	public class ActorEntity<T, U> : PropEntity<T, U>, IOwnableEntity where T : ActorEntity<T, U>, new() where U : ActorEntityNetState, new()
	{
		private ushort _ownerID;
		/// <summary>
		/// Only read on clients, where IsOwner returns it; SetEntityState fills it from replicated
		/// state.
		/// </summary>
		private bool _isOwner;
		private BasePlayerController _cachedOwner;

		public ActorEntity()
		{ 	
		}

		[JsonIgnore]
		public BasePlayerController Owner
		{
			get
			{
				if (GameInstance == null) return null;

				// Player IDs are recycled after they leave, so ensure this ID matches up with our cache
				if (_cachedOwner == null || _cachedOwner.PlayerID != _ownerID)
				{
					_cachedOwner = GameInstance.FindPlayerByID(_ownerID);
				}

				return _cachedOwner;
			}
			set
			{
				_cachedOwner = value;
				_ownerID = value.PlayerID;
			}
		}

		[JsonIgnore]
		public bool IsOwner
		{
			get
			{
				if (Context == GameContext.Client)
					return _isOwner;

				// On the server, the owner counts as local when its controller has no OwnerClient.
				return Owner.OwnerClient == null;
			}
		}

		[JsonIgnore]
		public bool HasAuthority
		{
			get { return Context == GameContext.Server; }
		}

		public bool IsOwnedBy(IServerClient client)
		{
			if (Owner == null) return false;
			return Owner.OwnerClient == client;
		}

		public virtual void SetOwner(BasePlayerController owner)
		{
			_ownerID = owner.PlayerID;
			_cachedOwner = owner;
		}

		public override void Reset()
		{
			// Dropping the cached controller makes the Owner getter look the player up again from
			// _ownerID.
			_cachedOwner = null;

			base.Reset();
		}

		// IEntity
		public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
		{
			var state = base.GetEntityState<StateType>(targetClient, isInitialState);

			state.OwnerID = _ownerID;
			// Computed per target client, so each client receives true only for actors its own
			// player owns.
			state.IsOwner = IsOwnedBy(targetClient);

			return state;
		}

		public override void SetEntityState(U state, double timestamp)
		{
			base.SetEntityState(state, timestamp);

			_isOwner = state.IsOwner;
			_ownerID = state.OwnerID;
		}
	}
}
