/*
 * Drives the end-of-round bounty panel. Populate chooses the button label from the round outcome,
 * spawns one bounty box from a prefab under a locator, and passes the bounty rarity to that box's
 * animator as a float. Button clicks reach listeners through parameterless events. The box's
 * animator is exposed so a parent view can place it in its own animation sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityUIPressedButton = UnityEngine.UI.PressedButton;
using TMPro;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class BountyRewardsView : MonoBehaviour
    {
        private const string CollectText = "Collect";
        private const string ContinueText = "Continue";
        /// <summary>
        /// Hashed once, so SetFloat can use the int overload instead of hashing the string on every
        /// call.
        /// </summary>
        private static readonly int RarityParam = Animator.StringToHash("Rarity");

        [SerializeField]
        private Animator _bountyPrefab;
        [SerializeField]
        private TMP_Text _rarityText;
        [SerializeField]
        private TMP_Text _collectButtonText;
        [SerializeField]
        private UnityUIPressedButton _collectButton;
        [SerializeField]
        private UnityUIPressedButton _purchaseButton;
        [SerializeField]
        private UnityUIPressedButton _skipButton;
        [SerializeField]
        private Transform _bountyLocator;

        /// <summary>
        /// Created by the first Populate that has both a prefab and a locator set, then reused on
        /// later calls.
        /// </summary>
        private Animator _bountyBoxAnimator;

        public Animator Animator { get { return _bountyBoxAnimator; } }

        public delegate void BountyRewardsHandler();

        public event BountyRewardsHandler BountyCollected;
        public event BountyRewardsHandler BountyPurchaseRequested;
        public event BountyRewardsHandler BountySkipped;

        /// <summary>
        /// Adds click listeners to the buttons that are assigned, skipping any that are missing. It
        /// also clears the rarity label.
        /// </summary>
        private void Awake()
        {
            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnBountyCollected);
            }

            if (_purchaseButton != null)
            {
                _purchaseButton.onClick.AddListener(OnBountyCollected);
            }

            if (_skipButton != null)
            {
                _skipButton.onClick.AddListener(OnBountyCollected);
            }

            if (_rarityText != null)
            {
                _rarityText.text = string.Empty;
            }
        }

        /// <summary>
        /// Requires _collectButtonText to be assigned. The label reads Collect only when the round
        /// was won and the bounty killed; every other combination reads Continue.
        /// </summary>
        public void Populate(bool wonRound, bool killedBounty, BountyRarity rarity)
        {
            if (wonRound && killedBounty) 
            {
                _collectButtonText.text = CollectText;
            }
            else 
            {
                _collectButtonText.text = ContinueText;
            }

            // Instantiating only when no box exists yet keeps repeated Populate calls from
            // stacking boxes under the locator.
            if ((_bountyBoxAnimator == null) && (_bountyPrefab != null) && (_bountyLocator != null))
            {
                _bountyBoxAnimator = Instantiate(_bountyPrefab, _bountyLocator);
            }

            if (_bountyBoxAnimator != null)
            {
                // The enum value is shifted down by one. For example, 1 becomes 0 and 2 becomes 1,
                // while the enum default 0 becomes -1.
                _bountyBoxAnimator.SetFloat(RarityParam, (int)rarity - 1);
            }
        }

        private void OnBountyCollected()
        {
            // The delegate is copied to a local before the null check, so the last subscriber
            // leaving between the check and the call cannot cause a null invocation.
            BountyRewardsHandler evt = BountyCollected;
            if (evt != null) 
            {
                evt();
            }
        }

        private void OnBountyPurchaseRequested()
        {
            BountyRewardsHandler evt = BountyPurchaseRequested;
            if (evt != null) 
            {
                evt();
            }
        }

        private void OnBountySkipped()
        {
            BountyRewardsHandler evt = BountySkipped;
            if (evt != null) 
            {
                evt();
            }
        }
    }
}
