/*
 * Supplies last-season reward data, edited in the inspector, as an ISeasonContext for UI tests.
 * Unity serializes the nested test classes. Each read of LastSeasonData converts them into a new
 * PendingRewardPayload with a new Reward array, and the setter ignores assigned values.
 */
using Source.Game.UI.Menus.Leaderboard;
using System.Linq;
using UnityEngine;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Leaderboard;
using System;

namespace Source.Test.UI
{
    public class TestSeasonContext : SYBEVAN.SYBEVANBehaviour, ISeasonContext
    {
        [Serializable]
        class TestPendingRewardPayload
        {
            [SerializeField] public string Type;
            [SerializeField] public int SeasonID;
            [SerializeField] public string SeasonName;
            [SerializeField] public int Valor;
            [SerializeField] public string Ranking;
            [SerializeField] public TestReward[] Rewards;
        }
        
        [Serializable]
        class TestReward
        {
            [SerializeField] public string Type;
            [SerializeField] public int ID;
            [SerializeField] public int Amount;
        }


        [SerializeField] TestPendingRewardPayload _seasonData;

        /// <summary>
        /// The setter discards assignments, so reads always reflect the inspector data.
        /// </summary>
        public PendingRewardPayload LastSeasonData { get => ConvertSeasonData(); set { } }

        PendingRewardPayload ConvertSeasonData()
        {
            // A new payload is built on every read, so edits to the returned object don't reach
            // the serialized data; each TestReward maps field by field to a Reward, and an empty
            // array gives empty Rewards.
            var returnVal = new PendingRewardPayload
            {
                Type = _seasonData.Type,
                SeasonID = _seasonData.SeasonID,
                SeasonName = _seasonData.SeasonName,
                Valor = _seasonData.Valor,
                Ranking = _seasonData.Ranking,
                Rewards = _seasonData.Rewards.Select(r => new Reward
                {
                    Type = r.Type,
                    ID = r.ID,
                    Amount = r.Amount
                }).ToArray()
            };
            return returnVal;
        }
    }
}
