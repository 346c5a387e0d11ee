/*
 * Keeps the timed events parsed from server JSON, picks the one to show, and works out prizes for
 * finished tournaments. LoadData builds EventFromServer objects, tints two materials and starts
 * the image download for CurrentEvent. Once both LoadData and GotPlayerData have run, in either
 * order, CheckFinishedEventsForPrizes asks PlayFab for the player's rank in each unrewarded
 * finished tournament. Each answer is queued in m_pendingRewards, and the head is handed to the
 * registered EventsUI either at once or when a UI registers. EventFromServer also loads full
 * leaderboards for display and turns a rank into a reward tier, keeping seen state in PlayerPrefs
 * and rewarded state in PlayFab read-only data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PlayFab;

public class TimedEventsManager : MonoBehaviour
{
    [SerializeField]
    private Material m_buttonMaterial;

    [SerializeField]
    private Material m_backingMaterial;

    private EventsUI m_eventsUI;

    private int m_testEventDisplay = -1;

    bool m_firstCheck = true;

    /// <summary>
    /// Reading this consumes it: the first read returns true and every later read returns false.
    /// </summary>
    public bool FirstCheck
    {
        get
        {
            var r = m_firstCheck;
            m_firstCheck = false;
            return r;
        }
    }

    /// <summary>
    /// The assigned value is ignored. Any set marks player data as arrived and runs the prize check
    /// if event data is already loaded.
    /// </summary>
    public bool GotPlayerData
    {
        set
        {
            m_gotPlayerData = true;
            if (m_gotData)
            {
                CheckFinishedEventsForPrizes();
            }
        }
    }

    bool m_gotPlayerData = false;
    bool m_gotData = false;

    /// <summary>
    /// A reward queued before any UI registered is shown as soon as one registers.
    /// </summary>
    public void SetUIHandler(EventsUI eventsUI)
    {
        m_eventsUI = eventsUI;

        if (PendingReward != null)
        {
            m_eventsUI.ShowPopup(PendingReward);
        }
    }

    public void RemoveUIHandler()
    {
        m_eventsUI = null;
    }

    /// <summary>
    /// Expects a JSON array of event objects, and each call appends to m_events without clearing
    /// it. An exception is logged and stops the loop. Events added before it stay, but m_gotData
    /// stays false and no prize check runs from here.
    /// </summary>
    public void LoadData(string stringData)
    {
        try
        {
            var obj = new JSONObject(stringData);
            for (int i = 0; i < obj.Count; ++i)
            {
                EventFromServer ev = new EventFromServer(obj[i]);

                m_events.Add(ev);
            }

            // set up the current event's colours and image
            if (CurrentEvent != null)
            {
                CurrentEvent.UpdateMaterial(m_buttonMaterial);
                CurrentEvent.UpdateBackingMaterial(m_backingMaterial);
                StartCoroutine(CurrentEvent.LoadImage());
            }


            // should get prizes?
            m_gotData = true;

            // Together with the GotPlayerData setter, this runs the prize check as soon as the
            // second of the two data sets arrives.
            if (m_gotPlayerData)
            {
                CheckFinishedEventsForPrizes();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }


    /// <summary>
    /// Needs Bootstrap.Instance to be set. A request goes out only for a finished tournament that
    /// meets all of these: the player has its statistic, no read-only key marks it rewarded, it is
    /// not the head of the pending queue, and no request for it is in flight. Here PendingReward is
    /// this manager's queue head, not the event's bool property.
    /// </summary>
    public void CheckFinishedEventsForPrizes()
    {
        foreach (var ev in m_events)
        {
            if (ev.IsFinished && ev.IsTournament)
            {
                   // if has the stat in playfab, and hasn't been already checked & rewarded...
                if (!Bootstrap.Instance.PlayfabManager.HasUserReadOnlyDataKey(ev.m_tournamentStat)
                     && Bootstrap.Instance.PlayfabManager.HasStatistic(ev.m_tournamentStat)
                   
                     && ev != PendingReward
                     && !m_checkingEventForPrize.Contains(ev.m_tournamentStat))
                {
                    // Marked before the request so that a repeated call made while waiting does
                    // not send a second one.
                    m_checkingEventForPrize.Add(ev.m_tournamentStat);
                    ev.GetLeaderboardForPrizeCheck(GotLBForPrizeCheck);
                }
            }
        }
    }

    /// <summary>
    /// Leaderboard keys that have a prize-check request in flight; each is removed in
    /// GotLBForPrizeCheck.
    /// </summary>
    HashSet<string> m_checkingEventForPrize = new HashSet<string>();

    /// <summary>
    /// Finished tournaments waiting for their reward popup, in arrival order; the head is
    /// PendingReward.
    /// </summary>
    List<EventFromServer> m_pendingRewards = new List<EventFromServer>();

    private void GotLBForPrizeCheck(bool success, EventFromServer eventForCheck)
    {
        // The event is queued whatever the value of success, and its in-flight mark is cleared.
        m_pendingRewards.Add(eventForCheck);
        m_checkingEventForPrize.Remove(eventForCheck.m_tournamentStat);

        // Only the first queued entry triggers a popup here. Later entries are shown by
        // SetUIHandler once RemovePendingReward brings them to the head.
        if (m_pendingRewards.Count == 1 && m_eventsUI != null)
        {
            m_eventsUI.ShowPopup(PendingReward);
        }
    }

    // servers data retrieved
    private List<EventFromServer> m_events = new List<EventFromServer>();

    /// <summary>
    /// One server event: its dates, localized text, colour and image, plus the leaderboard key and
    /// reward tiers for tournaments. The PlayFab callbacks write leaderboard state onto the
    /// instance itself, so each instance holds the result of its latest load.
    /// </summary>
    public class EventFromServer
    {
        public Texture m_texture;

        private string m_statisticShortName = string.Empty;
        public DateTime m_startDate;
        public DateTime m_endDate;

        public Color m_color;

        public Dictionary<string, string> m_localisedTitles = new Dictionary<string, string>();
        public Dictionary<string, string> m_localisedDescriptions = new Dictionary<string, string>();

        public string m_image;


        private bool m_isTournament = false;

        /// <summary>
        /// Rank is 1-based and shares -1 with the score as the not-known value until a reply
        /// includes the player.
        /// </summary>
        private int m_myPosition = -1;
        private int m_myScore = -1;

        private bool m_hasPlayerLB = false;
        /// <summary>
        /// Set on the first failed reply so that the failure callback fires once per
        /// LoadLeaderboard call and later success reports are suppressed.
        /// </summary>
        private bool m_calledLBFail = false;

        /// <summary>
        /// Number of per-tier position requests still outstanding; IsLeaderboardLoaded needs it to
        /// reach zero.
        /// </summary>
        private int m_topPlacesPending;

        private List<PlayFab.ClientModels.PlayerLeaderboardEntry> m_top10Leaderboard = new List<PlayFab.ClientModels.PlayerLeaderboardEntry>();
        public string m_tournamentStat;

        private List<PlayFab.ClientModels.PlayerLeaderboardEntry> m_my10Leaderboard = new List<PlayFab.ClientModels.PlayerLeaderboardEntry>();

        private List<Events.Event.TournamentReward> m_tournamentRewards = new List<Events.Event.TournamentReward>();

        Dictionary<string, int> m_gameChanges = new Dictionary<string, int>();

        private Events.Event.Statistic m_statisticForUI;

        private Events.Event.StatAggregation m_statAggregation;

        private bool m_hasTop10Leaderboard = false;

        public EventFromServer(JSONObject obj)
        {
            // Dates are parsed under the invariant culture and compared against DateTime.UtcNow
            // everywhere else in this class.
            m_startDate = System.DateTime.Parse(obj.GetField("startDate").AsString, CultureInfo.InvariantCulture);
            m_endDate = System.DateTime.Parse(obj.GetField("endDate").AsString, CultureInfo.InvariantCulture);
            m_localisedTitles = JSONToDictionaryString(obj.GetField("title"));
            m_localisedDescriptions = JSONToDictionaryString(obj.GetField("desc"));

            if (obj.HasField("gameChanges") && !obj["gameChanges"].IsNull)
            {
                GameChanges = JSONToDictionaryInt(obj.GetField("gameChanges"));
            }

            m_image = obj.GetField("image").AsString;
            // The colour arrives as hex without '#', so the prefix is added for ColorUtility.
            ColorUtility.TryParseHtmlString("#" + obj.GetField("color").AsString, out m_color);

            // A "tournamentStat" field marks a tournament. The key used for PlayFab calls comes
            // from "tournamentStatLB", while the short name only chooses the UI statistic.
            if (obj.HasField("tournamentStat"))
            {
                m_isTournament = true;
                m_tournamentStat = obj["tournamentStatLB"].AsString;
                m_statisticShortName = obj["tournamentStat"].AsString;
                m_statisticForUI = Events.Event.StatDeminified(m_statisticShortName);

                // A value other than "Best" or "Total", or a missing field, leaves the enum
                // default, Best.
                if (obj.HasField("statAggregation"))
                {
                    if (obj["statAggregation"].AsString == "Best")
                    {
                        m_statAggregation = Events.Event.StatAggregation.Best;
                    }
                    else if (obj["statAggregation"].AsString == "Total")
                    {
                        m_statAggregation = Events.Event.StatAggregation.Total;
                    }
                }

                var rewards = obj["tournamentRewards"];
                for (int i = 0; i < rewards.Count; ++i)
                {
                    var reward = new Events.Event.TournamentReward();
                    reward.m_topPlaces = rewards[i]["topPlaces"].AsInt;
                    if (rewards[i].HasField("coins"))
                    {
                        reward.m_coinReward = rewards[i]["coins"].AsInt;
                    }
                    if (rewards[i].HasField("gems"))
                    {
                        reward.m_gemReward = rewards[i]["gems"].AsInt;
                    }
                    if (rewards[i].HasField("car"))
                    {
                        // Undoes the quote escaping that TournamentReward.Serialize applies to the
                        // car JSON.
                        reward.m_car = new CarInstanceDefinition(rewards[i]["car"].AsString.Replace("\\\"", "\""), null);
                    }
                    if (rewards[i].HasField("item"))
                    {
                        reward.m_equipableReward = Bootstrap.Instance.InventoryManager.FindEquippableItem(rewards[i]["item"].AsString);
                    }
                    m_tournamentRewards.Add(reward);
                }
            }
        }

        // key for playfab leaderboard
        // is minified
        public string TournamentUserDataKey
        {
            get
            {
                return m_tournamentStat;
            }
        }

        public Events.Event.Statistic StatisticForUI
        {
            get
            {
                return m_statisticForUI;
            }
        }

        public string StatisticShortName
        {
            get
            {
                return m_statisticShortName;
            }
        }


        public Events.Event.StatAggregation StatisticAggregation
        {
            get
            {
                return m_statAggregation;
            }
        }

        public bool IsLeaderboardLoaded
        {
            get
            {
                // True only once the player's part, the top list and every tier's position reply
                // have all arrived.
                return m_hasPlayerLB && m_hasTop10Leaderboard 
                        && m_topPlacesPending == 0; 
            }
        }

        public List<PlayFab.ClientModels.PlayerLeaderboardEntry> Top10Leaderboard
        {
            get
            {
                return m_top10Leaderboard;
            }
        }

        public List<PlayFab.ClientModels.PlayerLeaderboardEntry> My10Leaderboard
        {
            get
            {
                return m_my10Leaderboard;
            }
        }


        public int MyLeaderboardPosition
        {
            get
            {
                // Returns -1 while any part is loading. It is also -1 after loading when the
                // player has no statistic.
                if (!IsLeaderboardLoaded)
                {
                    return -1;
                }

                return m_myPosition;
            }
        }

        public int MyLeaderboardScore
        {
            get
            {
                if (!IsLeaderboardLoaded)
                {
                    return -1;
                }

                return m_myScore;
            }
        }

        // check playfab for leaderboard data
        public void LoadLeaderboard(Action<bool> callback)
        {
            // Resets per-load state so a repeat call starts clean. The callback gets true once
            // every reply is in, or false on the first failure.
            m_calledLBFail = false;
            m_loadedCallback = callback;
            m_hasTop10Leaderboard = false;
            m_hasPlayerLB = false;

            // Without the statistic the player has no entry, so the around-player part counts as
            // loaded with rank and score -1.
            if (Bootstrap.Instance.PlayfabManager.HasStatistic(m_tournamentStat))
            {
                Bootstrap.Instance.PlayfabManager.GetLeaderboardAroundPlayer(m_tournamentStat, 10, GotLBAroundPlayer);
            }
            else
            {
                m_hasPlayerLB = true; m_myScore = -1; m_myPosition = -1;
            }


            // Requests the top list; its reply also sets the player's rank if the player appears
            // in it.
            Bootstrap.Instance.PlayfabManager.GetLeaderboardAroundPosition(m_tournamentStat, 1, GotLeaderboardTop10, 10);

            // Set after the earlier requests are sent, with one count per reward tier;
            // GotLeaderboardPosition decrements it.
            m_topPlacesPending = m_tournamentRewards.Count;

            for (int i = 0; i < m_tournamentRewards.Count; ++i)
            {
                // Each tier asks for a single entry at its m_topPlaces cutoff, so that the score
                // needed for the tier can be shown.
                Bootstrap.Instance.PlayfabManager.GetLeaderboardAroundPosition(m_tournamentStat, m_tournamentRewards[i].m_topPlaces, GotLeaderboardPosition, 1);
            }
        }

        /// <summary>
        /// Lighter path used for prize checks: one around-player entry gives the rank and score,
        /// with no top list or tier requests.
        /// </summary>
        public void GetLeaderboardForPrizeCheck(Action<bool, EventFromServer> callback)
        {
            m_cbForPrizeCheck = callback;
            Bootstrap.Instance.PlayfabManager.GetLeaderboardAroundPlayer(m_tournamentStat, 1, GetLeaderboardForPrizeCheckResult);
        }

        System.Action<bool, EventFromServer> m_cbForPrizeCheck;

        private void GetLeaderboardForPrizeCheckResult(bool success, PlayFab.ClientModels.GetLeaderboardAroundPlayerResult result)
        {
            if (success)
            {
                m_hasPlayerLB = true;
                if (result.Leaderboard != null && result.Leaderboard.Count != 0)
                {
                    // PlayFab positions are zero-based, and adding 1 gives the rank the reward
                    // tiers use, so Position 0 becomes rank 1.
                    m_myPosition = result.Leaderboard[0].Position + 1;
                    m_myScore = result.Leaderboard[0].StatValue;
                }
            }

            m_cbForPrizeCheck(success, this);
        }

        private void GotLeaderboardPosition(bool success, PlayFab.ClientModels.GetLeaderboardResult result)
        {
            // Counted down even on failure, although the failure branch does not call
            // CheckLeaderboardsAllLoaded.
            m_topPlacesPending--;

            if (!success)
            {
                if (!m_calledLBFail && m_loadedCallback != null)
                {
                    m_loadedCallback(false);
                }

                m_calledLBFail = true;
            }
            else
            {
                if (result.Leaderboard != null && result.Leaderboard.Count != 0)
                {
                    foreach (var reward in m_tournamentRewards)
                    {
                        // Matches the reply to its tier by position: a tier with m_topPlaces 3
                        // takes the entry whose zero-based Position is 2.
                        if (reward.m_topPlaces - 1 == result.Leaderboard[0].Position)
                        {
                            // have found score (they're sorted so hopefully only one will match)
                            reward.m_currentScoreForPosition = result.Leaderboard[0].StatValue;
                        }
                    }
                }

                CheckLeaderboardsAllLoaded();
            }
        }

        /// <summary>
        /// Called after each successful reply. It rescans the top list for the player, so a rank
        /// found there overrides the around-player one. It reports success once every part is in,
        /// unless a failure was already reported.
        /// </summary>
        private void CheckLeaderboardsAllLoaded()
        {
            foreach (var item in m_top10Leaderboard)
            {
                if (item.PlayFabId == Bootstrap.Instance.PlayfabManager.PlayFabID)
                {
                    m_myPosition = item.Position + 1;
                    m_myScore = item.StatValue;
                    break;
                }
            }

            if (IsLeaderboardLoaded && !m_calledLBFail && m_loadedCallback != null)
            {
                m_loadedCallback(true);
            }
        }

        private Action<bool> m_loadedCallback;

        private void GotLeaderboardTop10(bool success, PlayFab.ClientModels.GetLeaderboardResult result)
        {
            if (!success)
            {
                if (!m_calledLBFail && m_loadedCallback != null)
                {
                    m_loadedCallback(false);
                }

                m_calledLBFail = true;
            }
            else
            {
                m_hasTop10Leaderboard = true;
                m_top10Leaderboard = result.Leaderboard;

                CheckLeaderboardsAllLoaded();
            }
        }

        private void GotLBAroundPlayer(bool success, PlayFab.ClientModels.GetLeaderboardAroundPlayerResult result)
        {
            if (!success)
            {
                if (!m_calledLBFail && m_loadedCallback != null)
                {
                    m_loadedCallback(false);
                }

                m_calledLBFail = true;
            }
            else
            {
                m_hasPlayerLB = true;
                if (result.Leaderboard != null && result.Leaderboard.Count != 0)
                {
                    foreach (var item in result.Leaderboard)
                    {
                        if (item.PlayFabId == Bootstrap.Instance.PlayfabManager.PlayFabID)
                        {
                            m_myPosition = item.Position + 1;
                            m_myScore = item.StatValue;
                            break;
                        }
                    }
                }

                // Kept for display even when the player was not found in it.
                m_my10Leaderboard = result.Leaderboard;

                CheckLeaderboardsAllLoaded();
            }
        }


        public List<Events.Event.TournamentReward> TournamentRewards
        {
            get
            {
                return m_tournamentRewards;
            }
        }

        public bool IsTournament
        {
            get
            {
                return m_isTournament;
            }
        }

        private Dictionary<string, int> JSONToDictionaryInt(JSONObject obj)
        {
            Dictionary<string, int> d = new Dictionary<string, int>();
            // Values are converted with AsInt; Dictionary.Add throws on a repeated key.
            foreach (string key in obj.keys)
            {
                d.Add(key, obj.GetField(key).AsInt);
            }

            return d;
        }

        public Dictionary<string, string> JSONToDictionaryString(JSONObject obj)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string key in obj.keys)
            {
                d.Add(key, obj.GetField(key).AsString);
            }

            return d;
        }


        public Dictionary<string, int> GameChanges
        {
            set
            {
                m_gameChanges = value;
            }
        }

        public bool HasGameModification(Events.Event.GameChange.Property prop)
        {
            // Keys are enum names: Property.DailyGems looks up "DailyGems".
            return m_gameChanges.ContainsKey(prop.ToString());
        }

        public int GetGameModificationAmount(Events.Event.GameChange.Property prop)
        {
            // Throws KeyNotFoundException when the key is absent, so call HasGameModification
            // first.
            return m_gameChanges[prop.ToString()];
        }

        // after showing popup for event start/end->want to show special event on press
        private bool SeenLive
        {
            get
            {
                // Keys are built from both dates in invariant format, so two events with identical
                // start and end dates share their seen flags.
                return PlayerPrefs.HasKey("EventSeenLive_" + m_startDate.ToString(CultureInfo.InvariantCulture) + "," + m_endDate.ToString(CultureInfo.InvariantCulture));
            }
        }

        // if event is not already running when popup is first shown, won't show event again until it starts
        private bool SeenFuture
        {
            get
            {
                return PlayerPrefs.HasKey("EventSeenFuture_" + m_startDate.ToString(CultureInfo.InvariantCulture) + "," + m_endDate.ToString(CultureInfo.InvariantCulture));
            }
        }


        private bool CheckedRewarded
        {
            get
            {
                return PlayerPrefs.HasKey("EventCheckedForReward_" + m_startDate.ToString(CultureInfo.InvariantCulture) + "," + m_endDate.ToString(CultureInfo.InvariantCulture));
            }
        }

        public bool NeedsPopup
        {
            get
            {
                // decides if popup is shown to player at game start 
                if (IsActive)
                {
                    return !SeenLive;
                }
                else // future event
                {
                    // Finished events also take this branch and are judged by the future flag.
                    return !SeenFuture;
                }
            }
        }

        public int TournamentFinalRank
        {
            get
            {
                return m_myPosition;
            }
        }

        public int TournamentFinalScore
        {
            get
            {
                return m_myScore;
            }
        }

        public Events.Event.TournamentReward TournamentFinalReward
        {
            get
            {
                // Rank -1 means unset rank data, so no tier is returned.
                int myPos = TournamentFinalRank;
                // -1 is also the value when a prize check got no entry for the player.
                if (myPos == -1)
                {
                    return null;
                }
                // Takes the first tier in list order whose m_topPlaces is at or above the rank.
                // With tiers 1, 3 and 10 in that order, rank 2 gets the 3 tier and rank 11 gets
                // none, so list order decides which tier wins.
                foreach (var reward in m_tournamentRewards)
                {
                    if (reward.m_topPlaces >= myPos)
                    {
                        return reward;
                    }
                }
                return null;
            }
        }

        public Events.Event.TournamentReward RewardIfEndedNow
        {
            get
            {
                // Same tier rule as TournamentFinalReward, but it reads the loaded leaderboard and
                // returns null until IsLeaderboardLoaded.
                if (MyLeaderboardPosition == -1)
                {
                    return null; // haven't loaded
                }
                int myPos = MyLeaderboardPosition;
                foreach (var reward in m_tournamentRewards)
                {
                    if (reward.m_topPlaces >= myPos)
                    {
                        return reward;
                    }
                }
                return null;
            }
        }

        public bool PendingReward
        {
            get
            {
                // True while PlayFab read-only data has no entry under the tournament key;
                // DoSeePopup writes that entry locally.
                return !Bootstrap.Instance.PlayfabManager.HasUserReadOnlyDataKey(m_tournamentStat);
            }
        }

        public void DoSeePopup()
        {
            // An active event sets the live flag, and an upcoming event sets the future flag. A
            // finished event with no reward key gets the key written as "Rewarded", which excludes
            // it from later prize checks.
            if (IsActive)
            {
                PlayerPrefs.SetInt("EventSeenLive_" + m_startDate.ToString(CultureInfo.InvariantCulture) + "," + m_endDate.ToString(CultureInfo.InvariantCulture), 1);
            }
            else
            {
                if (IsFinished)
                {
                    if (PendingReward)
                    {
                        Bootstrap.Instance.PlayfabManager.AddReadOnlyLocal(m_tournamentStat, "Rewarded");
                    }
                }
                else
                {
                    PlayerPrefs.SetInt("EventSeenFuture_" + m_startDate.ToString(CultureInfo.InvariantCulture) + "," + m_endDate.ToString(CultureInfo.InvariantCulture), 1);
                }
            }
        }

        public string GetLocalisedTitle()
        {
            string lang = I2.Loc.LocalizationManager.CurrentLanguage;
            // Every Chinese variant falls back to English text. The dictionary indexer throws
            // KeyNotFoundException if the server sent no entry for the language.
            if (lang.StartsWith("Chinese"))
            {
                lang = "English";
            }
            return m_localisedTitles[lang];
        }

        public string GetLocalisedDescription()
        {
            string lang = I2.Loc.LocalizationManager.CurrentLanguage;
            if (lang.StartsWith("Chinese"))
            {
                lang = "English";
            }
            return m_localisedDescriptions[lang];
        }

        public IEnumerator LoadImage()
        {
            // Skips the download when the URL is empty. Otherwise it yields until WWW finishes and
            // then stores the texture.
            if (m_image != string.Empty)
            {
                // download texture
                WWW www = new WWW(m_image);
                yield return www;

                m_texture = www.texture;
            }
        }



        public bool IsActive
        {
            get
            {
                // Both ends are inclusive and in UTC, so at exactly m_endDate an event counts as
                // both active and finished.
                return m_startDate <= System.DateTime.UtcNow && m_endDate >= System.DateTime.UtcNow;
            }
        }

        public bool IsFinished
        {
            get
            {
                return m_endDate <= System.DateTime.UtcNow;
            }
        }

        public void UpdateMaterial(Material material)
        {
            material.SetColor("_ColorGradient1", m_color);
        }

        public void UpdateBackingMaterial(Material material)
        {
            material.color = m_color;
        }

        public string TimeString()
        {
            // Shows "Ended" after the end, a countdown to the start before the event begins, and
            // otherwise a countdown to the end.
            if (System.DateTime.UtcNow > m_endDate)
            {
                return I2.Loc.ScriptLocalization.Get("Ended");
            }
            else if (System.DateTime.UtcNow < m_startDate)
            {
                TimeSpan ts = m_startDate - System.DateTime.UtcNow;

                return I2.Loc.ScriptLocalization.GetFormat("Event Start Time", FormatTimeSpan(ts));
            }
            else
            {
                TimeSpan ts = m_endDate - System.DateTime.UtcNow;

                return I2.Loc.ScriptLocalization.GetFormat("Event End Time", FormatTimeSpan(ts));
            }
        }

        private string FormatTimeSpan(TimeSpan ts)
        {
            // ts.Hours is the hour part within the day, so 1 day and 5 hours uses the single-day
            // text with 1 and 5. Anything under a day prints H:MM:SS, so 5 hours, 3 minutes and 7
            // seconds gives 5:03:07.
            if (ts.Days >= 2)
            {
                return I2.Loc.ScriptLocalization.GetFormat("TimeFormatDays", ts.Days, ts.Hours, ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
            }
            else if (ts.Days == 1)
            {
                return I2.Loc.ScriptLocalization.GetFormat("TimeFormatDay", ts.Days, ts.Hours, ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
            }
            else
            {
                return string.Format("{0}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
            }
        }
    }


    public EventFromServer EventStartingIn(TimeSpan time)
    {
        foreach (var ev in m_events)
        {
            // Returns the first event in list order that starts within the span, which is not
            // necessarily the soonest one.
            if (System.DateTime.UtcNow < ev.m_startDate && (ev.m_startDate - System.DateTime.UtcNow) < time)
            {
                return ev;
            }
        }
        return null;
    }

    public EventFromServer EventRunningNow
    {
        get
        {
            foreach (var ev in m_events)
            {
                // First running event in list order, so a later event that overlaps it is never
                // returned here.
                if (ev.m_startDate <= System.DateTime.UtcNow
                    && ev.m_endDate >= System.DateTime.UtcNow)
                {
                    return ev;
                }
            }
            return null;
        }
    }

    public EventFromServer CurrentEvent
    {
        get
        {
            // A running event wins, then one starting within two days. Otherwise the result is
            // null, which EventsUI uses to hide the menu button.
            if (EventRunningNow != null)
            {
                return EventRunningNow;
            }
            if (EventStartingIn(new TimeSpan(2, 0, 0, 0)) != null)
            {
                return EventStartingIn(new TimeSpan(2, 0, 0, 0));
            }
            return null;
        }
    }

    public EventFromServer PendingReward
    {
        get
        {
            if (m_pendingRewards.Count == 0)
            {
                return null;
            }
            return m_pendingRewards[0];
        }
    }


    public void RemovePendingReward()
    {
        // Drops the head of the queue and does nothing when the queue is empty. The next entry is
        // shown when a UI handler next registers.
        if (m_pendingRewards.Count == 0)
        {
            return;
        }

        m_pendingRewards.RemoveAt(0);
    }

}
