/*
 * Tracks the player's current mission, its progress and a per-period cap on missions played.
 * LoadData builds Mission objects from JSON and reads the cap settings, UserDataLoaded supplies
 * the played count and cap start, and TestAllDataLoaded derives the uncap time only once both have
 * arrived. Gameplay feeds progress through Smash and AssumedExtraProgress, while Progress combines
 * the stored value with either that running extra or the local car's score. Rewarded ads route
 * through SwapMission and NextMissionCapped to the PlayFab manager, which receives the caller's
 * stored callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class MissionManager : MonoBehaviour
{
    [SerializeField]
    private MissionData m_missionData;

    public int m_missionRaceCarUnlock = 25;
    float m_assumedExtraProgress;
    private float m_progress;
    int m_missionsPlayedCap;
    private int m_progressFromData;
    public int m_currentMission;
    int m_completedMission;
    public bool CompletedMissionPending;

    Action<bool> m_swapCallback;
    Action<bool> m_nextCallback;

    bool m_titleDataLoaded;
    bool m_userDataLoaded;
    string m_uncapDateFromData = string.Empty;

    List<Mission> m_missions = new List<Mission>();

    DateTime m_uncapDate = DateTime.UtcNow;

    private void Awake()
    {
        m_currentMission = 0;
    }

    /// <summary>
    /// Capped only while both hold: the uncap time is still ahead and the played count has reached
    /// the per-period maximum, which is 5 until LoadData replaces it.
    /// </summary>
    public bool IsCapped { get { return m_uncapDate > DateTime.UtcNow && m_missionsPlayedCap >= m_missionMaxPerPeriod; } }

    public void DebugForceCap()
    {
        // Pushes the uncap time one day ahead and fills the count, so IsCapped turns true and
        // CurrentMission returns null.
        m_uncapDate = DateTime.UtcNow + new TimeSpan(1, 0, 0, 0);
        m_missionsPlayedCap = m_missionMaxPerPeriod;
    }
    public float AssumedExtraProgress
    {
        get
        {
            return m_assumedExtraProgress;
        }
        set
        {
            // Decreases and resets always go through; only rises are filtered by the checks below.
            if (value <= m_assumedExtraProgress)
            {
                m_assumedExtraProgress = value;
                return;
            }

            // Don't count for failing missions
            if (CurrentMission != null && CompletedMissionPending)
            {
                return;
            }

            // Don't count progress in the shop for missions that fail on going into it
            if(Car.LocalPlayerCar != null && Car.LocalPlayerCar.InShop)
            {
                if (CurrentMission != null && CurrentMission.FailureType == MissionData.Mission.FailureType.GoIntoShop)
                {
                    return;
                }
            }

            m_assumedExtraProgress = value;
        }
    }

    public TimeSpan TimeTillUncap
    {
        get { return m_uncapDate - DateTime.UtcNow; }
    }

    public float Progress
    {
        get
        {
            if(CurrentMission == null)
            {
                return 0;
            }

            // Score missions ignore the assumed extra and add the local car's score instead;
            // stored 40 plus score 70 on an Amount of 100 is clamped to 100.
            if(CurrentMission.Key == "Score")
            {
                if(Car.LocalPlayerCar == null)
                {
                    return m_progress;
                }

                return Mathf.Min(m_progress + Car.LocalPlayerCar.Score, CurrentMission.Amount);
            }
            return Mathf.Min(m_progress + m_assumedExtraProgress, CurrentMission.Amount);
        }
        set
        {
            m_progress = value;
        }
    }

    public void Smash(string smashableType)
    {
        if(CurrentMission == null)
        {
            return;
        }

        if(CurrentMission.Key != "Smash")
        {
            return;
        }

        // An empty or missing type on the mission accepts any smashable.
        if(!string.IsNullOrEmpty(CurrentMission.m_smashableType))
        {
            if(CurrentMission.m_smashableType != smashableType)
            {
                return;
            }
        }

        // Goes through the setter, so the shop and pending-completion filters still apply.
        AssumedExtraProgress++;
    }

    int m_missionMaxPerPeriod = 5;
    string m_missionPeriod = "24:00:00";
    [SerializeField]
    string m_swapMissionPlacement = "SwapMission";
    [SerializeField]
    string m_cappedMissionNextPlacement = "NewMissions";

    public int CurrentMissionIndex { get { return m_currentMission; } set { m_currentMission = value; } }
    public int CompletedMissionIndex { set { m_completedMission = value; } }

    public Mission CurrentMission {
        get {
            // Null before the player has any XP or while capped; callers must treat null as no
            // active mission.
            if(!Bootstrap.Instance.PlayfabManager.GotAnyXP)
            {
                return null;
            }

            if (IsCapped)
            {
                return null;
            }

            // The List indexer throws if the index lies outside the loaded missions, such as
            // before LoadData has run.
            return m_missions[m_currentMission]; }
    }
    public Mission CompletedMission
    {
        get
        {
            // Unlike CurrentMission, no XP or cap check applies here.
            return m_missions[m_completedMission]; }
    }

    public bool IsAdSwapMissionAvailable {
        get
        {
            return Bootstrap.Instance.AdManager.IsRewardedAdAvailable(m_swapMissionPlacement);
        }
    }

    public bool IsAdMissionNextAvailable {
        get
        {
            return Bootstrap.Instance.AdManager.IsRewardedAdAvailable(m_cappedMissionNextPlacement);
        }
    }

    public void SwapMission(Action<bool> callback)
    {
        // Only one pending callback is kept, so a second call before the ad finishes replaces the
        // first.
        m_swapCallback = callback;
        Bootstrap.Instance.AdManager.ShowRewardedVideoAd(m_swapMissionPlacement, SwapMissionCallback);
    }

    public void NextMissionCapped(Action<bool> callback)
    {
        m_nextCallback = callback;
        Bootstrap.Instance.AdManager.ShowRewardedVideoAd(m_cappedMissionNextPlacement, NextMissionCappedCallback);
    }

    void SwapMissionCallback(bool success)
    {
        // A failed or skipped ad reports false straight away; on success the PlayFab manager gets
        // the same caller callback to finish the swap.
        if(!success)
        {
            m_swapCallback(false);
            return;
        }

        Bootstrap.Instance.PlayfabManager.SwapMission(m_swapCallback);
    }

    void NextMissionCappedCallback(bool success)
    {
        if (!success)
        {
            m_nextCallback(false);
            return;
        }

        Bootstrap.Instance.PlayfabManager.NextMissionCapped(m_nextCallback);
    }

    void TestAllDataLoaded()
    {
        // Called after each loader and acts only once title data, user data and a cap date are all
        // present, so the order in which they arrive does not matter.
        if (m_titleDataLoaded && m_userDataLoaded && m_uncapDateFromData != string.Empty)
        {
            m_uncapDate = DateTime.ParseExact(m_uncapDateFromData, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
            // Adds the hours and minutes of the period string; with "24:00:00" that is 24 hours
            // and 0 minutes, and any seconds field is never read.
            m_uncapDate = m_uncapDate.AddHours(int.Parse(m_missionPeriod.Split(':')[0]));
            m_uncapDate = m_uncapDate.AddMinutes(int.Parse(m_missionPeriod.Split(':')[1]));
        }
    }

    public void WatchedAdForNextMission()
    {
        // Lowering the played count can drop it below the maximum, which clears IsCapped; the zero
        // passes the AssumedExtraProgress setter because it is not a rise.
        m_missionsPlayedCap--;
        AssumedExtraProgress = 0;
        Progress = 0;
    }

    public void UserDataLoadedEmpty()
    {
        m_userDataLoaded = true;
        TestAllDataLoaded();
    }

    public void UserDataLoaded(string currentCap, string capDate)
    {
        // int.Parse throws here on a non-numeric count, before the loaded flag is set.
        m_missionsPlayedCap = int.Parse(currentCap);
        // The exact parse in TestAllDataLoaded expects a trailing Z, so one is appended when the
        // stored date lacks it.
        if(!capDate.EndsWith("Z"))
        {
            capDate = capDate + "Z";
        }
        m_uncapDateFromData = capDate;
        m_userDataLoaded = true;
        TestAllDataLoaded();
    }

    public void LoadData(string stringData, string maxMissionsCap, string maxTimeCap)
    {
        try
        {
            JSONObject jsonResult = new JSONObject(stringData, -2, false, false);

            // Each array entry becomes a Mission appended to m_missions, so list order is the
            // index order used by CurrentMissionIndex.
            for (int i = 0; i < jsonResult.Count; i++)
            {
                var newMission = new Mission(this, jsonResult[i]);
                m_missions.Add(newMission);
            }

            m_missionMaxPerPeriod = int.Parse(maxMissionsCap);
            m_missionPeriod = maxTimeCap;

            m_titleDataLoaded = true;
            TestAllDataLoaded();

        }
        catch (Exception ex)
        {
            // A parse failure is logged and m_titleDataLoaded stays false, so no uncap time is
            // derived; missions added before the failure remain in the list.
            Debug.LogException(ex);
        }
    }

    public class Mission
    {
        public string Tag;
        public string Key;
        public int Amount;
        private string m_localisation;
        private MissionManager m_manager;
        List<string> m_extraLocFields = new List<string>();

        public string RewardType;
        public int RewardAmount;

        public MissionData.Mission.FailureType FailureType;
        public string m_smashableType;
        public MissionData.Mission.DisplayType DisplayType;

        public Mission(MissionManager manager, JSONObject obj)
        {
            m_manager = manager;
            Tag = obj.GetField("Tag").AsString;
            Key = obj.GetField("Key").AsString;
            Amount = obj.GetField("Amount").AsInt;

            if (obj.HasField("DisplayType"))
            {
                // Enum.Parse throws on an unknown name, which ends construction and reaches the
                // catch in LoadData.
                DisplayType = (MissionData.Mission.DisplayType)System.Enum.Parse(typeof(MissionData.Mission.DisplayType), obj.GetField("DisplayType").AsString);
            }

            m_localisation = obj.GetField("Localisation").AsString;
            // From here on the field holds the localised template rather than its key.
            m_localisation = I2.Loc.ScriptLocalization.Get(m_localisation);

            foreach (var key in obj.keys)
            {
                if(obj[key].IsString)
                {
                    if(m_localisation.Contains("[" + key + "]"))
                    {
                        // Each [Key] token naming a string field becomes a format slot from {2}
                        // up, since {0} and {1} are the amount and the remaining count;
                        // [SmashableType] becomes {2}, and its text is looked up under
                        // "MissionSmashableType/" plus the field's value.
                        m_localisation = m_localisation.Replace("[" + key + "]", "{" + (m_extraLocFields.Count + 2).ToString() + "}");
                        m_extraLocFields.Add(I2.Loc.ScriptLocalization.Get("Mission" + key + "/" + obj[key].AsString));
                    }

                    // SmashableType is stored whether or not the template mentions it, because
                    // Smash filters on it.
                    if (key == "SmashableType")
                    {
                        m_smashableType = obj[key].AsString;
                    }
                }
            }

            RewardType = obj.GetField("RewardType").AsString;
            RewardAmount = obj.GetField("RewardAmount").AsInt;

            FailureType = MissionData.Mission.FailureType.None;
            // Only ShootWeapon and GoIntoShop are recognised; any other Fail value leaves None.
            if (obj.HasField("Fail"))
            {
                if (obj["Fail"].AsString == "ShootWeapon")
                {
                    FailureType = MissionData.Mission.FailureType.ShootWeapon;
                }
                else if (obj["Fail"].AsString == "GoIntoShop")
                {
                    FailureType = MissionData.Mission.FailureType.GoIntoShop;
                }
            }
        }

        public string Localisation
        {
            get
            {
                float progress = 0f;
                // Only the current mission shows live progress; the completed one shows zero
                // remaining and any other mission shows its full amount.
                if(this == m_manager.CurrentMission)
                {
                    progress = m_manager.Progress;
                }
                else if(this == m_manager.CompletedMission)
                {
                    progress = Amount;
                }
                else
                {
                    progress = 0;
                }

                // The n0 format gives a whole number with group separators, so Amount 1500 and
                // progress 400 show as 1,100 under an English culture.
                string progressString = string.Format("{0:n0}", (Amount - progress));
                string amountString = string.Format("{0:n0}", Amount);

                // The template can hold at most three extra slots; a mission with more displays as
                // an empty string.
                switch(m_extraLocFields.Count)
                {
                    case 0:
                        return string.Format(m_localisation, amountString, progressString);
                    case 1:
                        return string.Format(m_localisation, amountString, progressString, m_extraLocFields[0]);
                    case 2:
                        return string.Format(m_localisation, amountString, progressString, m_extraLocFields[0], m_extraLocFields[1]);
                    case 3:
                        return string.Format(m_localisation, amountString, progressString, m_extraLocFields[0], m_extraLocFields[1], m_extraLocFields[2]);
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
