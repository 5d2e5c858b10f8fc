/*
 * Supplies the blueprint-complete context from two inspector-set serialized fields: RewardType and
 * RewardID read and write them directly, with RewardID kept in _weaponID.
 */
using SYBEVAN;
using Source.Game.UI.Menus.BountyBoxOpen;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestBlueprintCompleteContext : SYBEVANBehaviour, IBlueprintCompleteContext
    {
        [SerializeField] private BountyRewardType _rewardType;
        [SerializeField] private int _weaponID;
        
        public BountyRewardType RewardType
        {
            get => _rewardType;
            set => _rewardType = value;
        }
        
        public int RewardID
        {
            get => _weaponID;
            set => _weaponID = value;
        }
    }
}
