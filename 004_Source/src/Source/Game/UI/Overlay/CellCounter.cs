/*
 * Shows an integer count on a canvas and mirrors it into two animators. SetNumCells writes the
 * text, refreshes visibility and fires the Add and Change triggers. SetInvisible adds a separate
 * hide flag that combines with the count. SetTeamColor sorts the local player's counter above
 * others and lifts it by a serialized offset.
 */
using SYBEVAN;
using Source.Core.Util;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Overlay
{
    public sealed class CellCounter : SYBEVANBehaviour
    {
        #region Constants

        /// <summary>
        /// Parameter names are hashed once so each animator call avoids a string lookup.
        /// </summary>
        private static readonly int VisibleParam = Animator.StringToHash("Visible");
        private static readonly int AddParam = Animator.StringToHash("Add");
        private static readonly int CountParam = Animator.StringToHash("Count");
        private static readonly int ChangeParam = Animator.StringToHash("Change");

        #endregion

        #region Fields

        private bool _invisible;
        private int _cellCount;

        #endregion

        #region Serialized Fields

        [SerializeField]
        private Animator _fuelCountAnimator;

        [SerializeField]
        private Animator _effectsAnimator;

        [SerializeField]
        private CustomColors _customColors;

        [SerializeField]
        private Canvas _canvas;

        [SerializeField]
        private TMP_Text _counterText;

        [SerializeField]
        private float _ownPlayerVerticalOffset;

        #endregion

        #region Unity Methods

        protected override void Awake()
        {
            base.Awake();
        }

        #endregion

        #region Public API

        public void SetTeamColor(bool isFriendlyToLocalPlayer, bool isLocalPlayer)
        {
            // Sorting order 1 against 0 draws the local player's counter above every other counter
            // on the same sorting layer.
            _canvas.sortingOrder = isLocalPlayer ? 1 : 0;

            if (isLocalPlayer)
            {
                var position = _canvas.transform.position;
                // The offset is added to the current position, so each call with isLocalPlayer
                // true moves the canvas up again.
                position.y += _ownPlayerVerticalOffset;
                _canvas.transform.position = position;
            }
        }

        public void SetNumCells(int count)
        {
            _cellCount = count;
            _counterText.text = count.ToString();

            if (_fuelCountAnimator != null)
            {
                // RefreshVisibility reads _cellCount, so the assignment above must come first.
                RefreshVisibility();

                // Add fires for any positive count, including a drop such as 5 to 3, but not for
                // 0.
                if (count > 0)
                {
                    _fuelCountAnimator.SetTrigger(AddParam);
                }
            }

            if (_effectsAnimator != null)
            {
                _effectsAnimator.SetInteger(CountParam, count);
                _effectsAnimator.SetTrigger(ChangeParam);
            }
        }

        public void SetInvisible(bool invisible)
        {
            _invisible = invisible;
            RefreshVisibility();
        }

        private void RefreshVisibility()
        {
            // Both animators must be assigned; if either is missing, neither Visible flag is
            // written.
            if (_fuelCountAnimator != null && _effectsAnimator != null)
            {
                // For example, count 0 hides it whatever the flag, and count 3 with _invisible
                // false shows it.
                bool visible = _cellCount > 0 && !_invisible;
                _fuelCountAnimator.SetBool(VisibleParam, visible);
                _effectsAnimator.SetBool(VisibleParam, visible);
            }
        }

        #endregion
    }
}
