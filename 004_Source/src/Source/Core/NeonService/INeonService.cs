/*
 * Declares the client's game-network contract: several ways to join a match, some reporting back
 * through a ResponseHandler and some with no callback. It also keeps a registry of facades keyed
 * by INetworkedEntity, a read-only NetworkTime, and message traffic. Outgoing messages are written
 * to the DataWriter that BeginMessage returns, and that writer is handed to EndMessage with a
 * QoSChannel. Incoming messages reach handlers registered per ushort message type.
 */
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Game;

namespace Source.Core.NeonService
{
    public interface INeonService
    {
        bool ProcessSnapshots { get; set; }
        bool SpawnFacades { get; set; }
        double NetworkTime { get; }

        void CreateCustomGame(Region region, CustomGameParameters customGameParams, ResponseHandler<CreateGameResponse> callback);
        void QuickMatchConnect(int playlistID, ResponseHandler<JoinGameResponse> callback);
        void ConnectWithRoomID(int roomID, ResponseHandler<JoinGameResponse> callback);
        void ConnectWithRoomCode(string roomCode, ResponseHandler<JoinGameResponse> callback);
        void ConnectViaMatchmaking(Region region);
        void ConnectToLoopback();
        void ConnectToFTUELoopback();
        void Disconnect();

        IEntityFacade GetEntityFacade(INetworkedEntity entity);
        T GetEntityFacade<T>(INetworkedEntity entity) where T : IEntityFacade;
        void DespawnFacade(INetworkedEntity entity);
        void UnregisterFacade(INetworkedEntity entity);
        void RegisterFacade<T>(INetworkedEntity entity, T facade) where T : IEntityFacade;
        IEntityFacade SpawnFakeEntityFacade(INetworkedEntity entity);
        /// <summary>
        /// Message IDs and listener types are ushort, so they span 0 to 65535.
        /// </summary>
        DataWriter BeginMessage(ushort messageID);
        void EndMessage(DataWriter writer, QoSChannel qosChannel);
        void AddMessageListener(ushort messageType, GameClientMessageHandler messageHandler);
        void RemoveMessageListener(ushort messageType, GameClientMessageHandler messageHandler);
    }
}
