/*
 * Drives the gameplay settings view through its pickers and resolution controls. It builds the
 * view objects by hand and sets their serialized fields by reflection. The first test injects a
 * settings panel, flips the damage-numbers picker from ON to OFF, closes the panel, and reads the
 * settings back through a fresh container on the same data folder. The second test calls the
 * view's private resolution handlers directly. It checks that picking the stored resolution again
 * disables the apply button and leaves the stored index unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Foundation;
using Source.Core.GenericSignals;
using Source.Game.UI;
using Source.Game.UI.Chat;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// Being in the Engine collection keeps these tests from running in parallel with other tests
    /// in that collection that share the engine.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test gets its own engine state, and
        /// its data folder is where settings are saved and read back.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// Builds one picker under parent. The object stays inactive while its buttons and text are
        /// assigned by reflection, so any start-up code of the view runs only once those fields are
        /// filled.
        /// </summary>
        private static IteratingListView Option(GameObject parent, string name)
        {
            var option = new GameObject(name);
            option.SetActive(false);
            option.transform.SetParent(parent.transform);
            IteratingListView view = option.AddComponent<IteratingListView>();
            EngineState.SetField(view, "_nextButton", MenusBadgesTests.Child<Button>(option, "Next"));
            EngineState.SetField(view, "_previousButton", MenusBadgesTests.Child<Button>(option, "Previous"));
            EngineState.SetField(view, "_text", MenusBadgesTests.Child<TextMeshProUGUI>(option, "Value"));
            option.SetActive(true);
            return view;
        }

        [Fact]
        public void AGameplayOptionChangedInTheSettingsPanelIsSavedWhenThePanelCloses()
        {
            var log = new RecordingLog();
            Container.Logger = log;
            IContainer container = GameplaySettingsTests.SettingsContainer(_engine.DataFolder, log);
            // These signals and services are bound so the panel's views can resolve them when
            // injected.
            container.BindSelf<ResolutionChangedSignal>();
            container.BindSelf<FrameRateChangedSignal>();
            container.BindSelf<ShowPlayerChatMessageSignal>();
            container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            container.Bind<MouseCursor>().AsSingle<MouseCursor>();
            UserSettingsData settings = container.Get<UserSettingsData>();
            // The stored default must be on, so the later OFF shows that the click changed it.
            Assert.True(settings.GameplaySettingsData.DamageNumbers);

            // The settings panel: its tab scroller, and the gameplay tab with one picker per option.
            var panel = new GameObject("Settings Panel");
            // The panel stays inactive until its tab and every option field are wired.
            panel.SetActive(false);
            panel.AddComponent<RectTransform>();
            // The scroller type is looked up by its full name in the assembly that holds
            // UserSettingsData, and added as a plain component.
            var scroller = (MonoBehaviour)panel.AddComponent(typeof(UserSettingsData).Assembly.GetType("Source.Game.UI.Menus.Settings.SettingsScrollView"));
            // Gives the scroller an empty list of tab buttons, built by reflection as List of the
            // tab button type.
            EngineState.SetField(scroller, "_selectables", Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(UserSettingsData).Assembly.GetType("Source.Game.UI.Menus.Settings.SettingsTabButton"))));
            EngineState.SetField(scroller, "_content", MenusBadgesTests.Child<RectTransform>(panel, "Content"));
            var tab = new GameObject("Gameplay");
            tab.SetActive(false);
            tab.transform.SetParent(panel.transform);
            var options = (MonoBehaviour)tab.AddComponent(typeof(UserSettingsData).Assembly.GetType("Source.Game.UI.Menus.Settings.GameplaySettingsOptionsView"));
            IteratingListView damageNumbers = null;
            // Makes one picker per option field the view holds. Only the damage-numbers picker is
            // kept, for the clicks below.
            foreach (string field in new[] { "_playerNames", "_damageNumbers", "_showHUD", "_showHealthBars", "_showGore", "_showChat", "_fullScreen", "_fps", "_vsync" })
            {
                IteratingListView option = Option(tab, field);
                EngineState.SetField(options, field, option);
                damageNumbers = field == "_damageNumbers" ? option : damageNumbers;
            }
            EngineState.SetField(options, "_resolutionDropdown", MenusBadgesTests.Child<TMP_Dropdown>(tab, "Resolution"));
            EngineState.SetField(options, "_resolutionApply", MenusBadgesTests.Child<PressedButton>(tab, "Apply"));
            EngineState.SetField(options, "_scrollRect", MenusBadgesTests.Child<ScrollRect>(tab, "Scroll"));
            // The tab is activated first, so activating the panel brings up the whole hierarchy
            // with every field already set, before injection runs.
            tab.SetActive(true);
            panel.SetActive(true);
            container.Inject(scroller);
            container.Inject(options);

            // ON reflects the stored true. Previous steps the picker to OFF, and the assert after
            // it shows the live settings change at once, before any save.
            Assert.Equal("ON", MenusLoginTests.Field<TextMeshProUGUI>(damageNumbers, "_text").text);
            MenusLoginTests.Click(MenusLoginTests.Field<Button>(damageNumbers, "_previousButton"));
            Assert.Equal("OFF", MenusLoginTests.Field<TextMeshProUGUI>(damageNumbers, "_text").text);
            Assert.False(settings.GameplaySettingsData.DamageNumbers);

            // Closing the panel saves; the next session reads the change back.
            panel.SetActive(false);
            // A second container on the same data folder loads from disk, so it sees OFF only if
            // closing the panel wrote the change. ShowHUD still being true shows that the other
            // options kept their values.
            UserSettingsData next = GameplaySettingsTests.SettingsContainer(_engine.DataFolder, log).Get<UserSettingsData>();
            Assert.False(next.GameplaySettingsData.DamageNumbers);
            Assert.True(next.GameplaySettingsData.ShowHUD);
        }

        [Fact]
        public void PickingTheStoredResolutionAgainInTheDropdownLeavesNothingToApply()
        {
            // Here the view is never activated or injected by the container. Its dependencies are
            // set straight into its fields below.
            IContainer container = GameplaySettingsTests.SettingsContainer(_engine.DataFolder, new RecordingLog());
            container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            container.Bind<MouseCursor>().AsSingle<MouseCursor>();
            UserSettingsData settings = container.Get<UserSettingsData>();
            // Two resolutions are stored with index 0, so picking 1 differs from the stored value
            // and picking 0 matches it.
            settings.GameplaySettingsData.Resolutions = new[]
            {
                new ResolutionData(new Resolution { width = 1920, height = 1080, refreshRate = 60 }),
                new ResolutionData(new Resolution { width = 1280, height = 720, refreshRate = 60 })
            };
            settings.GameplaySettingsData.ResolutionIndex = 0;

            var tab = new GameObject("Gameplay");
            var options = (MonoBehaviour)tab.AddComponent(typeof(UserSettingsData).Assembly.GetType("Source.Game.UI.Menus.Settings.GameplaySettingsOptionsView"));
            MenusBadgesBackend.Inject(options, "UserSettingsData", settings);
            MenusBadgesBackend.Inject(options, "MouseCursor", container.Get<MouseCursor>());
            MenusBadgesBackend.Inject(options, "SaveUserSettingsSignal", container.Get<SaveUserSettingsSignal>());
            PressedButton apply = MenusBadgesTests.Child<PressedButton>(tab, "Apply");
            EngineState.SetField(options, "_resolutionApply", apply);
            EngineState.SetField(options, "_scrollRect", MenusBadgesTests.Child<ScrollRect>(tab, "Scroll"));
            // The private handler takes a dropdown index and is called by reflection, as the
            // dropdown would call it.
            MethodInfo picked = options.GetType().GetMethod("OnResolutionChanged", BindingFlags.Instance | BindingFlags.NonPublic);

            // Another resolution, then the stored one again.
            picked.Invoke(options, new object[] { 1 });
            // Apply is enabled while the picked index differs from the stored one, and disabled
            // again once they match.
            Assert.True(apply.interactable);
            picked.Invoke(options, new object[] { 0 });
            Assert.False(apply.interactable);

            // Pressing apply after returning to the stored choice leaves the stored index at 0.
            options.GetType().GetMethod("OnResolutionApplyPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(options, new object[] { apply });
            Assert.Equal(0, settings.GameplaySettingsData.ResolutionIndex);
        }
    }
}
