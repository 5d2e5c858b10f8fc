/*
 * Pooled medal widget that sits at a horizontal slot in the award row. Initialize places it at
 * slot × 100 on a fixed y. Each Move shifts its target one slot left, sets the animator trigger
 * for the new slot, and runs a lerp coroutine that raises ShiftFinished once the widget is within
 * 3 units of the target.
 */
using NorviRio.Core;
using System.Collections;
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYBEVAN.DependencyInjection.Factories;


namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardMedal : MonoPoolable
    {
        #region Delegates
        public delegate void ShiftFinishedHandler( AwardMedal awardMedal );
        #endregion

        #region Events
        public event ShiftFinishedHandler ShiftFinished;
        #endregion

        #region Constants

        /// <summary>
        /// Animator parameter IDs are hashed once and shared by all widgets.
        /// </summary>
        private static readonly int ShowcaseParam = Animator.StringToHash( "Showcase" );
        private static readonly int MoveParam = Animator.StringToHash( "Move" );
        private static readonly int HideParam = Animator.StringToHash( "Hide" );
        private const float MedalHorizontalOffset = 100;
        private const float MedalY = -85.6F;

        #endregion

        #region Fields

        [SerializeField] private Image _medal;
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private CustomColors _customColours;
        /// <summary>
        /// Slot index: 0 is the showcase slot and -1 means the widget has left the row.
        /// </summary>
        private int _medalQueue;
        private Animator _animator;
        private RectTransform _rect;
        private Vector2 _targetPos;
        /// <summary>
        /// Keeps a single ShiftRoutine running. A Move made during a shift only moves the target
        /// further.
        /// </summary>
        private bool _inShiftRoutine;

        #endregion

        #region Properties

        public int MedalQueue => _medalQueue;
        public AwardMedalType Type { get; private set; }


        #endregion

        #region Unity Callbacks

        protected override void Awake()
        {
            base.Awake();
            _animator = GetComponent<Animator>();
            _rect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Clears the flag so a reused widget can start shifting again. A stale true would block
        /// every later ShiftRoutine.
        /// </summary>
        public override void Release()
        {
            base.Release();
            _inShiftRoutine = false;
        }

        #endregion

        #region Public API

        /// <summary>
        /// At slot 2 the widget starts at (200, -85.6). The target equals the start, so nothing
        /// moves until Move, and only slot 0 gets the Showcase trigger here.
        /// </summary>
        public void Initialize( Sprite medal, string title, int medalQueue, AwardMedalType type )
        {
            _medalQueue = medalQueue;

            _medal.sprite = medal;
            _title.text = title;

            _rect.anchoredPosition = new Vector2(medalQueue * MedalHorizontalOffset, MedalY);
            _targetPos = _rect.anchoredPosition;
            Type = type;

            if( medalQueue == 0)
            {
                _animator.SetTrigger( ShowcaseParam );
            }
        }


        /// <summary>
        /// Each frame covers 10% of the remaining distance and stops within 3 units, without
        /// snapping. From 100 units away it takes about 34 frames (0.9^34 × 100 ≈ 2.8).
        /// </summary>
        private IEnumerator ShiftRoutine()
        {
            _inShiftRoutine = true;

            while( Vector2.Distance( _rect.anchoredPosition, _targetPos ) > 3F )
            {
                _rect.anchoredPosition = Vector2.Lerp( _rect.anchoredPosition, _targetPos, .1F );
                yield return null;
            }

            _inShiftRoutine = false;
            ShiftFinished?.Invoke( this );
        }

        /// <summary>
        /// Slot 1 becomes 0 and gets Showcase, and slot 0 becomes -1 and gets Hide. The target
        /// moves 100 units left on each call.
        /// </summary>
        public void Move()
        {
            _medalQueue--;
            _targetPos -= new Vector2( MedalHorizontalOffset, 0 );

            switch( _medalQueue )
            {
                case -1:
                    _animator.SetTrigger( HideParam );
                    break;
                case 0:
                    _animator.SetTrigger( ShowcaseParam );
                    break;
                default:
                    _animator.SetTrigger( MoveParam );
                    break;
            }

            // While the widget is inactive, no coroutine starts, so this Move never raises
            // ShiftFinished.
            if( !_inShiftRoutine && isActiveAndEnabled )
            {
                StartCoroutine( ShiftRoutine() );
            }
        }
        #endregion
    }
}
