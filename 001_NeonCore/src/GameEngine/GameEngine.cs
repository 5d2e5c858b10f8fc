using System;
using System.Collections.Generic;
using Neon.Core.Utils;
using Neon.Core.Server.CommandSystem;
using Neon.Core.Entities;
using SYBEVAN.Logging;

namespace Neon.Core.GameEngine
{
	/// <summary>
	/// The engine is used to manage entities, attributes, and persistence throughout the game
	/// </summary>
	public sealed class GameEngine
	{
		ExposableList<GameEntity> _entities;
		CommandEngine _cmdEngine;
		ISBMLog _logger;
		Debug.IDebugDrawer _debugDrawer;

		/// <summary>
		/// Collection of every entity currently active
		/// in the game engine
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<GameEntity> Entities;

		/// <summary>
		/// A table of all entities currently registered to the game engine
		/// </summary>
		public EntityTable EntityTable;

		/// <summary>
		/// The engine can keep an internal counter for entities
		/// to reference to ensure that they evalute based on the
		/// same timestep
		/// </summary>
		public double NetworkTime;

		/// <summary>
		/// Determines the context of this game engine, it could either be
		/// running on the client or the server
		/// </summary>
		public GameContext ContextType;

		/// <summary>
		/// If the engine is running in the client context, this is a reference to
		/// the connected game client. Otherwise, it is null
		/// </summary>
		public Client.IGameClient ClientContext;

		/// <summary>
		/// If the engine is running in the server context, this is a reference to the
		/// server room. Otherwise, this is null.
		/// </summary>
		public Server.IServerRoom ServerContext;

		/// <summary>
		/// Provides access to the logger currently bound to 
		/// the game engine
		/// </summary>
		public ISBMLog Logger { get { return _logger; } }

		/// <summary>
		/// Provides access to the IDebugDrawer debug visualiztion module
		/// </summary>
		public Debug.IDebugDrawer DebugDrawer { get { return _debugDrawer; } }

		/// <summary>
		/// Creates a game engine instance running within the client context
		/// </summary>
		public GameEngine(ISBMLog logger, Debug.IDebugDrawer debugDrawer, Client.IGameClient client)
		{
			_logger = logger;
			_debugDrawer = debugDrawer;
			if (_logger == null) { _logger = new Debug.ConsoleLogger(); }
			_entities = new ExposableList<GameEntity>();
			Entities = _entities.ReadOnlyList;
			EntityTable = client.EntityTable;
			ClientContext = client;
			ContextType = GameContext.Client;
			_cmdEngine = new CommandEngine();
		}

		/// <summary>
		/// Creatse a game engine instance running within the server context
		/// </summary>
		public GameEngine(ISBMLog logger, Debug.IDebugDrawer debugDrawer, Server.IServerRoom room)
		{
			_logger = logger;
			_debugDrawer = debugDrawer;
			if (_logger == null) { _logger = new Debug.ConsoleLogger(); }
			_entities = new ExposableList<GameEntity>();
			Entities = _entities.ReadOnlyList;
			EntityTable = room.Server.EntityTable;
			ServerContext = room;
			ContextType = GameContext.Server;
			_cmdEngine = new CommandEngine();
		}

		/// <summary>
		/// Ticks the internal game simulation
		/// </summary>
		public void Tick(float dt)
		{
			// Count is taken before the loops, so entities registered during PreUpdate or Update
			// are not ticked until the next tick.
			var numEntities = _entities._list.Count;
			for (var i = 0; i < numEntities; ++i)
			{
				// Destroyed entities stay in the list until the sweep below, so both passes skip
				// them.
				if (!_entities[i].Enabled || isEntityDestroyed(_entities[i])) { continue; }
				_entities[i].PreUpdate(dt);
			}

			// Every entity finishes PreUpdate before any entity's Update runs.
			for (var i = 0; i < numEntities; ++i)
			{
				if (!_entities[i].Enabled || isEntityDestroyed(_entities[i])) { continue; }
				_entities[i].Update(dt);
			}

			//! Flush destroyed entities
			numEntities = _entities._list.Count;

			// Backwards so RemoveAt does not shift entities that are still to be checked.
			for (var i = numEntities - 1; i >= 0; --i)
			{
				if (isEntityDestroyed(_entities[i]))
				{
					// Release returns the entity to its pool, so any reference kept elsewhere may
					// later see a reused object.
					_entities[i].Release();
					_entities.RemoveAt(i);
				}
			}

			// Advanced after the sweep, so entities saw the previous time during this tick.
			NetworkTime += dt;
		}

