/*
 * Holds daily reward state: the rewards offered next, the first-time rewards, the timing in
 * minutes, the sell price in gems and the UTC time when the next reward unlocks. LoadTitleData
 * must run first, because it builds the first-time rewards and the timing list that
 * EnsureInitialDate reads. LoadPlayerData then supplies the server's next rewards and unlock time,
 * or falls back to the first date stored in PlayerPrefs under DailyFirst. Rewards travel as
 * colon-separated strings that FromPlayfab turns into Reward objects. Claiming and selling are
 * passed on to the Playfab manager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class DailyRewardManager : MonoBehaviour
{
    /// <summary>
    /// One reward parsed from a type word and a value; numeric types keep an int, while DropTable
    /// and Car keep the string.
    /// </summary>
    public class Reward
    {
        public enum RewardType
        {
            Gems,
            Coins,
            DropTable,
            Car
        }

        public RewardType Type = RewardType.Coins;

        public CarInstanceDefinition m_car;

        private string m_stringValue;

        private int m_intValue;

        public int Desirability;

        public Reward(string type, string value)
        {
            SetProperties(type, value, null);
        }

        public Reward(string type, string value, string desirability)
        {
            SetProperties(type, value, desirability);
        }

        private void SetProperties(string type, string value, string desirability)
        {
            // A type word that matches none of these leaves Type at its Coins default with no
            // value set. int.Parse throws on a non-numeric value.
            if (type == "Coins")
            {
                Type = RewardType.Coins;
                m_intValue = int.Parse(value);
            }
            else if (type == "Gems")
            {
                Type = RewardType.Gems;
                m_intValue = int.Parse(value);
            }
            else if (type == "DropTable")
            {
                Type = RewardType.DropTable;
                m_stringValue = value;
            }
            else if (type == "Car")
            {
                Type = RewardType.Car;
                m_stringValue = value;
            }

            if (desirability != null)
            {
                Desirability = int.Parse(desirability);
            }
        }

        public int CoinOrGemValue
        {
            get
            {
                return m_intValue;
            }
        }

        public string DropTableReward
        {
            get
            {
                return m_stringValue;
            }
        }

        /// <summary>
        /// Only meaningful for Car rewards; Enum.Parse throws when the stored string is null or is
        /// not a ShopCategory name.
        /// </summary>
        public CarMakeAndModel.ShopCategory CarShopCategory
        {
            get
            {
                return (CarMakeAndModel.ShopCategory)Enum.Parse(typeof(CarMakeAndModel.ShopCategory), m_stringValue);
            }
        }
    }

    private DateTime m_nextRewardTime;

    private bool m_gotNextRewardTime;

    private List<Reward> m_nextRewards;

    private List<Reward> m_firstRewards;

    private List<int> m_rewardTimingMinutes;

    private int m_sellPrizeGems;

    public bool NextRewardReadyNow
    {
        get
        {
            return m_gotNextRewardTime && m_nextRewardTime < DateTime.UtcNow;
        }
    }

    /// <summary>
    /// The first-time rewards are offered until LoadPlayerData supplies a list.
    /// </summary>
    public List<Reward> NextRewards
    {
        get
        {
            if (m_nextRewards == null)
            {
                return m_firstRewards;
            }

            return m_nextRewards;
        }
    }

    public TimeSpan TimeTillNextReward
    {
        get
        {
            return m_nextRewardTime - DateTime.UtcNow;
        }
    }

    public DateTime NextRewardTime
    {
        get
        {
            return m_nextRewardTime;
        }
    }

    /// <summary>
    /// Three parts are read as hours:minutes:seconds and the seconds are dropped, so "1:30:00"
    /// gives 90. Two parts take only the first number, so "45:00" gives 45. Any other shape gives
    /// 0.
    /// </summary>
    private int DailyTimeToMinutes(string timing)
    {
        string[] parts = timing.Split(':');
        if (parts.Length == 3)
        {
            return int.Parse(parts[0]) * 60 + int.Parse(parts[1]);
        }
        else if (parts.Length == 2)
        {
            return int.Parse(parts[0]);
        }

        return 0;
    }

    public void LoadTitleData(JSONObject rewards, JSONObject timingData, string gemsSell)
    {
        m_firstRewards = new List<Reward>();
        int firstCount = 0;
        // A reward with First = n is added n times, named "Type:value:desirability" so that
        // FromPlayfab takes its three-part branch.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].HasField("First"))
            {
                firstCount += rewards[i]["First"].AsInt;
                for (int j = 0; j < rewards[i]["First"].AsInt; j++)
                {
                    m_firstRewards.Add(FromPlayfab(rewards[i].GetField("Name").AsString + ":" + rewards[i].GetField("Desirability").AsInt));
                }
            }
        }

        // The total is only checked and logged; loading goes on with whatever count was found.
        if (firstCount != 6)
        {
            Debug.LogError("Amount of first things in Daily Prize is not 6...");
        }

        m_rewardTimingMinutes = new List<int>();
        for (int k = 0; k < timingData.Count; k++)
        {
            m_rewardTimingMinutes.Add(DailyTimeToMinutes(timingData[k].AsString));
        }

        m_sellPrizeGems = int.Parse(gemsSell);
    }

    /// <summary>
    /// The body runs only once and needs LoadTitleData first for m_rewardTimingMinutes[0]. On a
    /// first launch it schedules the reward that many minutes from now and saves it as text. An
    /// unreadable saved value is replaced the same way.
    /// </summary>
    public void EnsureInitialDate()
    {
        if (!m_gotNextRewardTime)
        {
            m_gotNextRewardTime = true;
            if (!PlayerPrefs.HasKey("DailyFirst"))
            {
                m_nextRewardTime = DateTime.UtcNow + new TimeSpan(0, m_rewardTimingMinutes[0], 0);
                PlayerPrefs.SetString("DailyFirst", m_nextRewardTime.ToString());
            }
            else if (!DateTime.TryParse(PlayerPrefs.GetString("DailyFirst"), out m_nextRewardTime))
            {
                m_nextRewardTime = DateTime.UtcNow + new TimeSpan(0, m_rewardTimingMinutes[0], 0);
                PlayerPrefs.SetString("DailyFirst", m_nextRewardTime.ToString());
            }
        }
    }

    public void LoadPlayerData(string nextRewards, string nextDate)
    {
        JSONObject json = null;
        if (nextRewards != null)
        {
            json = new JSONObject(nextRewards);
        }

        LoadPlayerData(json, nextDate);
    }

    public void LoadPlayerData(JSONObject nextRewards, string nextDate)
    {
        // A null reward list keeps the current one.
        if (nextRewards != null)
        {
            m_nextRewards = new List<Reward>();
            for (int i = 0; i < nextRewards.Count; i++)
            {
                m_nextRewards.Add(FromPlayfab(nextRewards[i].AsString));
            }
        }

        if (nextDate != null)
        {
            // The server time is read as UTC in exactly this format. A Z is added when missing so
            // that both forms match, but fractional seconds do not match.
            if (!nextDate.EndsWith("Z"))
            {
                nextDate += "Z";
            }

            if (!DateTime.TryParseExact(nextDate, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out m_nextRewardTime))
            {
                Debug.LogError("Cannot convert daily prize from Playfab :/");
            }
            else
            {
                m_nextRewardTime = m_nextRewardTime.ToUniversalTime();
                m_gotNextRewardTime = true;
            }
        }
        else if (PlayerPrefs.HasKey("DailyFirst"))
        {
            EnsureInitialDate();
        }
    }

    /// <summary>
    /// Claiming and selling are handled by the Playfab manager, which reports back through the
    /// given callback.
    /// </summary>
    public void ClaimReward(Action<bool, Reward, int> callback)
    {
        Bootstrap.Instance.PlayfabManager.ClaimDailyReward(callback);
    }

    public void SellReward(Action<bool, int> callback)
    {
        Bootstrap.Instance.PlayfabManager.SellDailyReward(callback);
    }

    /// <summary>
    /// Two parts give a reward with desirability 0, as in "Coins:100"; three parts also set the
    /// desirability, as in "Gems:5:3".
    /// </summary>
    public Reward FromPlayfab(string result)
    {
        if (result.Split(':').Length == 2)
        {
            return new Reward(result.Split(':')[0], result.Split(':')[1]);
        }

        return new Reward(result.Split(':')[0], result.Split(':')[1], result.Split(':')[2]);
    }

    public int SellPrizeGems
    {
        get
        {
            return m_sellPrizeGems;
        }
    }
}
