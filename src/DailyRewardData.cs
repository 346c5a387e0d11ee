/*
 * Holds the daily reward table as an asset and renders it as JSON text, with DailyToJSON joining
 * each reward's ToJSON object into an array. The Name field uses a "Type:value" form with the
 * words Coins, Gems and Car, the same type words that DailyRewardManager.Reward accepts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyRewardData : ScriptableObject
{
    [Serializable]
    public class Reward
    {
        public enum RewardType
        {
            Coin,
            Gem,
            Car
        }

        [Header("Base Settings")]
        public int m_chance;

        public int m_firstEverRewardCount;

        public int m_desirability;

        [Header("Reward")]
        public RewardType m_rewardType;

        /// <summary>
        /// The numbers given to ConditionalHide are RewardType values: 0 is Coin, 1 is Gem and 2 is
        /// Car.
        /// </summary>
        [ConditionalHide("m_rewardType", 0, true)]
        public int m_coinReward;

        [ConditionalHide("m_rewardType", 1, true)]
        public int m_gemReward;

        [SerializeField]
        [ConditionalHide("m_rewardType", 2, true)]
        private CarMakeAndModel.ShopCategory m_carReward;

        /// <summary>
        /// For example, a Gem reward of 5 with chance 10, desirability 3 and first count 2 gives
        /// {"Name":"Gems:5","Chance":10,"Desirability":3, "First":2}. First is left out when it is
        /// zero.
        /// </summary>
        public string ToJSON()
        {
            string text = "\"Name\":";
            switch (m_rewardType)
            {
                case RewardType.Coin:
                    text = text + "\"Coins:" + m_coinReward.ToString() + "\"";
                    break;
                case RewardType.Gem:
                    text = text + "\"Gems:" + m_gemReward.ToString() + "\"";
                    break;
                case RewardType.Car:
                    text = text + "\"Car:" + m_carReward.ToString() + "\"";
                    break;
            }

            text = text + ",\"Chance\":" + m_chance.ToString() + ",";
            text = text + "\"Desirability\":" + m_desirability.ToString();
            if (m_firstEverRewardCount != 0)
            {
                text = text + ", \"First\":" + m_firstEverRewardCount;
            }

            return "{" + text + "}";
        }
    }

    public List<Reward> m_rewards;

    public List<string> m_timing;

    public int m_sellGems = 2;

    public string DailyToJSON()
    {
        List<string> list = new List<string>();
        foreach (Reward reward in m_rewards)
        {
            list.Add(reward.ToJSON());
        }

        return "[" + string.Join(",", list.ToArray()) + "]";
    }
}
