/*
 * Shows earned medals as a row of pooled widgets and turns their scores into a bonus. Each medal
 * signal is queued in the EventProcessor base and spawns its widget at once, at the end of
 * _medalList. When the base reports an event ready, the whole row shifts one slot, the front medal
 * leaves, the next medal's sounds play, and the summed medal score is shown in AwardScore and
 * fired on the kill-award signal. _medalList order and each widget's slot index must stay in step,
 * because a widget's position comes from its index at spawn time.
 */
using NorviRio.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.Tweens;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardManager : EventProcessor<AwardEventArgs>
    {
        #region Constants
        /// <summary>
        /// The score popup starts at 1.5× size and eases back to DefaultSize over AnimationTime.
        /// </summary>
        private static readonly Vector3 ScaledUp = Vector3.one * 1.5F;
        private static readonly Vector3 DefaultSize = Vector3.one;
        private const float TweenTime = .4F;
        private const float AnimationTime = .5F;
        #endregion

        #region Fields
        private Transform _transform;
        private AwardScore _awardScore;
        private MedalsAtlas _medals;
        private AudioEvent _defaultMedalAudio;
        private AwardAudio[] _awardAudio;
        /// <summary>
        /// Built in Initialize from _awardAudio. The first entry for a medal type wins.
        /// </summary>
        private Dictionary<AwardMedalType, AwardAudio> _awardAudioMap;
        /// <summary>
        /// Index 0 is the medal in the showcase slot. Each widget's MedalQueue equals its index
        /// here at spawn.
        /// </summary>
        private List<AwardMedal> _medalList;
        /// <summary>
        /// Sum of the scores of medals received since the last OnEventReady.
        /// </summary>
        private int _medalBonus;
        #endregion

        #region Constructors

        public AwardManager( Transform awardTransform, AwardScore awardScore, AudioEvent defaultMedalAudio, AwardAudio[] awardAudio, float presentDelay, float endDelay,
                            float startDelay, MedalsAtlas medals )
            : base( presentDelay, endDelay, startDelay )
        {
            _transform = awardTransform;
            _awardScore = awardScore;
            _medals = medals;
            _defaultMedalAudio = defaultMedalAudio;
            _awardAudio = awardAudio;
            _medalList = new List<AwardMedal>();
            _awardAudioMap = new Dictionary<AwardMedalType, AwardAudio>();
        }

        #endregion

        #region Public API

        public int GetMedalListCount()
        {
            return _medalList.Count;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Injected properties are filled after construction, so they can be used from Initialize
        /// onward but not in the constructor.
        /// </summary>
        [Inject] private ISBMLog _logger { get; set; }
        [Inject] private IDataService _dataService { get; set; }
        [Inject] private GameKillAwardSignal _gameKilledAward { get; set; }
        [Inject] private GameMedalSignal _gameMedalSignal { get; set; }
        [Inject] private IAudioService _audioService { get; set; }
        [Inject] private MonoFactory<AwardMedal> AwardFactory { get; set; }

        #endregion

        #region Overrides
        /// <summary>
        /// If _awardAudio is null, the map stays empty, and every medal then plays only
        /// _defaultMedalAudio and no voice line.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if( _gameMedalSignal != null )
            {
                _gameMedalSignal.Event += OnGameEventMedal;
            }

            if( _awardAudio != null )
            {
                for( var i = 0; i < _awardAudio.Length; i++ )
                {
                    var medalType = _awardAudio[i].MedalType;

                    if( !_awardAudioMap.ContainsKey( medalType ) )
                    {
                        _awardAudioMap.Add( medalType, _awardAudio[i] );
                    }
                    else
                    {
                        _logger.LogWarning( $"Duplicate medal defined in the AwardManagerInstaller: {medalType}" );
                    }
                }
            }
            else
            {
                _logger.LogError( "awardAudio not found!" );
            }
        }

        /// <summary>
        /// Unsubscribes only widgets still in the list. Widgets already despawned were unhooked in
        /// OnShiftFinished.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if( _gameMedalSignal != null )
            {
                _gameMedalSignal.Event -= OnGameEventMedal;
            }

            for( var i = 0; i < _medalList.Count; i++ )
            {
                _medalList[i].ShiftFinished -= OnShiftFinished;
            }
        }

        #endregion

        #region Private API
        /// <summary>
        /// Looks up the medal data by the enum's int value. If the data or its sprite is missing,
        /// the method logs and returns without spawning a widget.
        /// </summary>
        private void ProcessMedal( AwardEventArgs awardEvent )
        {
            var medalType = ( int )awardEvent.AwardMedalType;
            var medal = _dataService.GetMedal( medalType );

            if( medal == null )
            {
                _logger.LogError( "No Medal DataFound" );
                return;
            }

            var medalSprite = _medals.GetSprite( medal.Asset );
            if( medalSprite == null )
            {
                _logger.LogError( "No MedalSprite DataFound" );
                return;
            }

            var award = AwardFactory.Spawn();
            award.Transform.SetParent( _transform, false );
            // The widget's slot is the current list count. The third medal, for example, gets slot
            // 2, at x = 200.
            award.Initialize( medalSprite, medal.Name, _medalList.Count, awardEvent.AwardMedalType );
            award.ShiftFinished += OnShiftFinished;
            _medalList.Add( award );

            // Only a medal that lands in an empty row plays at once. Later medals play when
            // MoveMedals brings them to the front.
            if( _medalList.Count == 1 )
            {
                PlaySoundEffects( awardEvent.AwardMedalType );
            }
        }


        /// <summary>
        /// Every widget's slot drops by one, so the front widget goes to -1 and hides. It is
        /// removed from the list here but despawned only when its shift ends. For example, [A(0),
        /// B(1)] becomes A = -1 and B = 0; A is removed, and B's sounds play.
        /// </summary>
        public void MoveMedals()
        {
            if (_medalList.Count == 0)
                return;

            foreach (AwardMedal award in _medalList)
            {
                award.Move();
            }
            _medalList.RemoveAt(0);
            if (_medalList.Count > 0)
            {
                PlaySoundEffects( _medalList[0].Type );
            }
        }

        /// <summary>
        /// Widgets that finish a shift while still in the row are kept. Only those that have left,
        /// with MedalQueue -1, go back to the pool.
        /// </summary>
        private void OnShiftFinished( AwardMedal awardMedal )
        {
            if( awardMedal == null || awardMedal.MedalQueue != -1 )
                return;

            awardMedal.ShiftFinished -= OnShiftFinished;
            AwardFactory?.Despawn( awardMedal );
        }

        /// <summary>
        /// Falls back to the default medal sound when the medal type has no entry or its entry's
        /// MedalAudio is null. A voice line plays only from a mapped entry.
        /// </summary>
        private void PlaySoundEffects( AwardMedalType awardMedalType )
        {
            AudioEvent medalAudio = _defaultMedalAudio;
            AudioEvent voiceAudio = null;

            if( _awardAudioMap.ContainsKey( awardMedalType ) )
            {
                var awardAudio = _awardAudioMap[awardMedalType];

                if( awardAudio.MedalAudio != null )
                {
                    medalAudio = awardAudio.MedalAudio;
                }

                if( awardAudio.VoiceAudio != null )
                {
                    voiceAudio = awardAudio.VoiceAudio;
                }
            }

            if( medalAudio != null )
            {
                _audioService.Play( medalAudio );
            }

            if( voiceAudio != null )
            {
                _audioService.Play( voiceAudio );
            }
        }

        #endregion

        #region Events / Coroutines

        /// <summary>
        /// Hides the whole award container by deactivating the transform given by the installer.
        /// </summary>
        protected override void KillEvents()
        {
            if( _transform != null )
            {
                _transform.gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// _medalBonus covers every medal received so far. If medals worth 50 and 100 arrive before
        /// the first ready event, that event shows and fires 150, and the next ready event finds 0
        /// unless more medals have come.
        /// </summary>
        protected override void OnEventReady( AwardEventArgs awardEvent )
        {
            MoveMedals();

            if( _medalBonus > 0 )
            {
                // Victim ID is 0. KillManager turns this into a notification line but skips its
                // own score entry for MedalBonus, because the next line already adds the bonus
                // here.
                _gameKilledAward.Fire( AwardKillType.MedalBonus, _medalBonus, 0 );
                _awardScore.Enter( _medalBonus, ScaledUp, DefaultSize, AnimationTime, EasingTypes.CubicOut );
                _medalBonus = 0;
            }
        }

        /// <summary>
        /// When the queue empties, every shown medal should already have left the row through
        /// MoveMedals.
        /// </summary>
        protected override void OnEventQueueEmpty()
        {
            if( _medalList.Count != 0 )
            {
                _logger.LogWarning( "Queue should be empty" );
            }
        }

        /// <summary>
        /// While the FTUE is active, medals are dropped entirely: no bonus, no queued event and no
        /// widget.
        /// </summary>
        private void OnGameEventMedal( AwardMedalType medalType, int score )
        {
            if( FTUEService.Instance?.IsActive == true )
            {
                return;
            }

            _medalBonus += score;
            var awardEvent = new AwardEventArgs( medalType, score );
            // The event is queued first, then its widget spawns at once, so the row shows medals
            // before their events are presented.
            AddEvent( awardEvent );
            ProcessMedal( awardEvent );
        }
        #endregion
    }
}
