using System;
using System.Linq;
using Game.Tests.Foundation;
using Host;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.WebServices.Responses.Game;
using SYBEVAN.DependencyInjection.Context;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Play as the host starts it: matchmaking on the match server that the host runs against the
    /// backend stand-in, and the tutorial of a new device on its loopback match.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesOnlinePlayTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private GameHost _host;

        public void Dispose()
        {
            _host?.Dispose();
            _engine.Dispose();
        }

        [Fact]
        public void MatchmakingJoinsTheRoomTheBackendNamedOnTheAuthenticatedMatchServer()
        {
            _host = new GameHost(new HostOptions { Guest = true, Matchmaking = true, MaxFrames = 3000, DataFolder = _engine.DataFolder, Port = BootTests.FreePort() });
            IArmajetClientService client = null;
            Assert.True(_host.Run(() => (client = ProjectContext.ProjectContainer?.Get<IArmajetClientService>())?.Connected == true && client.RoomCode != null), "no match room was joined: " + _host.BootDescription);

            // The match server checked the player's token with the backend, and the room is the
            // one the backend keeps, under its code.
            Assert.Contains("POST /api/server/user/authenticate", _host.Backend.Requests);
            lock (_host.Backend.Store.Lock)
            {
                Assert.Equal(client.RoomCode, _host.Backend.Store.Rooms[client.RoomID].Value<string>("room_code"));
            }
            Assert.Equal(5, client.RoomCode.Length);

            // A code that names no room is refused.
            JoinGameResponse refused = null;
            ProjectContext.ProjectContainer.Get<INeonService>().ConnectWithRoomCode("ZZ1ZZ", response => refused = response);
            Assert.True(_host.Run(() => refused != null), "no answer to the room code");
            Assert.False(refused.Success);
        }

        [Fact]
        public void TheTutorialLoadsTheGameplaySceneAtItsFirstStepAndThePlayersPawnEndsIt()
        {
            _host = new GameHost(new HostOptions { Guest = true, FirstRun = true, MaxFrames = 3000, Port = BootTests.FreePort() });
            FTUEStepIndex step = FTUEStepIndex.UnInitialized;
            Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> loaded = (scene, mode) =>
            {
                if (scene.name == "Gameplay") step = ProjectContext.ProjectContainer.Get<FTUEService>().CurrentStepIndex;
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += loaded;

            bool done = _host.Run(() => step != FTUEStepIndex.UnInitialized && ProjectContext.ProjectContainer.Get<IArmajetClientService>().LocalPlayer?.ControlledEntity != null);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= loaded;
            Assert.True(done, "no Gameplay scene or no character: " + string.Join(", ", _host.LoadedScenes));
            Assert.Equal(FTUEStepIndex.FirstStep, step);
            // The local pawn, injected in the host's Gameplay scene, ends the first step.
            FTUEService ftue = ProjectContext.ProjectContainer.Get<FTUEService>();
            Assert.True(_host.Run(() => ftue.CurrentStepIndex > FTUEStepIndex.FirstStep), "the tutorial stayed on its first step");
        }
    }
}
