using System;
using System.Collections.Generic;
using Game.Tests.Foundation;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.Scenes;
using Source.Game.Atlases;
using Source.Game.Objects.GameMode;
using Source.Game.UI.Menus.Challenges;
using Source.Game.UI.Menus.Lobby;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class MenusLobbyTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        [Fact]
        public void TheLobbyShowsTheCandidateMapsAndSendsTheVote()
        {
            var container = new Container();
            container.BindSelf<SendMapVoteCandidateRequestSignal>();
            container.BindSelf<MapVoteCandidateResponseSignal>();
            container.BindSelf<MapVotesUpdatedSignal>();
            container.BindSelf<SendMapVoteSignal>();
            var foundry = new Map { ID = 4, Name = "Foundry", Asset = "MapFoundry" };
            container.Bind<IDataService>().AsSingle(FakeService<IDataService>.Create(new Dictionary<string, object> { { nameof(IDataService.GetMap), foundry } }));
            var thumbnail = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0f, 0f, 4f, 4f), Vector2.zero);
            thumbnail.name = "MapFoundry";
            container.Bind<MapThumbAtlas>().AsSingle(new MapThumbAtlas(new SpriteAtlas(thumbnail)));

            var requests = 0;
            var votes = new List<int>();
            container.Get<SendMapVoteCandidateRequestSignal>().Register(() => requests++);
            container.Get<SendMapVoteSignal>().Register(votes.Add);

            var root = new GameObject("Map Vote");
            MapVoteView view = root.AddComponent<MapVoteView>();
            var buttons = new[] { Child<Button>(root, "Map 1"), Child<Button>(root, "Map 2") };
            var names = new TMP_Text[] { Child<TextMeshProUGUI>(buttons[0].gameObject, "Name"), Child<TextMeshProUGUI>(buttons[1].gameObject, "Name") };
            var images = new[] { Child<Image>(buttons[0].gameObject, "Thumbnail"), Child<Image>(buttons[1].gameObject, "Thumbnail") };
            var counts = new TMP_Text[] { Child<TextMeshProUGUI>(buttons[0].gameObject, "Votes"), Child<TextMeshProUGUI>(buttons[1].gameObject, "Votes") };
            var marks = new[] { new GameObject("Voted 1"), new GameObject("Voted 2") };
            EngineState.SetField(view, "_candidateButtons", buttons);
            EngineState.SetField(view, "_candidateNames", names);
            EngineState.SetField(view, "_candidateImages", images);
            EngineState.SetField(view, "_voteCounts", counts);
            EngineState.SetField(view, "_selectedMarks", marks);
            container.Inject(view);

            view.GetMaps();
            Assert.Equal(1, requests);

            container.Get<MapVoteCandidateResponseSignal>().Fire(new[] { new MapVoteCandidate { MapID = 4, ModeID = 1 } });
            Assert.True(buttons[0].gameObject.activeSelf);
            Assert.False(buttons[1].gameObject.activeSelf);
            Assert.Equal("Foundry", names[0].text);
            Assert.Same(thumbnail, images[0].sprite);

            MenusLoginTests.Click(buttons[0]);
            Assert.Equal(new[] { 0 }, votes);
            Assert.True(marks[0].activeSelf);
            Assert.False(marks[1].activeSelf);

            container.Get<MapVotesUpdatedSignal>().Fire(new[] { 3 });
            Assert.Equal("3", counts[0].text);
        }

        [Fact]
        public void TheLobbyLoadsGameplayOnItsFirstShowWhenTheMatchIsAlreadyUnderWay()
        {
            var loads = new List<string>();
            var facade = new GameModeFacade();
            EngineState.SetField(facade, "_mode", FakeService<IGameMode>.Create(new Dictionary<string, object>()));
            var root = new GameObject("Lobby");
            root.SetActive(false);
            root.AddComponent<RectTransform>();
            LobbyView lobby = root.AddComponent<LobbyView>();
            Host.GameHost.FillReferences(root, lobby);
            MenusBadgesBackend.Inject(lobby, "SceneLoader", FakeService<ISceneLoader>.Create(new Dictionary<string, object> { { nameof(ISceneLoader.LoadScene), (Action<string, LoadSceneMode>)((scene, mode) => loads.Add(scene)) } }));
            MenusBadgesBackend.Inject(lobby, "GameModeFacade", facade);
            MenusBadgesBackend.Inject(lobby, "CoroutineService", new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            MenusBadgesBackend.Inject(lobby, "ArmajetClientService", FakeService<IArmajetClientService>.Create(new Dictionary<string, object>()));
            root.SetActive(true);
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

            // The match is under way before the lobby is first shown.
            typeof(LobbyView).GetMethod("OnGameStateChanged", flags).Invoke(lobby, new object[] { GameState.Progress });
            Assert.Empty(loads);
            typeof(LobbyView).GetMethod("OnMenuTransitionIn", flags).Invoke(lobby, new object[] { null });

            Assert.Equal(new[] { SceneNames.Gameplay }, loads);
        }

        [Fact]
        public void AChallengeLevelPastTheLastCollectedOneIsToCollect()
        {
            var userData = new UserData
            {
                Challenges = new[]
                {
                    new UserChallengeData { ID = 1, CurrentLevel = 2, LastLevelCollected = 2 },
                    new UserChallengeData { ID = 2, CurrentLevel = 1, LastLevelCollected = 1 }
                }
            };
            IPlayerCache playerCache = FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { nameof(IPlayerCache.UserData), userData } });
            IDataService dataService = FakeService<IDataService>.Create(new Dictionary<string, object> { { nameof(IDataService.GetChallenge), new Challenge() } });

            Assert.False(ChallengesView.HasChallengesToCollect(playerCache, dataService));

            userData.Challenges[1].CurrentLevel = 2;
            Assert.True(ChallengesView.HasChallengesToCollect(playerCache, dataService));
        }
    }
}
