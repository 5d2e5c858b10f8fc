/*
 * Drives text pop-ups and animation-driven components frame by frame, with the test setting the
 * curve values and calling the events that an animation clip would. The pop-up test builds a
 * prefab, binds it through TextPopupFactoryInstaller, and follows one pop-up from creation until
 * it goes back to the factory's pool. The other tests set an animated value, run a frame, and
 * check the text, slider or scale that follows it, or run frames until a spawn pod driven by
 * tweens reports that it has finished. The test's RecordingLog is the container logger, so the
 * tests can require that no errors were logged.
 */
using System;
using System.Linq;
using Game.Tests.Foundation;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using Source.Core.Tweens;
using Source.Game.VisualEffects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The text pop-ups and the animation-driven AE_ components over frames of the engine
    /// stand-in; the test plays the animation clips' part (their curves and events).
    /// </summary>
    [Collection("Engine")]
    public sealed class LooseAnimationTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly RecordingLog _log = new RecordingLog();

        public LooseAnimationTests()
        {
            // Container.Logger is static, so errors logged by any container during the test land
            // in this test's log.
            Container.Logger = _log;
        }

        public void Dispose() => _engine.Dispose();

        [Fact]
        public void APopupShowsItsTextUntilItsClipEndsThenGoesBackToThePool()
        {
            GameObject prefab;
            using (FrameLoop.PrefabScope())
            {
                prefab = new GameObject("TextPopup");
                var popupPrefab = prefab.AddComponent<TextPopup>();
                var text = new GameObject("Text");
                text.transform.SetParent(prefab.transform);
                EngineState.SetField(popupPrefab, "_text", text.AddComponent<TextMeshProUGUI>());
                EngineState.SetField(popupPrefab, "_animator", prefab.AddComponent<Animator>());
                // The animation event component holds the pop-up, so a call on it at the clip's
                // end reaches the pop-up.
                EngineState.SetField(prefab.AddComponent<TextPopupAnimationEvent>(), "_popup", popupPrefab);
            }
            Transform menuRoot = new GameObject("MenuRoot").transform;
            var installer = new GameObject("Installers").AddComponent<TextPopupFactoryInstaller>();
            EngineState.SetField(installer, "_textPopupPrefab", prefab.GetComponent<TextPopup>());
            EngineState.SetField(installer, "_menuRoot", menuRoot);
            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(_log);
            // The installer binds UITextPopFactory from the prefab and the menu root set on it
            // above.
            installer.InstallBindings(container);
            var factory = container.Get<UITextPopFactory>();

            factory.CreateNewPopText("+25", new Vector3(3f, 4f, 0f));
            // Single fails unless exactly one pooled pop-up is active, which must be the one just
            // created.
            TextPopup popup = factory.Objects.Single(p => p.Active);
            popup.PlayAnimation();
            FrameLoop.RunFrame();

            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal("+25", popup.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Same(menuRoot, popup.transform.parent);
            Assert.Equal(new Vector3(3f, 4f, 0f), popup.transform.position);
            // PlayAnimation has set the Popup bool on the pop-up's animator, yet the pop-up does
            // not count as finished until the clip's event is called below.
            Assert.True(popup.GetComponent<Animator>().GetBool(Animator.StringToHash("Popup")));
            Assert.False(popup.IsFinishedPlaying);

            // The clip's last frame calls its animation event.
            popup.GetComponent<TextPopupAnimationEvent>().PopupAnimationComplete();

            Assert.True(popup.IsFinishedPlaying);
            Assert.False(popup.Active);
            Assert.False(popup.gameObject.activeSelf);
            // After the release, one more pop-up is created, and the factory holds 5 objects in
            // all.
            factory.CreateNewPopText("+5", Vector3.zero);
            Assert.Equal(5, factory.Objects.Count);
            Assert.Empty(_log.Errors);
        }

        [Fact]
        public void TheXPBarFillsToTheLevelUpThenFillsTheNextLevel()
        {
            var owner = new GameObject("XPBar");
            // The owner stays inactive while its private references are set and becomes active
            // afterwards, so any code that runs on activation sees the fields already filled.
            owner.SetActive(false);
            var slider = owner.AddComponent<AE_AnimateSlider>();
            var animator = owner.AddComponent<Animator>();
            var baseBar = new GameObject("BaseBar").AddComponent<Slider>();
            var bar = new GameObject("Bar").AddComponent<Slider>();
            var levelText = new GameObject("Level").AddComponent<TextMeshProUGUI>();
            var xpText = new GameObject("XP").AddComponent<TextMeshProUGUI>();
            EngineState.SetField(slider, "_animator", animator);
            EngineState.SetField(slider, "_baseXPSlider", baseBar);
            EngineState.SetField(slider, "_xpSlider", bar);
            EngineState.SetField(slider, "_levelText", levelText);
            EngineState.SetField(slider, "_xpText", xpText);
            owner.SetActive(true);

            // Level n is complete at n * 100 XP: 50 XP at level 1 to 150 XP at level 2.
            slider.Populate("LevelUp", 1, 2, 50, 150, level => level * 100);
            // Populate shows the starting level and sets the base bar to the XP already inside
            // that level: 50 of level 1's 100 gives 0.5.
            Assert.Equal("LVL 1", levelText.text);
            Assert.Equal(0.5f, baseBar.value, 3);

            // The slider value runs from 0 to 1 across the 100 XP gained. At 0.25 the player has
            // 50 + 25 = 75 XP, shown as 75/100, with the bar at 0.75 and no level-up yet.
            slider.value = 0.25f;
            FrameLoop.RunFrame();
            Assert.Equal("75/100", xpText.text);
            Assert.Equal(0.75f, bar.value, 3);
            Assert.False(animator.GetBool(Animator.StringToHash("LevelUp")));

            // Halfway through the XP gained, level 1 is complete.
            slider.value = 0.5f;
            // At 0.5 the player reaches 100 XP, which completes level 1. The LevelUp bool is set,
            // the level text moves to 2, the base bar resets to 0 and the text restarts at 0/100.
            FrameLoop.RunFrame();
            Assert.True(animator.GetBool(Animator.StringToHash("LevelUp")));
            Assert.Equal("LVL 2", levelText.text);
            Assert.Equal(0f, baseBar.value);
            Assert.Equal("0/100", xpText.text);

            // At 1 the player has all 150 XP, which is 50 into level 2's span of 200 - 100 = 100,
            // so the text shows 50/100 and the bar sits at 0.5.
            slider.value = 1f;
            FrameLoop.RunFrame();
            Assert.Equal("50/100", xpText.text);
            Assert.Equal(0.5f, bar.value, 3);
            Assert.Empty(_log.Errors);
        }

        [Fact]
        public void ValueDrivenComponentsFollowTheirAnimatedValueEachFrame()
        {
            var number = new GameObject("Valor").AddComponent<AE_AnimateNumber>();
            number.text = number.gameObject.AddComponent<TextMeshProUGUI>();
            number.prefix = "+";
            number.startValue = 0;
            number.endValue = 15;
            var scale = new GameObject("Badge").AddComponent<AE_ScaleObject>();
            EngineState.SetField(scale, "_startScale", Vector3.one);
            EngineState.SetField(scale, "_endScale", new Vector3(3f, 3f, 1f));
            var done = new GameObject("Sequence").AddComponent<AE_SequenceDone>();
            int sequencesDone = 0;
            done.SequenceDone += () => sequencesDone++;

            // Halfway from 0 to 15 is 7.5, shown as +7; halfway from scale 1 to 3 is 2 on x and y,
            // and z stays at 1.
            number.value = 0.5f;
            scale.lerpValue = 0.5f;
            FrameLoop.RunFrame();
            Assert.Equal("+7", number.text.text);
            Assert.Equal(new Vector3(2f, 2f, 1f), scale.transform.localScale);

            number.value = 1f;
            scale.lerpValue = 1f;
            // The clip's animation event is called once, which raises SequenceDone once.
            done.SequenceOver(new AnimationEvent());
            FrameLoop.RunFrame();
            Assert.Equal("+15", number.text.text);
            Assert.Equal(new Vector3(3f, 3f, 1f), scale.transform.localScale);
            Assert.Equal(1, sequencesDone);

            // Three more frames with no new event leave the count at 1, so the handler does not
            // fire again on each frame.
            FrameLoop.RunFrames(3);
            Assert.Equal(1, sequencesDone);
        }

        [Fact]
        public void ASpawnPodFadesInThenFadesOutAsItSinks()
        {
            var podObject = new GameObject("SpawnPod");
            SpawnPod pod = podObject.AddComponent<SpawnPod>();
            SpriteRenderer sprite = podObject.AddComponent<SpriteRenderer>();
            EngineState.SetField(pod, "_spriteRenderer", sprite);
            // Both tweeners are assigned directly; the pod moves and fades through them.
            pod.PositionTweener = new Vector2Tweener();
            pod.AlphaTweener = new FloatTweener();
            bool spawned = false;
            bool despawned = false;
            pod.SpawnAnimationComplete += () => spawned = true;
            pod.DespawnAnimationComplete += instance => despawned = true;

            // The pod spawns at (2, 3) and moves along Vector2.up.
            pod.Spawn(new Vector2(2f, 3f), Vector2.up);
            // RunUntil is true only if the condition holds within its frame limit: 200 frames for
            // the fade-in, then up to 400 more for the sink and fade-out.
            Assert.True(FrameLoop.RunUntil(() => spawned, 200));
            Assert.Equal(1f, sprite.color.a, 2);

            Assert.True(FrameLoop.RunUntil(() => despawned, 400));
            Assert.Equal(0f, sprite.color.a, 2);
        }
    }
}
