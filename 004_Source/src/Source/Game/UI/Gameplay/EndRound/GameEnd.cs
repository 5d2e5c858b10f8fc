/*
 * Shows the end-of-round panel when the game state changes to GameOver, then hides it and fires
 * GameEndCompletedSignal. Initialize subscribes to the game-state signal and OnDestroy
 * unsubscribes, so Initialize must run for anything to appear. On GameOver the handler reads both
 * team scores from the game-mode facade, as seen from the local player's side. It compares them to
 * pick victory, defeat or draw, and sends that result to the animator, the result label and the
 * audio service, along with the mode name and icon. CompleteAfterAnimation then waits
 * AnimationTime of real time before Complete hides the panel and fires the completion signal.
 */
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.EndRound
{
    public sealed class GameEnd : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Result labels written to _resultText; which one is used depends only on comparing the
        /// friendly and enemy scores.
        /// </summary>
        private const string Victory = "VICTORY";
        private const string Defeat = "DEFEAT";
        private const string Draw = "DRAW";

        /// <summary>
        /// Seconds of unscaled time the panel stays up before completion; at 60 frames per second
        /// that is about 180 frames.
        /// </summary>
        private const float AnimationTime = 3.0f;

        /// <summary>
        /// Animator parameter names are hashed once per type, so each SetBool or SetTrigger call
        /// passes an int instead of a string.
        /// </summary>
        private static int AlphaParam = Animator.StringToHash("Alpha");
        private static int VictoryParam = Animator.StringToHash("Victory");
        private static int DefeatParam = Animator.StringToHash("Defeat");
        private static int DrawParam = Animator.StringToHash("Draw");

        /// <summary>
        /// Root of the panel; it is activated on GameOver when the local player has a team, and
        /// deactivated in Complete.
        /// </summary>
        [SerializeField] private GameObject _endOfRound = null;
        [SerializeField] private Animator _animator = null;

        [SerializeField] private TMP_Text _friendlyScore = null;
        [SerializeField] private TMP_Text _enemyScore = null;

        [SerializeField] private TMP_Text _modeText = null;

        [SerializeField] private TMP_Text _resultText = null;

        [SerializeField] private Image _gameModeIcon = null;

        /// <summary>
        /// All six audio events are optional: each one is played only if it is assigned in the
        /// Inspector.
        /// </summary>
        [SerializeField] private AudioEvent _victoryAudio = null;
        [SerializeField] private AudioEvent _victoryVOAudio = null;
        [SerializeField] private AudioEvent _defeatAudio = null;
        [SerializeField] private AudioEvent _defeatVOAudio = null;
        [SerializeField] private AudioEvent _drawAudio = null;
        [SerializeField] private AudioEvent _drawVOAudio = null;

        /// <summary>
        /// Each injected property is null-checked before use in Initialize, OnDestroy or
        /// OnGameStateChanged.
        /// </summary>
        [Inject] private Source.Core.ArmajetClientService.GameStateChangedSignal GameStateChangedSignal { get; set; } = null;
        [Inject] private GameEndCompletedSignal GameEndCompletedSignal { get; set; } = null;
        [Inject] private Source.Game.Objects.GameMode.GameModeFacade GameModeFacade { get; set; } = null;
        [Inject] private Source.Core.ArmajetClientService.IArmajetClientService ArmajetClientService { get; set; } = null;
        [Inject] private IAudioService AudioService { get; set; } = null;
        [Inject] private IGameModeSpriteAtlas GameModeAtlas { get; set; } = null;
        [Inject] private Source.Core.WebServices.IDataService DataService { get; set; } = null;


        /// <summary>
        /// Subscribes to game-state changes; without this call the panel never shows and this
        /// component never fires the completion signal.
        /// </summary>
        public void Initialize()
        {
            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event += OnGameStateChanged;
            }
        }
        /// <summary>
        /// Removes the handler so the signal no longer calls into a destroyed component.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (GameStateChangedSignal != null)
            {
                GameStateChangedSignal.Event -= OnGameStateChanged;
            }
        }

        private void OnGameStateChanged(GameState state)
        {

            // If any required reference is missing, the handler ignores every state, including
            // GameOver, so neither the panel nor GameEndCompletedSignal follows. _modeText and
            // _gameModeIcon are optional and are checked later.
            if (GameModeFacade == null ||
                   _endOfRound == null ||
                   _animator == null ||
                   _resultText == null ||
                   AudioService == null ||
                   _friendlyScore == null ||
                   _enemyScore == null ||
                   ArmajetClientService == null)
            {
                return;
            }

            // Other states are ignored. Each GameOver event starts its own coroutine, so repeated
            // GameOver events each lead to their own Complete call.
            if (state == GameState.GameOver)
            {
                BasePlayerController localPlayerController = ArmajetClientService.LocalPlayer;
                if (localPlayerController != null && localPlayerController.Team != GameTeam.None)
                {
                    // Scores are mapped from the local player's side: Team1 reads TeamOneScore as
                    // friendly, every other team reads TeamTwoScore.
                    bool isTeamOne = localPlayerController.CompareTeam(GameTeam.Team1);
                    
                    int friendlyScore = isTeamOne ? GameModeFacade.TeamOneScore : GameModeFacade.TeamTwoScore;
                    int enemyScore = isTeamOne ? GameModeFacade.TeamTwoScore : GameModeFacade.TeamOneScore;

                    // Scores are turned into text through the lookup-table helper rather than
                    // int.ToString.
                    _friendlyScore.text = SYBEVAN.Utility.LUTUtility.GetIntStringFromLUT(friendlyScore);
                    _enemyScore.text = SYBEVAN.Utility.LUTUtility.GetIntStringFromLUT(enemyScore);

                    _endOfRound.SetActive(true);
                    // Alpha tells the animator whether the local player is on Team1, separately
                    // from the result trigger set below.
                    _animator.SetBool(AlphaParam, isTeamOne);

                    // Example: a local player on Team2 with TeamOneScore 5 and TeamTwoScore 7 gets
                    // friendly 7 and enemy 5, so the victory branch runs with Alpha false.
                    if (friendlyScore == enemyScore) // draw
                    {
                        _animator.SetTrigger(DrawParam);
                        _resultText.text = Draw;

                        if (_drawAudio != null)
                        {
                            // Music and voice-over are separate events, and both are started in
                            // the same frame.
                            AudioService.Play(_drawAudio, null, false);
                        }
                        if (_drawVOAudio != null)
                        {
                            AudioService.Play(_drawVOAudio, null, false);
                        }
                    }
                    else if (friendlyScore > enemyScore) // victory
                    {
                        _animator.SetTrigger(VictoryParam);
                        _resultText.text = Victory;

                        if (_victoryAudio != null)
                        {
                            AudioService.Play(_victoryAudio, null, false);
                        }
                        if (_victoryVOAudio != null)
                        {
                            AudioService.Play(_victoryVOAudio, null, false);
                        }
                    }
                    else // defeat
                    {
                        _animator.SetTrigger(DefeatParam);
                        _resultText.text = Defeat;

                        if (_defeatAudio != null)
                        {
                            AudioService.Play(_defeatAudio, null, false);
                        }
                        if (_defeatVOAudio != null)
                        {
                            AudioService.Play(_defeatVOAudio, null, false);
                        }
                    }
                }
                else
                {
                    // Completion fires here at once, so the delayed completion below is skipped.
                    Complete();
                    return;
                }
                // The null-conditional chain gives null when the game instance, its mode or its
                // info is missing; the mode text and icon then keep whatever they showed before.
                Source.Core.WebServices.Data.GameMode modeInfo = ArmajetClientService?.GameInstance?.GameMode?.ModeInfo;

                // While the FTUE is active, show the FTUE game mode.
                if (FTUEService.Instance?.IsActive == true)
                {
                    modeInfo = DataService.GetGameMode(2);
                }

                if (modeInfo != null)
                {
                    if (_modeText != null)
                    {
                        _modeText.text = modeInfo.Name;
                    }

                    if (_gameModeIcon != null)
                    {
                        _gameModeIcon.sprite = GameModeAtlas.GetGameModeSprite(modeInfo.Asset);
                    }
                }
                // Runs on every GameOver path that shows the panel, so completion follows after AnimationTime.
                StartCoroutine(CompleteAfterAnimation());
            }
        }

        /// <summary>
        /// Counts Time.unscaledDeltaTime, so the delay runs at real-time speed even when
        /// Time.timeScale is zero or slowed; it yields once per frame and calls Complete once the
        /// total reaches AnimationTime.
        /// </summary>
        private System.Collections.IEnumerator CompleteAfterAnimation()
        {
            float timer = 0.0f;
            while (timer < AnimationTime)
            {
                timer += Time.unscaledDeltaTime;
                yield return null;
            }

            Complete();
        }

        /// <summary>
        /// Hides the End Of Round gameobject
        /// sends the game end complete signal if valid
        /// </summary>
        private void Complete()
        {
            // The two steps are guarded independently, so the completion signal still fires when
            // the panel reference is missing.
            if (_endOfRound != null)
            {
                _endOfRound.SetActive(false);
            }

            if (GameEndCompletedSignal != null)
            {
                GameEndCompletedSignal.Fire();
            }
        }
    }
}
