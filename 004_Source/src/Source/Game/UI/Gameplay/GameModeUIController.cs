/*
 * Builds the in-round mode UI once, at initialization. It reads the current mode info from the
 * client service and maps it to a GameModeType. It then instantiates either the team round-state
 * bar or the fuel-cell bar under _contentRoot, and configures the injected mode intro view with
 * the matching sounds, icon, colour, name and goal text. A missing or unsupported mode only logs
 * an error, leaving no bar and no intro set up.
 */
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.Audio;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Gameplay.CountdownTimers;
using UnityEngine;
using Source.Game.UI.RoundStateBar;
using Source.Core.ArmajetClientService;
using Source.Core.Util;

namespace Source.Game.UI.Gameplay
{
    public sealed class GameModeUIController : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Mode info captured in Initialize; it stays null if the client service, game instance or
        /// mode was unavailable at that point.
        /// </summary>
        private GameMode _mode = null;

        [SerializeField] private RoundStateBarView _tdmRoundStateBarPrefab = null;
        [SerializeField] private FFRoundStateBar _ffRoundStateBarPrefab = null;
        [SerializeField] private Transform _contentRoot = null;

        [SerializeField] private AudioEvent _ffIntroSFXAudioEvent = null;
        [SerializeField] private AudioEvent _ffIntroVOAudioEvent = null;
        [SerializeField] private AudioEvent _tdmIntroVOAudioEvent = null;
        [SerializeField] private AudioEvent _tdmIntroSFXAudioEvent = null;
        [Inject] private IArmajetClientService ArmajetClientService { get; set; } = null;
        [Inject] private CustomColors CustomColors { get; set; } = null;
        [Inject] private ModeIntroView ModeIntroView { get; set; } = null;

        [Inject] private IGameModeSpriteAtlas GameModeAtlas { get; set; } = null;


        /// <summary>
        /// Only forwards to the base Awake; all setup happens in Initialize.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            _mode = ArmajetClientService?.GameInstance?.GameMode?.ModeInfo;

            if (_mode != null)
            {
                GameModeType modeType = _mode.ToGameModeType();
                // Five mode types share the team-deathmatch layout; only FuelFrenzy gets its own
                // bar and goal text.
                switch (modeType)
                {
                    case GameModeType.Deathmatch:
                    case GameModeType.TeamDeathmatch:
                    case GameModeType.CaptureTheNuke:
                    case GameModeType.Duel:
                    case GameModeType.FTUE:
                        SetupTeamDeathmatch(_mode);
                        break;
                    case GameModeType.FuelFrenzy:
                        SetupFuelFrenzy(_mode);
                        break;
                    // Invalid, or any type not listed above, logs the type and builds nothing.
                    default: { LogError("Unsupported game mode: " + modeType); break; }
                }
            }
            else
            {
                LogError("Could not get the game mode");
            }
        }

        /// <summary>
        /// Each call instantiates a new bar, so running Initialize twice would leave two bars under
        /// _contentRoot.
        /// </summary>
        private void SetupTeamDeathmatch(GameMode modeInfo)
        {
            Instantiate(_tdmRoundStateBarPrefab, _contentRoot);
            if(ModeIntroView != null)
            {
                // The goal text embeds GoalLimit directly: a limit of 30 gives "FIRST TEAM TO 30
                // KILLS WINS". The intro view is optional and is skipped when it is not bound.
                ModeIntroView.Init(_tdmIntroSFXAudioEvent, _tdmIntroVOAudioEvent, GameModeAtlas.GetGameModeSprite(modeInfo.Asset), CustomColors.DeathmatchModeColor, modeInfo.Name, $"FIRST TEAM TO {modeInfo.GoalLimit} KILLS WINS");
            }
        }

        private void SetupFuelFrenzy(GameMode modeInfo)
        {
            Instantiate(_ffRoundStateBarPrefab, _contentRoot);
            if (ModeIntroView != null)
            {
                // Same as the team setup, but with the fuel-frenzy colour and text; for example,
                // GoalLimit 3 gives "HOLD 3 FUEL CELLS TO WIN".
                ModeIntroView.Init(_ffIntroSFXAudioEvent, _ffIntroVOAudioEvent, GameModeAtlas.GetGameModeSprite(modeInfo.Asset), CustomColors.FuelFrenzyModeColor, modeInfo.Name, $"HOLD {modeInfo.GoalLimit} FUEL CELLS TO WIN");
            }
        }
    }
}