		/// <summary>
		/// Rewinds the simulation back to the specified network time. Note the caller expects to
		/// call Restore() once they are done to go back to the previous simulation time. This is primarily
		/// intended to be used by the server so that it can validate remote commands using lag compensation
		/// </summary>
		public void Rewind(double toTime)
		{
			var numEntities = _entities._list.Count;
			for (var i = 0; i < numEntities; ++i)
			{
				var entity = _entities[i];
				var rewinder = entity as IRewindableEntity;

				if (rewinder != null)
				{
					// An entity whose history does not reach toTime is disabled for the rewind so
					// it takes no part in the check.
					if (!rewinder.Rewind(toTime)) //! Disable the entity if it's time doesn't exist within the bounds
					{
						// Recorded so Restore re-enables only entities that this rewind disabled,
						// not ones already off.
						rewinder.WasDisabled = entity.Enabled;
						entity.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Restores the simulation time to what it was prior to calling Rewind()
		/// </summary>
		public void Restore()
		{
			var numEntities = _entities._list.Count;
			for (var i = 0; i < numEntities; ++i)
			{
				var entity = _entities[i];
				var rewinder = entity as IRewindableEntity;

				if (rewinder != null)
				{
					//! Reenable if it was disabled to its rewind operation
					if (rewinder.WasDisabled) { entity.Enabled = true; }

					//! Restore to original time
					rewinder.Restore();
					// Cleared after use so a later Restore without a Rewind does not re-enable the
					// entity.
					rewinder.WasDisabled = false;
				}
			}
		}

		/// <summary>
		/// Draws an overlay of each entity using the available IDebugDrawer for the current game engine
		/// context
		/// </summary>
		public void DrawDebugOverlay()
		{
			if (_debugDrawer == null) { return; }

			for (var i = 0; i < _entities._list.Count; ++i)
			{
				// Colour is reset before each entity so one entity's colour does not carry into
				// the next.
				DebugDrawer.SetColor(1, 1, 1, 1);
				_entities[i].DrawDebugOverlay();
			}
		}

		/// <summary>
		/// Registers a new entity to the game engine
		/// </summary>
		public void Register(INetworkedEntity entity, bool enable = true)
		{
			//! Ensure entity is the correct object type
			if (!(entity is GameEntity))
			{
				throw new InvalidOperationException("Attempted to register non-GameEntity-derived type with game engine");
			}

			//! Attempt to cast the object
			Register((GameEntity)entity, enable);
		}

		/// <summary>
		/// Registers a new entity to the game engine
		/// </summary>
		public void Register(GameEntity entity, bool enable = true)
		{
			//! Mark the enabled status directly, don't use the property
			//! because the entity hasn't started yet
			if (enable) { entity.Enabled = true; }
			else { entity.Enabled = false; }

			//! Always mark the entity as not being destroyed initially
			entity.IsDestroyed = false;

			// The engine reference is set before Start so the entity can use Logger, DebugDrawer
			// and Context there.
			entity._engine = this;
			_entities.Add(entity);
			// Start runs after the entity is in the list, so FindByID can already return it from
			// inside Start.
			entity.Start();
		}

		/// <summary>
		/// Creates a copy of the specified source entity, including
		/// all of its internal state and attributes
		/// </summary>
		public T Instantiate<T>(T source, bool enable = true) where T : GameEntity
		{
			//! Create copy of source
			var clone = source.Clone() as T;

			//! Setup internals
			clone.Name = source.Name;
			// The clone keeps the source's GUID and SpawnID, so the two share identity until one
			// is changed.
			clone.GUID = source.GUID;
			clone.SpawnID = source.SpawnID;
			clone.IsDestroyed = false;

			//! Enable if desired
			if (enable) { clone.Enabled = true; }
			else { clone.Enabled = false; }

			clone._engine = this;
			_entities.Add(clone);
			clone.Start();
			return clone;
		}

		/// <summary>
		/// Creates a copy of the specified source entity, including
		/// all of its internal state and attributes
		/// </summary>
		public T Instantiate<T>(INetworkedEntity source, bool enable = true) where T : GameEntity
		{
			if (!(source is T)) { throw new InvalidCastException(); }
			return Instantiate((T)source, enable);
		}

		/// <summary>
		/// Finds an entity based on a numerical network id
		/// </summary>
		public GameEntity FindByID(NetworkEntityID networkID)
		{
			var count = _entities._list.Count;
			for (var i = 0; i < count; ++i)
			{
				// Linear search over every entity, including ones destroyed but not yet swept.
				if (_entities[i].NetworkID == networkID) { return _entities[i]; }
			}

			return null;
		}

		/// <summary>
		/// Finds an entity based on its network id and the expected
		/// host type that the caller expects it to reference
		/// </summary>
		public T FindByID<T>(NetworkEntityID networkID) where T : GameEntity
		{
			GameEntity e = FindByID(networkID);
			if (e == null) { return null; }
			// A match of a different type throws instead of returning null, so callers can tell
			// "missing" from "wrong type".
			if (!(e is T)) { throw new InvalidCastException(); }
			return (e as T);
		}

		/// <summary>
		/// Binds command functions underneath the specified object context
		/// and registers them into the engine
		/// </summary>
		public void BindCommands(object context)
		{
			_cmdEngine.BindAll(context);
		}

		/// <summary>
		/// Executes a raw command
		/// </summary>
		public void ExecuteCommand(string commandName, List<string> args)
		{
			try
			{
				// Commands run under the context of this engine, client or server.
				_cmdEngine.Execute(commandName, args, (ContextType == GameContext.Client) ? CommandContext.Client : CommandContext.Server);
			}
			catch (Exception e)
			{
				// Command failures are logged and swallowed so a bad console command does not stop
				// the caller.
				_logger.LogWarning("Failed to execute command {0}: {1}", commandName, e.Message);
			}
		}

		public void ExecuteCommand(string commandName)
		{
			try
			{
				_cmdEngine.Execute(commandName, (ContextType == GameContext.Client) ? CommandContext.Client : CommandContext.Server);
			}
			catch (Exception e)
			{
				_logger.LogWarning("Failed to execute command {0}: {1}", commandName, e.Message);
			}
		}

		/// <summary>
		/// Returns whether or not the specified string is a valid
		/// command execution string
		/// </summary>
		public bool IsCommandString(string commandName) { return _cmdEngine.IsCommandString(commandName); }

		private bool isEntityDestroyed(GameEntity entity)
		{
			return !GameEntity.IsValid(entity);
		}
	}

	/// <summary>
	/// Represents a reference to a game entity
	/// </summary>
	public struct GameEntityReference<T> where T : GameEntity
	{
		private T _entity;
		private NetworkEntityID _entityID;

		public GameEntityReference(T entity)
		{
			if (entity != null)
			{
				// The ID is captured now so Get can detect if this pooled object is later reused
				// for another entity.
				_entity = entity;
				_entityID = entity.NetworkID;
			}
			else
			{
				_entity = null;
				// Uses ID 0 for no entity; Get still returns null because the entity is null.
				_entityID = new NetworkEntityID(0u);
			}
		}

		/// <summary>
		/// Retrieves the referenced entity. If the entity is null or destroyed
		/// and cannot be referenced, this returns null. Note that like Unity, you can still
		/// use null checks to determine whether or not the underlying GameEntity has been
		/// null despite still having a valid object reference. In this case, the underlying
		/// C# object has been marked as collected
		/// </summary>
		public T Get()
		{
			if (!GameEntity.IsValid(_entity)) { return null; }
			// A matching ID check catches an object that was released and taken again from the
			// pool under a new ID.
			if (_entity.NetworkID != _entityID) { return null; }
			return _entity;
		}
	}

	/// <summary>
	/// The base object type for any game-object that needs
	/// to be simulated on the engine
	/// </summary>
	public abstract class GameEntity : INetworkedEntity, IPoolable
	{
		/// <summary>
		/// Encapsulates the internal opaque GameEngine reference. This is used by external engine frameworks to be able to resolve
		/// objects back to a referenced GameEngine object
		/// </summary>
		internal GameEngine _engine;

		/// <summary>
		/// Gets whether or not a reference to a GameEntity-derived object is usable. Inaccessible if null or marked for garbage
		/// collection
		/// </summary>
		public static bool IsValid(GameEntity entity)
		{
			if (entity == null) { return false; }
			return !entity.IsDestroyed;
		} 

		/// <summary>
		/// Overloadable type for cloning entities
		/// </summary>
		public abstract INetworkedEntity Clone();

		/// <summary>
		/// Overloadable serialization stub for entities. Every entity is required to create its own externalization
		/// serialization def that implements the external state needed to recreate itself. This data is sent
		/// to connected remote hosts during a number of engine events, including during their initial connection
		/// and network update preparation
		/// </summary>
		public abstract IO.ISerializable GetState(Server.IServerClient targetClient, bool isInitialState);

		/// <summary>
		/// Creates an instance of a typed network serialization def for the given GameEntity type. This is used to deserialize the GetEntityState data
		/// from a remote host. The deserialization process goes from the GameEngine -> GameEntity -> SetState(). This function is how the generic
		/// GameEntity class will be able to create an instance of the network def prior to executing SetState on it
		/// </summary>
		public abstract IO.ISerializable CreateState();

		/// <summary>
		/// Overloadable deserialization type for object attributes
		/// </summary>
		public abstract void SetState(IO.ISerializable state, double timestamp);

		/// <summary>
		/// Overloadable method for releasing
		/// any resources the entity holds onto
		/// </summary>
		protected abstract void Dispose();

		/// <summary>
		/// Called automatically by the engine when an entity is destroyed so that the
		/// object can be "scrubbed" back into the object pool
		/// </summary>
		public abstract void Release();

		/// <summary>
		/// Unique spawn ID (has to be unique for the given
		/// referencing game AI NPC instance this entity is assigned to)
		/// </summary>
		public uint SpawnID { get; set; }

		/// <summary>
		/// Globally unique ID that identifies this entity on all hosts
		/// and players within the system
		/// </summary>
		public string GUID { get; set; }

		/// <summary>
		/// Network identifier, allows quickly locating this entity based
		/// on its internally assigned id
		/// </summary>
		public NetworkEntityID NetworkID { get; set; }

		/// <summary>
		/// Whether or not the entity will be silent as far as
		/// the network layer is concerned when its despawned
		/// </summary>
		public virtual bool SilenceDestruction { get { return false; } }

		/// <summary>
		/// By default, zero out the last received snapshot
		/// </summary>
		public SequenceNumber LastReceivedSnapshot { get; set; }

		/// <summary>
		/// Common name to assign to the entity
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Enabled state that determines whether or not the entity object
		/// is stepped each tick during the simulation
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Status check to determine whether or not
		/// the entity is marked to be destroyed
		/// </summary>
		public bool IsDestroyed { get; internal set; }

		/// <summary>
		/// Provides access to the Logger object maintained by the GameEngine
		/// that hosts this entity. If the entity is not attached to a GameEngine instance,
		/// this will return null
		/// </summary>
		public ISBMLog Logger { get { return _engine != null ? _engine.Logger : null; } }

		/// <summary>
		/// Provides access to the connected IDebugDrawer (the debug visualization module) assigned
		/// to the underlying GameEngine object that hosts this entity. If the entity is not attached to a GameEngine instance, this will return null
		/// </summary>
		public Debug.IDebugDrawer DebugDrawer { get { return _engine != null ? _engine.DebugDrawer : null; } }

		/// <summary>
		/// Provides access to the GameEngine object used by this entity. This could return null if the entity is not currently
		/// bound to a GameEngine instance
		/// </summary>
		public GameEngine Engine { get { return _engine; } }

		/// <summary>
		/// Provides access to the current context the entity is running under. By default,
		/// this would be set to GameContext.Client if the entity was not hosted by an engine, but this can be overridden by derived types
		/// </summary>
		public GameContext Context
		{
			get
			{
				if (_engine == null) { return GameContext.Client; }
				return _engine.ContextType;
			}
		}

		//! IPoolable
		public bool IsPooled { get; set; }
		public virtual void Reset()
		{
			// Pooled entities stay marked destroyed and unbound until Register or Instantiate
			// revives them.
			Enabled = false;
			IsDestroyed = true;
			_engine = null;
		}

		/// <summary>
		/// Virtual overloadable callback used to indicate an entity is being spawned in to the world.
		/// By default, nothing happens
		/// </summary>
		public virtual void OnSpawn() { }

		/// <summary>
		/// Virtual overloadable callback that indicates an entity is being despawned.
		/// By default, nothing happens
		/// </summary>
		public virtual void OnDespawn() { }

		/// <summary>
		/// Virtual overloadable callback that indicates an entity is being despawned in a silent manner,
		/// which forces the engine to not broadcast a network notification to all connected hosts. This has to
		/// be called on each host independently for the despawn of the entity to have the correct effect. This
		/// effectively locks in the destruction of the entity for this host and will stop other entities from accessing it via network ID
		/// or spawn ID after this point - its as good as destroyed
		/// </summary>
		public virtual void OnSilentDespawn() { }

		/// <summary>
		/// Virtual overloadable callback to determine whether or not this entity should be included
		/// in the serialization list for the specified client. By default, this returns True
		/// </summary>
		public virtual bool IsRelevantTo(Server.IServerClient client) { return true; }

		/// <summary>
		/// Virtual overloadable callback for the GameEntity class to report a priority to each connected
		/// host indicating the urgency at which the entity needs to be updated at. The higher the priority,
		/// the sooner the entitys internal state is synchronized to connected hosts
		/// </summary>
		public virtual int GetUpdatePriority(Server.IServerClient client) { return 0; }

		/// <summary>
		/// Called to start an entity initially prior to it ever being ticked
		/// </summary>
		public virtual void Start() { }

		/// <summary>
		/// Callback for anything an entity needs to update prior to
		/// its main loop (Update)
		/// </summary>
		public virtual void PreUpdate(float dt) { }

		/// <summary>
		/// Main update loop for the entity
		/// </summary>
		public virtual void Update(float dt) { }

		/// <summary>
		/// Renders a debug overlay for the current entity. Typically, you'd call methods
		/// on the associated Engine.DebugDrawer object for the underlying GameEngine object that
		/// is hosting the entity
		/// </summary>
		public virtual void DrawDebugOverlay() { }

		/// <summary>
		/// Destroys the entity
		/// </summary>
		public void Destroy()
		{
			// A second Destroy only logs, so Dispose runs at most once per life.
			if (IsDestroyed)
			{
				if (Logger != null)
				{
					Logger.LogWarning("Attempted to destroy GameEntity more than once");
				}
				return;
			}

			Dispose();
			// Set after Dispose, so Dispose still sees the entity as valid; the engine releases it
			// at the end of its next tick.
			IsDestroyed = true;
		}
	}

    /// <summary>
    /// The base object type for any game-object that needs
	/// to be simulated on the engine
	/// </summary>
    public abstract class GameEntity<T, U> : GameEntity where T : GameEntity<T, U>, new() where U : IO.ISerializable, IPoolable, new()
    {
		/// <summary>
		/// Overloadable type for cloning entities
		/// </summary>
		public override INetworkedEntity Clone() { return CloneEntity<T>(); }

		/// <summary>
		/// Overloadable type for cloning entities
		/// </summary>
		public virtual CloneType CloneEntity<CloneType>() where CloneType : T, new()
		{
			// Only Name is copied here; Instantiate sets GUID, SpawnID and engine state
			// afterwards.
			var entity = ObjectPool<CloneType>.Get();
			entity.Name = Name;
			return entity;
		}

		/// <summary>
		/// Overloadable method for releasing
		/// any resources the entity holds onto
		/// </summary>
		protected override void Dispose() { }

		/// <summary>
		/// Called automatically when the entity is destroyed
		/// to scrub its state back into the pool
		/// </summary>
		public override void Release() { ObjectPool<T>.Return((T)this); }

		/// <summary>
		/// Overloadable serialization stub for entities. Every entity is required to create its own externalization
		/// serialization def that implements the external state needed to recreate itself. This data is sent
		/// to connected remote hosts during a number of engine events, including during their initial connection
		/// and network update preparation
		/// </summary>
		public override IO.ISerializable GetState(Server.IServerClient targetClient, bool isInitialState)
		{
			return GetEntityState<U>(targetClient, isInitialState);
		}

		/// <summary>
		/// Creates an instance of a typed network serialization def for the given GameEntity type. This is used to deserialize the GetEntityState data
		/// from a remote host. The deserialization process goes from the GameEngine -> GameEntity -> SetState(). This function is how the generic
		/// GameEntity class will be able to create an instance of the network def prior to executing SetState on it
		/// </summary>
		public override IO.ISerializable CreateState()
		{
			// The state comes from the pool; whoever takes it is responsible for returning it.
			return ObjectPool<U>.Get();
		}

		/// <summary>
		/// Overloadable deserialization type for object attributes
		/// </summary>
		public override void SetState(IO.ISerializable state, double timestamp)
		{
			// A state of another def type throws here before SetEntityState is reached.
			if (!(state is U)) { throw new InvalidCastException(); }
			SetEntityState((U)state, timestamp);
		}

		/// <summary>
		/// Overloadable entity state creation for an object based on its typed-network implementation
		/// </summary>
		public virtual StateType GetEntityState<StateType>(Server.IServerClient targetClient, bool isInitialState) where StateType: U, new()
		{
			return ObjectPool<StateType>.Get();
		}

		/// <summary>
		/// Overloadable method for setting an object's state to
		/// match the specified network state instance
		/// </summary>
		public virtual void SetEntityState(U state, double timestamp) { }

    }
}
