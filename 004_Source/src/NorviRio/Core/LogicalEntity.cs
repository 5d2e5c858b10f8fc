/*
 * Base for networked entities with no physical form. InitEntity stores the owning NorviRioCore and
 * then calls OnStart. Update and PreUpdate are split into client or server hooks by the engine's
 * context type. SendMessage delivers synchronously only when the entity implements IMessageHandler
 * for that message type, and otherwise does nothing. Dispose zeroes the network ID and runs
 * OnDestroy before the base dispose, while Reset clears the game reference for reuse.
 */
using System.Runtime.CompilerServices;
using NorviRio.Data;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Newtonsoft.Json;

namespace NorviRio.Core {
  /// <summary>
  /// LogicalEntity is an entity that does not have a physical representation in the world.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Generic type needs to derive from class type")]
  public abstract class LogicalEntity<T, U> : GameEntity<T, U>, ILogicalEntity, INetworkedEntity where T : LogicalEntity<T, U>, new() where U : LogicalEntityNetState, new() {

    private NorviRioCore _game;

    [JsonIgnore]
    public NorviRioCore GameInstance => _game;

    protected LogicalEntity() { }

    public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState) {
      return base.GetEntityState<StateType>(targetClient, isInitialState);
    }

    public override void SetEntityState(U state, double timestamp) {
      base.SetEntityState(state, timestamp);
    }

    public override bool IsRelevantTo(IServerClient client) {
      // A destroyed entity is never relevant to any client, whatever the base rules say.
      if(IsDestroyed) {
        return false;
      }
      return base.IsRelevantTo(client);
    }

    public override void Update(float dt) {
      base.Update(dt);

      if (Engine.ContextType == GameContext.Client) {
        OnClientUpdate(dt);
      } else {
        OnServerUpdate(dt);
      }
    }

    public override void PreUpdate(float dt) {
      base.PreUpdate(dt);

      if (Engine.ContextType == GameContext.Client) {
        OnPreClientUpdate(dt);
      } else {
        OnPreServerUpdate(dt);
      }
    }

    public override void Reset() {
      // Once cleared, GameInstance is null until InitEntity runs again, so overrides must not read
      // it after Reset.
      _game = null;
      base.Reset();
    }

    protected override void Dispose() {
      if (Context == GameContext.Server) {
        // A nonzero network ID on the server means the entity was never despawned; this only logs
        // a warning and disposal still continues.
        if (NetworkID.Value != 0) {
          Logger.LogWarning("Tried to destroy entity before despawning it. This is a bad idea and should be fixed.");
        }
      }
      NetworkID = new NetworkEntityID(0);
      OnDestroy();
      base.Dispose();
    }

    public void InitEntity(NorviRioCore game) {
      // The game reference is stored before OnStart because OnStart overrides, such as the bomb
      // pickup's, read GameInstance.
      _game = game;
      OnStart();
    }

    public void SendMessage<MsgType>(MsgType message) {
      // The entity's runtime type is tested against the handler interface for this exact message
      // type; no handler means no effect and no error.
      if (this is IMessageHandler<MsgType> handler) {
        handler.ReceiveMessage(message);
      }
    }

    /// <summary>
    /// Called on the first update of an entity, during initialization, before Update() or PreUpdate()
    /// </summary>
    public virtual void OnStart() { }

    /// <summary>
    /// Called immediately before the entity is cleaned up and released. (Release/Reset)
    /// </summary>
    public virtual void OnDestroy() { }

    public virtual void OnPreServerUpdate(float dt) { }
    public virtual void OnPreClientUpdate(float dt) { }

    public virtual void OnServerUpdate(float dt) { }

    public virtual void OnClientUpdate(float dt) { }

  }
}
