/*
 * Fills a badge reward card with its sprite, name and rarity label, and drives the animator's
 * Rarity float. Awake logs an error for each missing serialized reference but does not stop, so
 * Populate can still fail later on a null text field.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxBadgeCard : SYBEVANBehaviour
    {
        [SerializeField] private Animator _animator = null;
        [SerializeField] private Image _image = null;
        [SerializeField] private TMP_Text _rarityText = null;
        [SerializeField] private TMP_Text _nameText = null;
        [SerializeField] private TMP_Text _countText = null;

        public Animator Animator => _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError("{0} is null!", nameof(_animator));
            }

            if (_image == null)
            {
                LogError("{0} is null!", nameof(_image));
            }

            if (_rarityText == null)
            {
                LogError("{0} is null!", nameof(_rarityText));
            }

            if (_nameText == null)
            {
                LogError("{0} is null!", nameof(_nameText));
            }

            if (_countText == null)
            {
                LogError("{0} is null!", nameof(_countText));
            }
        }

        /// <summary>
        /// A null sprite keeps whatever sprite the card already shows. The animator receives the
        /// rarity's integer value minus one, the same offset BountyBoxBadge uses, and the label
        /// comes from ToRarityDisplayString.
        /// </summary>
        public void Populate(Badge badge, Sprite sprite, BountyRarity rarity)
        {
            if (sprite != null)
            {
                _image.sprite = sprite;
            }

            if (_animator != null)
            {
                _animator.SetFloat(RarityParam, (int)rarity - 1);
            }

            _rarityText.text = ToRarityDisplayString(rarity);
            _nameText.text = badge.Name;
        }
        /// <summary>
        /// Maps the four known rarities to display labels. Any other value logs an error and
        /// returns an empty string, so the label goes blank.
        /// </summary>
        private string ToRarityDisplayString(BountyRarity rarity)
        {
            switch (rarity)
            {
                case BountyRarity.Common:
                    return "Common Badge";
                case BountyRarity.Rare:
                    return "Rare Badge";
                case BountyRarity.Epic:
                    return "Epic Badge";
                case BountyRarity.Legendary:
                    return "Legendary Badge";
                default:
                    LogError($"Unsupported rarity id:{rarity}");
                    return string.Empty;
            }
        }

        private static readonly int RarityParam = Animator.StringToHash("Rarity");
    }
}
