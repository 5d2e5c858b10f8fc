/*
 * Shows a badge sprite and drives the animator's Rarity float as rarityID minus one; for example,
 * rarityID 3 gives 2. Populate stores the rarity and applies it at once if the object is active.
 * Otherwise Awake or OnEnable applies it later.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxBadge : SYBEVANBehaviour
    {
        [SerializeField] private Animator _animator = null;
        [SerializeField] private Image _image = null;

        /// <summary>
        /// A float so IsZero can test it; zero means Populate has not run yet, and nothing is
        /// applied.
        /// </summary>
        private float _rarityID;

        public Animator Animator => _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_animator != null && !_rarityID.IsZero())
            {
                _animator.SetFloat(RarityParam, _rarityID - 1f);
            }
        }

        private void OnEnable()
        {
            if (_animator != null && !_rarityID.IsZero())
            {
                _animator.SetFloat(RarityParam, _rarityID - 1f);
            }
        }

        public void Populate(Sprite sprite, int rarityID)
        {
            _rarityID = rarityID;

            if (_image != null)
            {
                _image.sprite = sprite;
            }

            // While inactive, only the stored value is updated and OnEnable applies it.
            if (_animator != null && isActiveAndEnabled)
            {
                _animator.SetFloat(RarityParam, rarityID - 1);
            }
        }

        private static readonly int RarityParam = Animator.StringToHash("Rarity");
    }
}
