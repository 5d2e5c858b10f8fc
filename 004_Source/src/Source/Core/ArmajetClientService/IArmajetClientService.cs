/*
 * Read-only view of a match on the client: players, pawns and their facades, robots, pickups and
 * spectators, plus map bounds, room details, connection state and rejoin state. Players and
 * facades can be fetched as whole collections or looked up one at a time by player ID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorviRio.Core;
using Source.Game.Objects.Other.Client;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.Objects.Robots.Client;

namespace Source.Core.ArmajetClientService
{
    public interface IArmajetClientService
    {
        /// <summary>
        /// ReadOnlyCollection wraps a list, so callers can read the players but cannot add or
        /// remove them through this property.
        /// </summary>
        ReadOnlyCollection<BasePlayerController> Players { get; }
        ReadOnlyCollection<IPlayableEntity> Pawns { get; }
        ReadOnlyCollection<PawnFacade> PawnFacades { get; }
        ReadOnlyCollection<PlayerFacade> PlayerFacades { get; }
        PawnFacade LocalPlayerFacade { get; }
        BasePlayerController LocalPlayer { get; }
        AABB2D MapBounds { get; }
        /// <summary>
        /// Nullable, so a caller must check HasValue before reading the position.
        /// </summary>
        Vector2D? CameraSpawnPosition { get; }
        NorviRioCore GameInstance { get;  }
        bool Connected { get; }
        float Timestep { get; }
        ReadOnlyCollection<NeonRobotFacade> RobotFacades { get; }
        ReadOnlyCollection<NeonPickupFacade> PickupFacades { get; }
        /// <summary>
        /// Unlike the collections above, this is a plain List rather than a ReadOnlyCollection.
        /// </summary>
        List<string> SpectatorNames { get; }
        string RoomCode { get; }
        int MaxPlayers { get; }
        BasePlayerController GetPlayer(int playerID);
        PawnFacade GetPlayerFacade(int playerID);
        bool IsRejoining { get; }
        GameTeam RejoinTeam { get; }
        bool LocalPlayerHasJoined { get; }
        int RoomID { get; }
    }
}
