/*
 * Turns kill-award signals into pooled notification lines with a score popup. Each signal,
 * including medal bonuses fired by AwardManager, is resolved to a victim name and colour and
 * queued in the EventProcessor base. When an event is ready, existing lines move down a slot, a
 * new line spawns, the confirm sound plays and the score is added. When the queue empties, the
 * score exits and every line exits and is cleared. The canvas is visible only while the local pawn
 * is spawned, which OnPlayerCreated hooks up.
 */
using NorviRio.Core;
using Neon.Core.GameEngine;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Game.Objects.Pawns.Client;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class KillManager : EventProcessor<AwardEventArgs>
    {
        #region Constants
        private static readonly Vector3 ScaledUp = Vector3.one * 1.5f;
        private static readonly Vector3 DefaultSize = Vector3.one;
        private static readonly Vector3 EndPosition = Vector3.up * 240;
        private const float TweenTime = .4F;
        private const string DescriptionFormat = "Killed ";
        /// <summary>
        /// TextMeshPro rich text: the victim's name in its colour, then "+score" in yellow, for
        /// example "Killed &lt;color=#..&gt;name&lt;/color&gt;
        /// &lt;color=#..&gt;+100&lt;/color&gt;".
        /// </summary>
        private const string KilledFormat = "Killed <color=#{0}>{1}</color> <color=#{2}>+{3}</color>";
        /// <summary>
        /// Used for every non-Kill type, including MedalBonus: the type's display string, then
        /// "+score" in yellow.
        /// </summary>
        private const string MedalFormat = "{0} <color=#{1}>+{2}</color>";
        /// <summary>
        /// Fixed delays for the base queue, whereas AwardManager takes its delays from its
        /// installer.
        /// </summary>
        private const float presentDelay = .1f;
        private const float endDelay = 2f;
        private const float startDelay = .1F;
        #endregion

        #region Fields
        /// <summary>
        /// Lines in creation order. Each line's own counter tracks its slot.
        /// </summary>
        private List<AwardKill> _killList;
        /// <summary>
        /// False until the local pawn spawns, so the canvas stays at alpha 0 until then.
        /// </summary>
        private bool _isSpawned;
        private PawnFacade _localPlayer;
        private AudioEvent _killConfirmAudio;
        private Transform _notifTransform;
        private AwardScore _awardScore;
        private CanvasGroup _notificationCanvas;
        #endregion

        #region Constructors

        public KillManager( Transform notifTransform, AwardScore awardScore, CanvasGroup notificationCanvas,
                            AudioEvent killConfirmAudio )
: base( presentDelay, endDelay, startDelay )
        {
            _killList = new List<AwardKill>();
            _notifTransform = notifTransform;
            _awardScore = awardScore;
            _notificationCanvas = notificationCanvas;
            _killConfirmAudio = killConfirmAudio;
        }

        #endregion

        #region Properties

        [Inject] private SYBEVAN.Logging.ISBMLog Logger { get; set; }
        [Inject] private IArmajetClientService ArmjetClientService { get; set; }
        [Inject] private IAudioService AudioService { get; set; }
        [Inject] private GameKillAwardSignal GameKilledAward { get; set; }
        [Inject] private MonoFactory<AwardKill> KillFactory { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private LocalPawnCreatedSignal LocalPlayerCreatedSignal { get; set; }

        #endregion


        #region Overrides

        /// <summary>
        /// Subscribes to kill awards and to local player creation. Dispose removes both.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if( GameKilledAward != null )
            {
                GameKilledAward.Event += OnGameEventKilled;
            }
            LocalPlayerCreatedSignal?.Register( OnPlayerCreated );
        }

        /// <summary>
        /// Calls OnEventQueueEmpty last, so the score exits and the remaining lines exit when the
        /// manager is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if( GameKilledAward != null )
            {
                GameKilledAward.Event -= OnGameEventKilled;
            }
            LocalPlayerCreatedSignal?.UnRegister( OnPlayerCreated );

            if( _localPlayer != null )
            {
                _localPlayer.PawnSpawned -= OnLocalPawnSpawned;
                _localPlayer.PawnDespawned -= OnLocalPawnDespawned;
            }

            for( var i = 0; i < _killList.Count; i++ )
            {
                _killList[i].ExitFinished -= OnExitFinished;
            }
            OnEventQueueEmpty();
        }

        #endregion

        #region Private API

        private void ProcessKill( AwardEventArgs awardEvent )
        {
            // The confirm sound plays for every queued award, medal bonuses included.
            AudioService.Play( _killConfirmAudio );

            var kill = KillFactory.Spawn();
            kill.Transform.SetParent( _notifTransform, false );
            // Puts the new line last in the parent's child order, after the older lines.
            kill.Transform.SetAsLastSibling();
            var alias = awardEvent.Alias;
            var description = GetAwardDisplayText( awardEvent.AwardKillType, alias, awardEvent.VictimColor, awardEvent.Score);
            kill.Init( _killList.Count, description );
            kill.ExitFinished += OnExitFinished;
            _killList.Add( kill );

            // Skips MedalBonus because AwardManager already calls Enter with the bonus before
            // firing the signal. Entering it here would count the bonus twice.
            if( awardEvent.AwardKillType != AwardKillType.MedalBonus )
            {
                _awardScore.Enter( awardEvent.Score, ScaledUp, DefaultSize, 1F, EasingTypes.CubicOut );
            }
        }

        private string GetAwardDisplayText( AwardKillType type, string victim, Color victimColor, int score )
        {
            string text;

            if( type == AwardKillType.Kill )
            {
                text = string.Format( KilledFormat, victimColor.ToHex(), victim, CustomColors.Yellow.ToHex(), score );
            }
            else
            {
                text = string.Format( MedalFormat, type.GetDisplayString(), CustomColors.Yellow.ToHex(), score );
            }
            return text;
        }

        private void RefreshVisibility()
        {
            if( _notificationCanvas != null )
            {
                _notificationCanvas.alpha = _isSpawned ? 1 : 0;
            }
        }

        #endregion

        #region Events / Coroutines

        /// <summary>
        /// Time 0 ends the score animation at once, at EndPosition and zero scale.
        /// </summary>
        protected override void KillEvents()
        {
            // End any score animations.
            _awardScore.Exit( EndPosition, Vector3.zero, 0, EasingTypes.CubicOut );
        }

        /// <summary>
        /// With MaxNotifs = 3, a line pushed by three newer kills exits on the third push. Exited
        /// lines keep counter -1 and ignore further Moves.
        /// </summary>
        public void MoveKills()
        {
            if ( _killList.Count == 0 )
                return;

            // Unlike life and health, this counter is just overladed with notifs that must be sent
            // flying offscreen. This can have multiple elements at once and will move around.
            for( var i = 0; i < _killList.Count; i++ )
            {
                _killList[i].Move();
            }
        }
        #endregion

        #region Delegate Callbacks

        /// <summary>
        /// Only the pawn passed in is hooked. Its spawn events drive _isSpawned and the canvas
        /// alpha.
        /// </summary>
        private void OnPlayerCreated( PawnFacade localPlayer )
        {
            _localPlayer = localPlayer;

            if( _localPlayer != null )
            {
                _localPlayer.PawnSpawned += OnLocalPawnSpawned;
                _localPlayer.PawnDespawned += OnLocalPawnDespawned;
            }
        }

        private void OnLocalPawnSpawned(bool isGhosted)
        {
            _isSpawned = true;
            RefreshVisibility();
        }

        private void OnLocalPawnDespawned()
        {
            _isSpawned = false;
            RefreshVisibility();
        }

        /// <summary>
        /// No more events are pending, so every remaining line exits. ExitFinished then returns
        /// each line to the pool through OnExitFinished, and the list is cleared.
        /// </summary>
        protected override void OnEventQueueEmpty()
        {
            RefreshVisibility();

            // Exit the score as well.
            if (_awardScore != null )
            {
                _awardScore.Exit( Vector3.zero, ScaledUp, TweenTime, EasingTypes.CubicOut );
            }

            // When all events are processed, then it's safe to kill old notifs since no more are
            // expected to process.
            for (int i = 0; i < _killList.Count; i++)
            {
                AwardKill kill = _killList[i];
                if (kill != null)
                {
                    kill.Exit();
                }
            }
            _killList.Clear();
        }


        /// <summary>
        /// Older lines move before the new one is added, so the new line always starts at slot 0.
        /// </summary>
        protected override void OnEventReady( AwardEventArgs gameEvent )
        {
            // Bump any existing notifications and create the new ones.
            if ( _killList.Count > 0 )
            {
                MoveKills();
            }
            ProcessKill( gameEvent );
        }

        /// <summary>
        /// While the FTUE is active, kill awards are dropped before any lookup. A victim ID equal
        /// to the local player's ID counts as suicide. When GetPlayer returns null, the name is
        /// empty and the colour is default.
        /// </summary>
        private void OnGameEventKilled( AwardKillType killType, int score, int victimID )
        {
            if( FTUEService.Instance?.IsActive == true )
            {
                return;
            }

            var victim = ArmjetClientService.GetPlayer( victimID );
            var isSuicide = _localPlayer != null && _localPlayer.PlayerID == victimID;
            var colour = victim != null
                ? UIUtilities.GetPlayerTextColor( _localPlayer, CustomColors, victim )
                : new Color();
            var awardEvent = new AwardEventArgs( killType, score, isSuicide, victim?.Name ?? string.Empty, colour );
            AddEvent( awardEvent );
        }

        /// <summary>
        /// Unhooks the line before returning it to the pool, so a reused line does not carry this
        /// handler twice.
        /// </summary>
        private void OnExitFinished( AwardKill awardKill )
        {
            if( awardKill != null )
            {
                awardKill.ExitFinished -= OnExitFinished;
                KillFactory?.Despawn( awardKill );
            }
        }

        #endregion
    }
}
