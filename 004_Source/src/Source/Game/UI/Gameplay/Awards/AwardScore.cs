/*
 * Floating score counter for awards. Enter adds to a running target and tweens the shown integer
 * from its current value to that target, and Tick advances the tween each frame and writes the
 * text. The text is enabled only while the element is shown and the gameplay UI state is Spawned.
 * Hiding resets both totals, so the next Enter counts up from zero.
 */
using System;
using SYBEVAN.Utility;
using Source.Core.Tweens;
using TMPro;
using UnityEngine;
using SYBEVAN.DependencyInjection;


namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardScore : AnimateUIElement, IDisposable
    {
        #region Constants
        private const int BaseStartPosition = 240;
        #endregion

        #region Fields
        private ITween<int> _scoreTweener;
        /// <summary>
        /// Value currently shown, which can be partway through a tween.
        /// </summary>
        private int _currentScore;
        /// <summary>
        /// Running total of every Enter since the last hide.
        /// </summary>
        private int _targetScore;
        private GameplayUIState _state;
        [SerializeField] private TextMeshProUGUI _text;
        #endregion

        #region Properties
        [Inject] private ITween<int> ScoreTweener { get { return _scoreTweener; } set { _scoreTweener = value; } }
        [Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }

        #endregion

        #region Unity Callbacks
        /// <summary>
        /// Registers for gameplay UI state changes. Dispose must undo this registration.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _startingPosition = Vector3.up * BaseStartPosition;

            if( _scoreTweener == null )
            {
                LogError( "Unable to find score tweener!" );
            }

            if (_text == null)
            {
                LogError("Score text not found! GameObject: {0}" , name );
            }

            this.GameplayUIStateChangeSignal.Register( OnGameplayUIStateChanged );
        }

        public void Dispose()
        {
            this.GameplayUIStateChangeSignal.UnRegister( OnGameplayUIStateChanged );
        }

        #endregion

        #region Overrides

        public override void Tick()
        {
            base.Tick();

            // Text updates only while the tween is Processing. Afterwards it keeps the last value
            // written.
            if( _scoreTweener != null && _scoreTweener.State == TweenState.Processing )
            {
                _scoreTweener.Update( false );
                _currentScore = _scoreTweener.Value;
                _text.text = _scoreTweener.Value.GetIntStringFromLUT();
            }
        }

        /// <summary>
        /// Hiding zeroes both totals, so the next score begins at 0 rather than at the old total.
        /// </summary>
        protected override void Activate( bool show = true )
        {
            base.Activate( show );
            RefreshText();

            if (!show)
            {
                _currentScore = 0;
                _targetScore = 0;
            }
        }

        #endregion

        #region Public API
        /// <summary>
        /// The time argument sets only the count-up length, while the scale always takes 1 with
        /// CubicOut. After Enter(100), a second Enter(50) raises the target to 150 and tweens from
        /// the current value, such as 100, up to 150.
        /// </summary>
        public void Enter( int targetScore, Vector3 startScale, Vector3 endScale, float time = 1, EasingTypes type = EasingTypes.CubicOut )
        {
            _targetScore += targetScore;
            _canvasGroup.alpha = 1;
            Activate();
            Scale( startScale, endScale, 1, EasingTypes.CubicOut );
            _scoreTweener.Start( _currentScore, _targetScore, EasingTypes.LinearIn, time );
            // The text is blank until the next Tick writes a tweened value.
            _text.text = string.Empty;
        }

        #endregion

        #region Private API

        private void RefreshText()
        {
            // Both conditions are needed. A state signal can arrive while the element is hidden,
            // and the element can be shown while the state is not Spawned.
            _text.enabled = _show && _state == GameplayUIState.Spawned;
        }

        private void OnGameplayUIStateChanged( GameplayUIState state )
        {
            _state = state;
            RefreshText();
        }
        #endregion

    }
}
