using System;
using System.Collections.Generic;
using Game.Tests.Foundation;
using Game.Tests.NorviRio;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Util;
using Source.Game.Data;
using Source.Game.UI.KillLog;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The in-match kill log as the Gameplay scene's KillLogInstaller binds it, fed the kills of a
    /// match of the game's own rules through the signal the client service fires.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusKillLogTests : IDisposable
    {
        private const int TeamDeathmatchID = 2;

        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            // UI objects carry a RectTransform in place of the plain one.
            var child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        private static KillLogEntry EntryPrefab()
        {
            using (FrameLoop.PrefabScope())
            {
                var row = new GameObject("Kill Log Entry");
                row.AddComponent<RectTransform>();
                KillLogEntry entry = row.AddComponent<KillLogEntry>();
                EngineState.SetField(entry, "_canvasGroup", row.AddComponent<CanvasGroup>());
                EngineState.SetField(entry, "_shooterName", Child<TextMeshProUGUI>(row, "Shooter"));
                EngineState.SetField(entry, "_victimName", Child<TextMeshProUGUI>(row, "Victim"));
                EngineState.SetField(entry, "_weaponImage", Child<Image>(row, "Weapon"));
                EngineState.SetField(entry, "_prefixImage", Child<Image>(row, "Prefix"));
                return entry;
            }
        }

        private static Sprite Icon(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0f, 0f, 4f, 4f), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        [Fact]
        public void EachKillOfTheMatchIsLoggedAndLeavesTheLogWhenItsTimeIsUp()
        {
            var match = new MatchHarness(TeamDeathmatchID);
            BotPlayerController alpha = match.AddBot(GameTeam.Team1);
            // A player of another client: not this one's own, so drawn in the enemy colour.
            BasePlayerController bravo = match.AddHuman(GameTeam.Team2);

            var colors = ScriptableObject.CreateInstance<CustomColors>();
            object enemy = new AliasPalette();
            EngineState.SetField(enemy, "_text", Color.red);
            EngineState.SetField(colors, "_enemtyAlias", (AliasPalette)enemy);
            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            container.Bind<CustomColors>().AsSingle(colors);
            container.Bind<IVisualDataService>().AsSingle(FakeService<IVisualDataService>.Create(new Dictionary<string, object>()));
            container.BindSelf<PawnKilledSignal>();
            container.BindSelf<LocalPawnCreatedSignal>();
            container.BindSelf<PickupDespawnedSignal>();

            var hud = new GameObject("Kill Log");
            hud.SetActive(false);
            ScrollingKillLog log = hud.AddComponent<ScrollingKillLog>();
            var firstObject = new GameObject("First Entry");
            firstObject.transform.SetParent(hud.transform);
            RectTransform first = firstObject.AddComponent<RectTransform>();
            EngineState.SetField(log, "_firstElementLocator", first);
            EngineState.SetField(log, "_entryPrefab", EntryPrefab());
            EngineState.SetField(log, "_entryLifeSeconds", 4f);
            EngineState.SetField(log, "_entryFadeOutDuration", 1f);
            EngineState.SetField(log, "_transitionInSeconds", 0.25f);
            hud.SetActive(true);
            Sprite death = Icon("Death");
            Sprite streak = Icon("Streak");
            KillLogInstaller installer = new GameObject("Scene Context").AddComponent<KillLogInstaller>();
            EngineState.SetField(installer, "_killLog", log);
            EngineState.SetField(installer, "_deathIcon", death);
            EngineState.SetField(installer, "_killStreakIcon", streak);
            installer.InstallBindings(container);
            container.CreateNoNLazyObjects();
            PawnKilledSignal killed = container.Get<PawnKilledSignal>();

            // Bravo's third kill in a row: names in the players' colours and the streak icon.
            killed.Fire(alpha, bravo, new KillInfo { InstigatorsKillStreak = 3 });
            // Alpha falls out of the map: no shooter and no streak.
            killed.Fire(alpha, null, new KillInfo());

            KillLogEntry[] entries = first.GetComponentsInChildren<KillLogEntry>();
            Assert.Equal(2, entries.Length);
            Assert.Equal(bravo.Name, MenusLoginTests.Field<TextMeshProUGUI>(entries[0], "_shooterName").text);
            Assert.Equal(Color.red, MenusLoginTests.Field<TextMeshProUGUI>(entries[0], "_shooterName").color);
            Assert.Equal(alpha.Name, MenusLoginTests.Field<TextMeshProUGUI>(entries[0], "_victimName").text);
            Assert.Same(death, MenusLoginTests.Field<Image>(entries[0], "_weaponImage").sprite);
            Assert.Same(streak, MenusLoginTests.Field<Image>(entries[0], "_prefixImage").sprite);
            Assert.True(MenusLoginTests.Field<Image>(entries[0], "_prefixImage").gameObject.activeSelf);
            Assert.Equal(string.Empty, MenusLoginTests.Field<TextMeshProUGUI>(entries[1], "_shooterName").text);
            Assert.False(MenusLoginTests.Field<Image>(entries[1], "_prefixImage").gameObject.activeSelf);

            FrameLoop.RunFrame();
            Assert.All(entries, entry => Assert.Equal(1f, MenusLoginTests.Field<CanvasGroup>(entry, "_canvasGroup").alpha));

            // Past their life the entries fade out and go back to the pool, and the next kill reuses one.
            FrameLoop.RunFrames(300, 1f / 60f);
            Assert.All(entries, entry => Assert.Equal(0f, MenusLoginTests.Field<CanvasGroup>(entry, "_canvasGroup").alpha));
            killed.Fire(bravo, alpha, new KillInfo { InstigatorsKillStreak = 1 });
            Assert.Equal(2, first.GetComponentsInChildren<KillLogEntry>().Length);
        }
    }
}
