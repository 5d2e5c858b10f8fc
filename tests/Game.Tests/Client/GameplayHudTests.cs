/*
 * Builds pieces of the match HUD by hand (power-up badges, a death marker, a chat line and damage
 * numbers), sets their private fields and injected properties by reflection, fires the signals
 * they listen to and runs the frame loop in steps of 1/60 s. Outcomes are read from the values the
 * HUD exposes: the widths reported through the occupied-space signal, an image's alpha, a chat
 * entry's visibility and a text's colour. PowerUps builds the badge HUD shared by two tests; the
 * damage-number test builds a small match through MatchHarness so the victim and instigator are
 * real players.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Source.Game.UI.Overlay;
using Game.Tests.Foundation;
using Game.Tests.NorviRio;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.NeonService;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.PlayerHealth;
using Source.Game.UI.PowerUpHUD;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The match HUD's damage numbers, power-up badges and death marker, bound as the Gameplay scene
    /// binds them.
    /// </summary>
    [Collection("Engine")]
    public sealed class GameplayHudTests : IDisposable
    {
        /// <summary>
        /// The game mode id handed to MatchHarness below.
        /// </summary>
        private const int TeamDeathmatchID = 2;

        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>The power-up badges of the HUD, with the services its scene gives it.</summary>
        private static PowerUpHUD PowerUps(Container container, FTUEService tutorial, List<float> widths)
        {
            // The badge HUD needs a log and the fake service bound before its properties are
            // filled from the container.
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            container.Bind<INeonService>().AsSingle(FakeService<INeonService>.Create(new Dictionary<string, object>()));
            // Each signal the HUD reads is bound as itself; the generic BindSelf is closed over
            // each type through reflection.
            foreach (Type signal in new[] { typeof(PickupDespawnedSignal), typeof(GameplayUIStateChangeSignal), typeof(BountyAvailableSignal), typeof(BountyCompletedSignal), typeof(BountyLostSignal), typeof(PowerUpHUDOccupiedSpaceChangedSignal), typeof(SpectateRequestGrantedSignal) })
            {
                typeof(IContainer).GetMethod(nameof(IContainer.BindSelf)).MakeGenericMethod(signal).Invoke(container, null);
            }
            // Every width the HUD reports is appended, so the tests read the most recent one as
            // the current occupied space.
            container.Get<PowerUpHUDOccupiedSpaceChangedSignal>().Register(widths.Add);

            var root = new GameObject("Power-up HUD");
            PowerUpHUD hud = root.AddComponent<PowerUpHUD>();
            // Each of the three badge prefabs is built inside a FrameLoop.PrefabScope that ends
            // with its using block.
            foreach (string prefab in new[] { "_doubleDamagePrefab", "_invisibilityPrefab", "_bountyPrefab" })
            {
                using (FrameLoop.PrefabScope())
                {
                    var badge = new GameObject(prefab);
                    PowerUpHUDElement element = badge.AddComponent<PowerUpHUDElement>();
                    EngineState.SetField(element, "_counterText", MenusBadgesTests.Child<TextMeshProUGUI>(badge, "Counter"));
                    EngineState.SetField(element, "_animator", badge.AddComponent<Animator>());
                    EngineState.SetField(hud, prefab, element);
                }
            }
            EngineState.SetField(hud, "_rectTransform", root.AddComponent<RectTransform>());
            EngineState.SetField(hud, "_canvasGroup", root.AddComponent<CanvasGroup>());
            // Every non-public instance property is filled: the FTUEService one gets the tutorial
            // passed in and all others are resolved from the container by type.
            foreach (PropertyInfo property in typeof(PowerUpHUD).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                property.SetValue(hud, property.PropertyType == typeof(FTUEService) ? tutorial : container.Get(property.PropertyType));
            }
            // Initialize runs only after all properties are set.
            hud.Initialize();
            return hud;
        }

        [Fact]
        public void APowerUpPickedUpAgainAsItsBadgeLeavesTakesItsPlaceOnce()
        {
            var container = new Container();
            var widths = new List<float>();
            PowerUps(container, new FTUEService(), widths);
            // The UI state is set to Spawned before any pickup arrives.
            container.Get<GameplayUIStateChangeSignal>().Fire(GameplayUIState.Spawned);
            var pickup = new PickupDespawnInfo(null, SpawnItemType.DoubleDamage, true, Vector2.zero, 2);

            container.Get<PickupDespawnedSignal>().Fire(pickup);
            // One badge takes 85 of width.
            Assert.Equal(85f, widths[widths.Count - 1]);
            // The first one runs out, and a second is picked up while its badge leaves.
            FrameLoop.RunFrames(126, 1f / 60f);
            container.Get<PickupDespawnedSignal>().Fire(pickup);
            // Still 85 rather than 170: the second pickup reuses the leaving badge's place instead
            // of adding a second badge.
            Assert.Equal(85f, widths[widths.Count - 1]);

            // After 4 more seconds (240 frames) no badge is left and the width is 0.
            FrameLoop.RunFrames(240, 1f / 60f);
            Assert.Equal(0f, widths[widths.Count - 1]);
        }

        [Fact]
        public void TheTutorialsEndlessBountyBadgeLeavesWhenTheBountyIsLost()
        {
            var container = new Container();
            var tutorial = new FTUEService();
            // IsActive is set through reflection, so the HUD sees a tutorial running.
            typeof(FTUEService).GetProperty(nameof(FTUEService.IsActive)).SetValue(tutorial, true);
            var widths = new List<float>();
            PowerUps(container, tutorial, widths);

            container.Get<BountyAvailableSignal>().Fire(null, 1, 0.0, 0);
            Assert.Equal(85f, widths[widths.Count - 1]);
            container.Get<BountyLostSignal>().Fire(BountyLostStatus.BountyLeft);

            // Two seconds (120 frames) after the loss, the width is back to 0.
            FrameLoop.RunFrames(120, 1f / 60f);
            Assert.Equal(0f, widths[widths.Count - 1]);
        }

        [Fact]
        public void TheDeathMarkerLeavesAfterItsTimeWhenHealthReadsZeroTwice()
        {
            var root = new GameObject("Health HUD");
            root.SetActive(false);
            HealthHudView hud = root.AddComponent<HealthHudView>();
            PlayerHealthDisplay marker = MenusBadgesTests.Child<PlayerHealthDisplay>(root, "Death Marker");
            Image skull = MenusBadgesTests.Child<Image>(marker.gameObject, "Skull");
            EngineState.SetField(marker, "_images", new List<Image> { skull });
            EngineState.SetField(hud, "_healthDisplays", new[] { marker });
            root.SetActive(true);
            var health = new PlayerHealthChangedSignal();
            var properties = new Dictionary<string, object>
            {
                { "CoroutineService", new GameObject("Coroutines").AddComponent<CoroutineStarter>() },
                { "HealthChangedSignal", health },
                { "LocalPlayerCreated", new LocalPawnCreatedSignal() },
                { "GameStateChangedSignal", new GameStateChangedSignal() },
                { "GameplayUIStateChangeSignal", new GameplayUIStateChangeSignal() },
                { "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()) },
                { "ArmajetClientService", FakeService<IArmajetClientService>.Create(new Dictionary<string, object>()) }
            };
            foreach (KeyValuePair<string, object> property in properties)
            {
                // Each injected property is non-public, so it is found by name and set by
                // reflection.
                typeof(HealthHudView).GetProperty(property.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hud, property.Value);
            }
            hud.Initialize();

            // Death sets the health to zero more than once in a frame.
            health.Fire(0);
            health.Fire(0);
            // 1.5 s after death the skull is fully shown (alpha 1).
            FrameLoop.RunFrames(90, 1f / 60f);
            Assert.Equal(1f, skull.color.a);

            // By 4 s in total (150 more frames) the skull has faded to alpha 0.
            FrameLoop.RunFrames(150, 1f / 60f);
            Assert.Equal(0f, skull.color.a);
        }

        [Fact]
        public void AChatLineSetWithTheDefaultDurationShowsAndHidesWhenItsTimeRunsOut()
        {
            var line = new GameObject("Chat Line");
            // As with the death marker, the line is activated only after its text field is set.
            line.SetActive(false);
            EngineState.SetField(line.AddComponent<Source.Game.UI.Chat.ChatEntry>(), "_chatText", MenusBadgesTests.Child<TextMeshProUGUI>(line, "Text"));
            line.SetActive(true);
            var entry = line.GetComponent<Source.Game.UI.Chat.ChatEntry>();

            entry.SetText("hello", Color.white);
            entry.ResumeTimer();

            Assert.True(entry.Visible);
            Assert.Equal("hello", line.GetComponentInChildren<TextMeshProUGUI>().text);
            // 11 * 60 frames at 1/60 s is 11 seconds, after which the line must be hidden.
            FrameLoop.RunFrames(11 * 60, 1f / 60f);
            Assert.False(entry.Visible);
        }

        [Fact]
        public void DamageTakenAndDamageDealtShowInTheirOwnColours()
        {
            var match = new MatchHarness(TeamDeathmatchID);
            // The bot is this side's own player; the human plays on another client.
            BotPlayerController own = match.AddBot(GameTeam.Team1);
            BasePlayerController other = match.AddHuman(GameTeam.Team2);
            // The own bot picks loadout 0 and the other side's human is spawned, so both players
            // exist before any damage is shown.
            own.SelectLoadout(0);
            match.SpawnHuman(other);

            var colors = ScriptableObject.CreateInstance<CustomColors>();
            EngineState.SetField(colors, "_damageReceived", Color.red);
            EngineState.SetField(colors, "_damageDealt", Color.green);
            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            container.Bind<IDataService>().AsSingle<IDataService>(match.Data);
            container.Bind<CustomColors>().AsSingle(colors);
            container.BindSelf<PawnDamagedSignal>();
            // The tween installer binds the tweens the damage numbers use.
            new GameObject("Tweens").AddComponent<TweenInstaller>().InstallBindings(container);
            DamageNumber prefab;
            using (FrameLoop.PrefabScope())
            {
                var number = new GameObject("Damage Number");
                prefab = number.AddComponent<DamageNumber>();
                EngineState.SetField(prefab, "_textMeshProObject", MenusBadgesTests.Child<TextMeshPro>(number, "Text"));
            }
            var installer = new GameObject("Scene Context").AddComponent<DamageNumberInstaller>();
            EngineState.SetField(installer, "_damageNumberPrefab", prefab);
            // The installer binds the factory with the prefab, and the non-lazy objects it binds
            // are then created.
            installer.InstallBindings(container);
            container.CreateNoNLazyObjects();
            // The factory's pooled numbers are its Objects list; each is injected before use.
            DamageNumberFactory factory = container.Get<DamageNumberFactory>();
            // The pooled numbers take their tweens as the scene context gives them.
            factory.Objects.ForEach(number => container.Inject(number));

            // Fires 30 damage, takes the last active number, runs one frame so its colour is
            // applied, and returns its text's colour.
            Color Shown(BasePlayerController victim, BasePlayerController instigator)
            {
                container.Get<PawnDamagedSignal>().Fire(victim, instigator, new DamageInfo { Damage = 30 });
                DamageNumber shown = factory.Objects.FindLast(n => n.Active);
                FrameLoop.RunFrame();
                return MenusLoginTests.Field<TextMeshPro>(shown, "_textMeshProObject").color;
            }

            // The own bot is the victim here, so the received colour is expected; the swapped call
            // checks the dealt colour.
            Color taken = Shown(own, other);
            Assert.Equal((1f, 0f, 0f), (taken.r, taken.g, taken.b));
            Color dealt = Shown(other, own);
            Assert.Equal((0f, 1f, 0f), (dealt.r, dealt.g, dealt.b));
        }
    }
}
