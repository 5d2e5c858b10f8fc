/*
 * Supplies the bounty-open context from inspector-set serialized fields, so box rarity, item
 * rarity, reward type, reward ID and blueprint count come from the scene rather than from server
 * data. All of them except BlueprintsCollected can also be overwritten through their setters.
 */
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Game.UI.Menus.BountyBoxOpen;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestBountyOpenContext : MonoBehaviour, IBountyOpenContext
    {
        [SerializeField] private BountyRarity _boxRarity;
        [SerializeField] private BountyRarity _itemRarity;

        [SerializeField] private BountyRewardType _rewardType;
        [SerializeField] private int _rewardID;

        [SerializeField] private int _blueprintsCollected;
        
        public BountyRarity BoxRarity
        {
            get => _boxRarity;
            set => _boxRarity = value;
        }

        public BountyRarity ItemRarity
        {
            get => _itemRarity;
            set => _itemRarity = value;
        }

        public BountyRewardType RewardType
        {
            get => _rewardType;
            set => _rewardType = value;
        }

        public int RewardID
        {
            get => _rewardID;
            set => _rewardID = value;
        }

        public int BlueprintsCollected => _blueprintsCollected;
        
        /// <summary>
        /// Ignores both arguments and always reports success, so the inspector values stay
        /// unchanged after an inventory update.
        /// </summary>
        public bool SetBountyFromInventoryUpdate(InventoryUpdate[] updates, BountyRarity boxRarity)
        {
            return true;
        }
    }
}
