/*
 * Connects the game to PlayFab. It logs in with a custom ID generated on the device, then asks for
 * the Photon token, the combined player info, the catalog and the title data at the same time, and
 * raises the connected events only once all four replies have set their flags. Those replies fill
 * local caches (currencies, XP, statistics, car history, shop unlock rules, ad and mission
 * settings) that the rest of the game reads through properties. Changes on the server go through
 * one CloudScript wrapper that turns script errors and success:false replies into failures; the
 * caller's callback usually rides along as the request's custom data and is cast back in the
 * handler. Currency changes are pushed to listeners registered per currency ID, and failed Google
 * Play receipt checks are saved in PlayerPrefs and retried one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System.Linq;
using Constant = CrashyTownConstants;

/// <summary>
/// Handles everything related to Playfab and titles, and stores data that can be retrieved later.
/// </summary>
public class PlayfabManager : MonoBehaviour
{
    /// <summary>
    /// Listener type for currency changes. Delegates of this type are stored per currency ID in
    /// m_currencyChangedDelegates and invoked with no arguments after a balance changes, so each
    /// listener reads the new value itself.
    /// </summary>
    public delegate void UpdateCurrency();

    /// <summary>
    /// Unlock rule for one shop chest: the chest whose catalog item ID keys this rule becomes
    /// available after m_requiredAmount cars from m_requiredClass have been bought. OnCatalogInfo
    /// builds these from the items' custom data.
    /// </summary>
    private class ShopCategoryUnlockData
    {
        public CarMakeAndModel.ShopCategory m_requiredClass;
        public int m_requiredAmount;
    }

    /// <summary>
    /// Action and value for one watched doubler ad; callers of NextDoublerAdReward decide how to
    /// apply them. A config entry that has neither reward key keeps these defaults, Multiply with
    /// value 1.
    /// </summary>
    public class DoublerAdReward
    {
        public enum Action
        {
            Add,
            Multiply
        }

        public Action m_action = Action.Multiply;
        public int m_value = 1;
    }
    
    /// <summary>
    /// Ordered rewards for scores up to m_maxScore, where an m_maxScore of 0 means no upper bound.
    /// The lists keep the order of the DoublerAdConfig array, and the first list that matches is
    /// the one used.
    /// </summary>
    private class DoublerAdRewardList
    {
        public int m_maxScore;
        public List<DoublerAdReward> m_rewards = new List<DoublerAdReward>();
    }

    /// <summary>
    /// Set in the inspector. Start copies it into PlayFabSettings, and FinishedLoggingIn picks the
    /// Photon application ID from it.
    /// </summary>
    [SerializeField] 
    public string m_titleID;
    /// <summary>
    /// Photon custom authentication token, filled after login once the Photon token request
    /// succeeds; exposed as AuthToken.
    /// </summary>
    [SerializeField] 
    private string m_authToken;

    /// <summary>
    /// Catalog version sent with the catalog fetch, with purchases and with most CloudScript calls
    /// that roll or grant items.
    /// </summary>
    [SerializeField] 
    private string m_catalogVersion = "1";

    /// <summary>
    /// Minutes that must pass after the last title data reply before a resume fetches title data
    /// and news again.
    /// </summary>
    [SerializeField] 
    private float m_titleDataWaitTime;

    /// <summary>
    /// Null until the catalog reply arrives. The price lookups, the bundle lookups and
    /// TryPurchaseCurrency all iterate it, so they need the catalog first.
    /// </summary>
    private List<CatalogItem> m_catalogItems;

    /// <summary>
    /// Player level from the XPLevel statistic. AddXP raises it locally, and GetCurrency returns it
    /// for the XP currency ID.
    /// </summary>
    private int m_XPLevel;
    /// <summary>
    /// Set when the read-only data has a HasVTD key or when a receipt validation succeeds; no code
    /// here sets it back to false.
    /// </summary>
    private bool m_hasVTD;

    /// <summary>
    /// Comes from the MissionsFinished statistic and drives the unlock of the race-car chest.
    /// </summary>
    private int m_missionsFinished;

    /// <summary>
    /// Each of these four flags records one of the replies started after login (user info, Photon
    /// token, title data, catalog). CheckGotAllData waits until all four are set.
    /// </summary>
    private bool m_userAccountReceived;

    private bool m_photonReceived;

    private bool m_titleDataReceived;

    private bool m_catalogReceived;

    /// <summary>
    /// Join and migrate priority JSON, taken as-is from title data. Both stay null until title data
    /// arrives.
    /// </summary>
    private struct RoomPriority
    {
        public JSONObject join;
        public JSONObject migrate;
    }

    RoomPriority m_roomPriority = new RoomPriority();

    /// <summary>
    /// Keyed by catalog item ID and rebuilt on each catalog reply. Lookups use the names of
    /// UIGetPrice.ItemID values, so a rule only applies when the enum name matches the item ID.
    /// </summary>
    private Dictionary<string, ShopCategoryUnlockData> m_categoryUnlockData =
        new Dictionary<string, ShopCategoryUnlockData>();

    /// <summary>
    /// Doubler config from title data. m_doublerAdsWatched counts the ads watched for the current
    /// score and is the index into the selected list; the LastScore setter resets it.
    /// </summary>
    private List<DoublerAdRewardList> m_doublerAdRewardLists = new List<DoublerAdRewardList>();
    private int m_doublerAdsWatched;
    private int m_doublerScore;

    public int MissionsFinished
    {
        get { return m_missionsFinished; }
    }

    /// <summary>
    /// Local increment only. Nothing is sent to the server, so the next user-info reply replaces
    /// the count with the server's statistic.
    /// </summary>
    public void SimulateMissionFinished()
    {
        m_missionsFinished++;
    }

    /// <summary>
    /// Setting a score starts a new doubler sequence: the ad counter goes back to 0, so
    /// NextDoublerAdReward returns the first reward of the list that matches the new score.
    /// </summary>
    public int LastScore
    {
        get { return m_doublerScore; }
        set
        {
            m_doublerScore = value;
            //Reset doubler
            m_doublerAdsWatched = 0;
        }
    }

    public string CatalogVersion { get { return m_catalogVersion; } }

    public string AuthToken
    {
        get { return m_authToken; }
    }

    public bool HasVTD
    {
        get { return m_hasVTD; }
    }

    /// <summary>
    /// Every read-only user data value as a string, rebuilt on each user-info reply.
    /// AddReadOnlyLocal can overwrite entries until the next rebuild.
    /// </summary>
    private Dictionary<string, string> m_userReadOnlyDataKeys = new Dictionary<string, string>();

    /// <summary>
    /// Read from the required UseTCP title data key.
    /// </summary>
    private bool m_useTCP;

    /// <summary>
    /// Null until login succeeds; PlayFabID falls back to the stored custom ID before then.
    /// </summary>
    string m_playFabID;

    /// <summary>
    /// Read from the Admin read-only key and reset to false on each user-info reply.
    /// </summary>
    bool m_isAdmin = false;

    bool m_connected = false;

    public bool UseTCP
    {
        get { return m_useTCP; }
    }

    /// <summary>
    /// Returns the reward for the next ad, or null when no list matches the score or every reward
    /// in the list has been used. Example: with a matching list of three rewards, after two ads the
    /// third reward is returned; after three ads the result is null.
    /// </summary>
    public DoublerAdReward NextDoublerAdReward
    {
        get
        {
            DoublerAdRewardList nextAdRewardList = NextAdRewardList;
            if (nextAdRewardList == null)
            {
                return null;
            }

            if (m_doublerAdsWatched >= nextAdRewardList.m_rewards.Count)
            {
                return null;
            }

            return nextAdRewardList.m_rewards[m_doublerAdsWatched];
        }
    }

    /// <summary>
    /// Only starts the CloudScript call. The ad counter advances in the success handler, not here.
    /// </summary>
    public void WatchDoublerAd(Action<bool, int> callback)
    {
        WatchDoublerAdCloudscript(callback);
    }

    /// <summary>
    /// Walks the lists in config order and takes the first one whose m_maxScore is 0 or at least
    /// the score. Example: with lists of max 100, 500 and 0, a score of 300 picks the second and a
    /// score of 900 picks the third; without the 0 list, 900 gives null.
    /// </summary>
    DoublerAdRewardList NextAdRewardList
    {
        get
        {
            foreach (DoublerAdRewardList doublerAdRewardList in m_doublerAdRewardLists)
            {
                if (doublerAdRewardList.m_maxScore == 0 || m_doublerScore <= doublerAdRewardList.m_maxScore)
                {
                    return doublerAdRewardList;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Before login this returns the custom ID stored in PlayerPrefs, so a caller can see the
    /// custom ID before login and the PlayFab ID after it.
    /// </summary>
    public string PlayFabID
    {
        get
        {
            if (m_playFabID == null)
            {
                return PlayerPrefs.GetString("ID");
            }
            else
            {
                return m_playFabID;
            }
        }
    }

    public bool IsAdmin { get { return m_isAdmin; } }

    public bool Connected { get { return m_connected; } }

    /// <summary>
    /// Set together with m_tickerBody from the required Ticker title data key.
    /// </summary>
    bool m_haveTicker = false;
    string m_tickerBody = string.Empty;

    string m_nickname = string.Empty;

    /// <summary>
    /// Bit flags from the Flair read-only key. UpdateVipExpiryDateFromReceipt sets or clears bit 0
    /// to match IsVip.
    /// </summary>
    int m_flairBits;
    /// <summary>
    /// Set at the start of each user-info reply. UpdateVipExpiryDateFromReceipt sends a new VIP
    /// date to the server only once this is true.
    /// </summary>
    bool m_gotUserReadonlyData = false;

    public bool HaveTicker { get { return m_haveTicker; } }

    public string TickerBody { get { return m_tickerBody; } }

    public string Nickname { get { return m_nickname; } }

    public int FlairBits { get { return m_flairBits; } }

    public bool GotUserReadonlyData { get { return m_gotUserReadonlyData; } }

    /// <summary>
    /// Null until title data has been received.
    /// </summary>
    public JSONObject GetJoinPriority()
    {
        return m_roomPriority.join;
    }

    public JSONObject GetMigratePriority()
    {
        return m_roomPriority.migrate;
    }

    /// <summary>
    /// Defaults that stay in use until title data replaces them with RateMeLevel and
    /// RateMeAfterGames.
    /// </summary>
    int m_rateMeLevel = 2;
    int m_rateMeAfterGames = 3;

    /// <summary>
    /// Inclusive comparison, unlike ShowRateMeForUpgrade, which needs the level to be strictly
    /// above m_rateMeLevel.
    /// </summary>
    public bool IsAtRateMeLevel
    {
        get { return m_XPLevel >= m_rateMeLevel; }
    }

    /// <summary>
    /// Reading this property changes state. Once the level is above m_rateMeLevel, every read adds
    /// one to the RateMeGames counter in PlayerPrefs, and it returns true only when the count
    /// before that increment equals m_rateMeAfterGames. With the default of 3, the fourth such read
    /// returns true, and later reads return false as the counter keeps growing.
    /// </summary>
    public bool ShowRateMeForUpgrade
    {
        get
        {
            if (m_XPLevel > m_rateMeLevel)
            {
                int rateMeGames = PlayerPrefs.GetInt("RateMeGames", 0);
                PlayerPrefs.SetInt("RateMeGames", rateMeGames + 1);
                return rateMeGames == m_rateMeAfterGames;
            }

            return false;
        }
    }

    //0 means starter pack not shown;
    int[] m_starterPackLevels;

    /// <summary>
    /// Needs title data, because m_starterPackLevels is null until then. It takes the first entry,
    /// in array order, that is above the level at which the pack was last seen, and returns whether
    /// the player has reached that entry; it returns false when the last seen level equals the
    /// current level. Example: levels 3, 6 and 10 with last seen 3 give false at level 5, since 6
    /// is not reached, and true at level 7.
    /// </summary>
    public bool ShouldShowStarterPack
    {
        get
        {
            int playerLastShownStarterPack = PlayerPrefs.GetInt("StarterPackSeen", 0);

            if (playerLastShownStarterPack != m_XPLevel)
            {
                for (int i = 0; i < m_starterPackLevels.Length; ++i)
                {
                    if (playerLastShownStarterPack < m_starterPackLevels[i])
                    {
                        return m_XPLevel >= m_starterPackLevels[i];
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Replaced by the MaxStarterPackTime title data key.
    /// </summary>
    double m_maxStarterPackTime = 60;

    public double MaxStarterPackTime { get { return m_maxStarterPackTime; } }

    /// <summary>
    /// Raised at the end of every title data reply, including the fetches made again on resume.
    /// </summary>
    public System.Action TitleDataReceivedCallack;

    /// <summary>
    /// Receives the XP and score left in disconnect data. When nothing is subscribed, the values
    /// are held for RetriggerDCCheck.
    /// </summary>
    public System.Action<int, int> DisconnectDataReceivedCallback;

    // Use this for initialization
    void Start()
    {
        // Picks a starting team of 0, 1 or 2, because Random.Range leaves out the upper int bound;
        // the Team read-only key or a finished tutorial can replace it. The custom ID is created
        // only when PlayerPrefs has none, and every later login reuses it.
        m_team = UnityEngine.Random.Range(0, 3);
        PlayFabSettings.TitleId = m_titleID;

        if (!PlayerPrefs.HasKey("ID"))
        {
            Guid id = System.Guid.NewGuid();
            PlayerPrefs.SetString("ID", id.ToString());
        }


        TryLogin();
    }

    //Statistics

    public class Statistic
    {
        public string ID;
    }

    /// <summary>
    /// Keys into the Stats user data object. Each entry holds a max under m and a total under t,
    /// which GetMaxStatistic and GetTotalStatistic read.
    /// </summary>
    public static class Statistics
    {
        public static readonly Statistic Score = new Statistic { ID = "SCR" };
        public static readonly Statistic Time = new Statistic { ID = "TIM" };
        public static readonly Statistic Deaths = new Statistic { ID = "DTH" };
        public static readonly Statistic Distance = new Statistic { ID = "DST" };
        public static readonly Statistic TokensSpent = new Statistic { ID = "TKS" };
        public static readonly Statistic TokensCollected = new Statistic { ID = "TKC" };
        public static readonly Statistic Kills = new Statistic { ID = "KIL" };
        public static readonly Statistic Damage = new Statistic { ID = "DMG" };
        public static readonly Statistic ObjectsSmashed = new Statistic { ID = "OBJ" };
        public static readonly Statistic Repairs = new Statistic { ID = "RPR" };
        public static readonly Statistic BoughtShotgun = new Statistic { ID = "WSG" };
        public static readonly Statistic BoughtLaser = new Statistic { ID = "WLS" };
        public static readonly Statistic BoughtPeashooter = new Statistic { ID = "WPS" };
        public static readonly Statistic BoughtRockets = new Statistic { ID = "WRT" };
        public static readonly Statistic BoughtRegen1 = new Statistic { ID = "UR1" };
        public static readonly Statistic BoughtRegen2 = new Statistic { ID = "UR2" };
        public static readonly Statistic BoughtBoostTime1 = new Statistic { ID = "US1" };
        public static readonly Statistic BoughtBoostTime2 = new Statistic { ID = "US2" };
        public static readonly Statistic BoughtArmor1 = new Statistic { ID = "UA1" };
        public static readonly Statistic BoughtArmor2 = new Statistic { ID = "UA2" };
        public static readonly Statistic BoughtEagleEye1 = new Statistic { ID = "UE1" };
        public static readonly Statistic BoughtEagleEye2 = new Statistic { ID = "UE1" };
        public static readonly Statistic BoughtTimedDamage = new Statistic { ID = "UTD" };
        public static readonly Statistic BoughtTimedPoints = new Statistic { ID = "UTP" };
        public static readonly Statistic RaceLaps = new Statistic { ID = "RCL" };
        public static readonly Statistic RaceTime = new Statistic { ID = "RCT" };
    }

    /// <summary>
    /// Cars bought per shop category. It is rebuilt from Cars user data and raised by
    /// AddCarForCategory, and the category unlock checks read it.
    /// </summary>
    Dictionary<CarMakeAndModel.ShopCategory, int> m_carCategoriesPurchased = new Dictionary<CarMakeAndModel.ShopCategory, int>();

    /// <summary>
    /// Every car ID seen in Cars user data; HasFoundCar searches it one entry at a time.
    /// </summary>
    List<string> m_carHistory = new List<string>();

    /// <summary>
    /// Expects an object whose C array holds objects that map car make-and-model IDs to counts.
    /// Category totals are cleared first, then each count is added to its model's category; IDs
    /// with no known model still go into m_carHistory but count toward no category. Example: one
    /// object holding two IDs of the same category with counts 2 and 1 gives that category 3.
    /// </summary>
    void BuildCarHistory(string data)
    {
        m_carCategoriesPurchased.Clear();

        JSONObject j = new JSONObject(data);
        {
            for (int i = 0; i < j["C"].list.Count; i++)
            {
                m_carHistory.AddRange(j["C"].list[i].keys);
                for (int k = 0; k < j["C"].list[i].keys.Count; k++)
                {
                    CarMakeAndModel cmm =
                        Bootstrap.Instance.InventoryManager.m_carMakeModelList.Find(
                            j["C"].list[i].keys.ToArray()[k]);
                    if (cmm != null)
                    {
                        CarMakeAndModel.ShopCategory cat = cmm.m_shopCategory;

                        if (!m_carCategoriesPurchased.ContainsKey(cat))
                        {
                            m_carCategoriesPurchased.Add(cat, 0);
                        }

                        m_carCategoriesPurchased[cat] += j["C"].list[i][j["C"].list[i].keys[k]].AsInt;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for a category with no recorded purchase instead of throwing.
    /// </summary>
    public int BoughtFromCategory(CarMakeAndModel.ShopCategory category)
    {
        int result;
        if (!m_carCategoriesPurchased.TryGetValue(category, out result))
        {
            return 0;
        }

        return result;
    }

    /// <summary>
    /// Progress toward a chest's unlock. The race-car chest counts finished missions, other chests
    /// count cars bought from their required category, and a chest with no rule gives 0.
    /// </summary>
    public int BoughtFromCategory(UIGetPrice.ItemID itemID)
    {
        if (itemID == UIGetPrice.ItemID.CHESTCARRaceV3)
        {
            return Bootstrap.Instance.PlayfabManager.MissionsFinished;
        }

        ShopCategoryUnlockData category;
        if (!m_categoryUnlockData.TryGetValue(itemID.ToString(), out category))
        {
            return 0;
        }

        return BoughtFromCategory(category.m_requiredClass);
    }

    /// <summary>
    /// A chest with no unlock rule is always available. The race-car chest compares finished
    /// missions with the mission manager's unlock count.
    /// </summary>
    public bool HasCategoryRequirement(UIGetPrice.ItemID itemID)
    {
        if (itemID == UIGetPrice.ItemID.CHESTCARRaceV3)
        {
            return Bootstrap.Instance.PlayfabManager.MissionsFinished >=
                   Bootstrap.Instance.MissionManager.m_missionRaceCarUnlock;
        }

        ShopCategoryUnlockData category;
        if (!m_categoryUnlockData.TryGetValue(itemID.ToString(), out category))
        {
            return true;
        }

        return BoughtFromCategory(category.m_requiredClass) >= category.m_requiredAmount;
    }

    /// <summary>
    /// Required amount for the chest, or 0 when it has no rule.
    /// </summary>
    public int RequiredForCategory(UIGetPrice.ItemID itemID)
    {
        if (itemID == UIGetPrice.ItemID.CHESTCARRaceV3)
        {
            return Bootstrap.Instance.MissionManager.m_missionRaceCarUnlock;
        }

        ShopCategoryUnlockData category;
        if (!m_categoryUnlockData.TryGetValue(itemID.ToString(), out category))
        {
            return 0;
        }

        return category.m_requiredAmount;
    }

    /// <summary>
    /// Goes negative once the requirement is passed. Example: a rule of 5 with 7 cars bought gives
    /// -2.
    /// </summary>
    public int RemainingForCategory(UIGetPrice.ItemID itemID)
    {
        if (itemID == UIGetPrice.ItemID.CHESTCARRaceV3)
        {
            return Bootstrap.Instance.MissionManager.m_missionRaceCarUnlock -
                   Bootstrap.Instance.PlayfabManager.MissionsFinished;
        }

        ShopCategoryUnlockData category;
        if (!m_categoryUnlockData.TryGetValue(itemID.ToString(), out category))
        {
            return 0;
        }

        return category.m_requiredAmount - BoughtFromCategory(category.m_requiredClass);
    }

    public bool HasFoundCar(string id)
    {
        return m_carHistory.IndexOf(id) >= 0;
    }

    /// <summary>
    /// Head starts chosen for the next game, keyed by reward, with one type string per reward.
    /// GetHeadStartString sends them out and TakeCostForHeadStart charges for them.
    /// </summary>
    public Dictionary<HeadStartRewards, string> m_requestedHeadStarts = new Dictionary<HeadStartRewards, string>();

    public enum HeadStartRewards
    {
        Tokens,
        Weapon,
        Shield
    }

    /// <summary>
    /// Keeps a requested shield through the clear, but its type string becomes empty.
    /// </summary>
    public void ClearHeadStartRewardsExceptShield()
    {
        bool haveShield = m_requestedHeadStarts.ContainsKey(HeadStartRewards.Shield);

        m_requestedHeadStarts.Clear();

        if (haveShield)
        {
            m_requestedHeadStarts.Add(HeadStartRewards.Shield, string.Empty);
        }
    }

    public int HeadStartsRequested
    {
        get { return m_requestedHeadStarts.Count; }
    }

    public void ClearHeadStartRewards()
    {
        m_requestedHeadStarts.Clear();
    }

    /// <summary>
    /// Adding a reward that is already requested replaces its type, so each reward appears at most
    /// once.
    /// </summary>
    public void AddHeadStartReward(HeadStartRewards reward, string type)
    {
        if (m_requestedHeadStarts.ContainsKey(reward))
        {
            m_requestedHeadStarts[reward] = type;
        }
        else
        {
            m_requestedHeadStarts.Add(reward, type);
        }
    }

    /// <summary>
    /// Head-start price info built from the StartGamePurchaseMainMenu title data.
    /// </summary>
    public class PurchaseInfoMainMenu
    {
        public int m_cost;
        public string m_placement;
        public int m_maxAdsPerDay;
    }

    private Dictionary<HeadStartRewards, PurchaseInfoMainMenu>
        m_purchaseInfoMainMenu = new Dictionary<HeadStartRewards, PurchaseInfoMainMenu>();


    /// <summary>
    /// A reward with no entry in the title data costs 0.
    /// </summary>
    public int PriceForHeadstart(HeadStartRewards reward)
    {
        if (!m_purchaseInfoMainMenu.ContainsKey(reward))
        {
            return 0;
        }

        return m_purchaseInfoMainMenu[reward].m_cost;
    }

    /// <summary>
    /// Empty string when the reward has no entry.
    /// </summary>
    public string PlacementForHeadstart(HeadStartRewards reward)
    {
        if (!m_purchaseInfoMainMenu.ContainsKey(reward))
        {
            return string.Empty;
        }

        return m_purchaseInfoMainMenu[reward].m_placement;
    }

    /// <summary>
    /// Flattens the requests into name and type pairs, in the dictionary's enumeration order.
    /// Example: Tokens with type a and Weapon with type b give Tokens, a, Weapon, b.
    /// </summary>
    public string[] GetHeadStartString()
    {
        string[] result = new string[m_requestedHeadStarts.Count * 2];
        int index = 0;
        foreach (HeadStartRewards rewards in m_requestedHeadStarts.Keys)
        {
            result[index * 2] = rewards.ToString();
            result[index * 2 + 1] = m_requestedHeadStarts[rewards];
            index++;
        }

        return result;
    }

    /// <summary>
    /// Takes the summed head-start prices from the local coin balance only. It goes through
    /// SetCurrency so coin listeners fire, and unpriced rewards add 0. Example: Tokens at 100 and
    /// Shield at 50 with 400 coins leave 250.
    /// </summary>
    public void TakeCostForHeadStart()
    {
        int total = 0;
        foreach (HeadStartRewards rewards in m_requestedHeadStarts.Keys)
        {
            total += PriceForHeadstart(rewards);
        }

        SetCurrency(CURRENCY_COINS, GetCurrency(CURRENCY_COINS) - total);
    }

    /// <summary>
    /// Same result as checking the requests for the Shield key.
    /// </summary>
    public bool HeadStartHaveShield
    {
        get
        {
            foreach (HeadStartRewards rewards in m_requestedHeadStarts.Keys)
            {
                if (rewards == HeadStartRewards.Shield)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// One multicast delegate per currency ID. The entry is added on the first register and removed
    /// when the last listener unregisters.
    /// </summary>
    Dictionary<string, UpdateCurrency> m_currencyChangedDelegates = new Dictionary<string, UpdateCurrency>();

    List<string> m_perkHistory = new List<string>();

    /// <summary>
    /// Expects a JSON array of perk ID strings and appends each one to the history.
    /// </summary>
    void BuildPerkHistory(string data)
    {
        JSONObject j = new JSONObject(data);
        {
            for (int i = 0; i < j.list.Count; i++)
            {
                m_perkHistory.Add(j.list[i].AsString);
            }
        }
    }

    public bool HasFoundPerk(string id)
    {
        return m_perkHistory.IndexOf(id) >= 0;
    }

    /// <summary>
    /// Stats object from user data, replaced whole on each fetch; SetBestRaceTime changes it
    /// locally.
    /// </summary>
    JSONObject m_statistics;
    /// <summary>
    /// Set from the Score max when user info arrives, then raised by IsBestScore and BestScore.
    /// </summary>
    int m_bestScore = 0;
    /// <summary>
    /// Daily gem state. The date is an eight-digit yyyyMMdd number in UTC, and the collected count
    /// applies only to that day.
    /// </summary>
    int m_dailyGemsDateTime = 0;
    int m_dailyGemsCollected = 0;
    int m_dailyGemsMax = 0;
    /// <summary>
    /// Date of the last share reward in the same yyyyMMdd form; 0 means none is recorded.
    /// </summary>
    int m_sharingCoinsDateTime = 0;
    /// <summary>
    /// Default share reward until CoinsForShare in title data replaces it.
    /// </summary>
    int m_coinsForShare = 150;

    /// <summary>
    /// Returns 0 when stats haven't loaded or the statistic is missing.
    /// </summary>
    public int GetMaxStatistic(Statistic stat)
    {
        if (m_statistics != null && m_statistics.HasField(stat.ID))
        {
            return m_statistics[stat.ID]["m"].AsInt;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Race times are stored as whole hundredths of a second, so a stored 1234 reads back as 12.34.
    /// </summary>
    public float GetBestRaceTime()
    {
        if (m_statistics != null && m_statistics.HasField(Statistics.RaceTime.ID))
        {
            return m_statistics[Statistics.RaceTime.ID]["m"].AsInt / 100.0f;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Keeps only the lower time, in memory; nothing here sends it to the server. Example: 12.345
    /// seconds truncates to 1234, which replaces a stored 1300 but not a stored 1200.
    /// </summary>
    public void SetBestRaceTime(float time)
    {
        int hundredths = (int)(time * 100);
        if (m_statistics == null)
        {
            m_statistics = new JSONObject();
        }

        if (!m_statistics.HasField(Statistics.RaceTime.ID))
        {
            var j = new JSONObject();
            j.AddField("m", hundredths);
            m_statistics.AddField(Statistics.RaceTime.ID, j);
        }
        else
        {
            if (m_statistics[Statistics.RaceTime.ID]["m"].AsInt > hundredths)
            {
                m_statistics[Statistics.RaceTime.ID].SetField("m", hundredths);
            }
        }
    }

    /// <summary>
    /// Raises the stored best first, so a score equal to the previous best also counts as a best.
    /// </summary>
    public bool IsBestScore(int score)
    {
        m_bestScore = Mathf.Max(score, m_bestScore);

        return score == m_bestScore;
    }

    /// <summary>
    /// Makes the same update as IsBestScore and returns the resulting best.
    /// </summary>
    public int BestScore(int score)
    {
        m_bestScore = Mathf.Max(score, m_bestScore);

        return m_bestScore;
    }

    /// <summary>
    /// Total counterpart of GetMaxStatistic, read from the t field.
    /// </summary>
    public int GetTotalStatistic(Statistic stat)
    {
        if (m_statistics != null && m_statistics.HasField(stat.ID))
        {
            return m_statistics[stat.ID]["t"].AsInt;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Sets the whole daily gem state at once. The max goes to PhotonMaxGems and does not change
    /// MaxDailyGems.
    /// </summary>
    public void SetDailyGems(int date, int collected, int max)
    {
        m_dailyGemsDateTime = date;
        m_dailyGemsCollected = collected;
        m_dailyGemsMax = max;
    }

    /// <summary>
    /// With allowReset, a stored date other than today's UTC date sets the count to 0 in the field
    /// itself, not just in the returned value. Passing false reads the stored count as it is.
    /// </summary>
    public int GetDailyGemsCollected(bool allowReset = true)
    {
        if (allowReset)
        {
            int now = int.Parse(DateTime.UtcNow.Date.ToString("yyyyMMdd"));
            if (now != m_dailyGemsDateTime)
            {
                m_dailyGemsCollected = 0;
            }
        }

        return m_dailyGemsCollected;
    }

    /// <summary>
    /// An active timed event that changes daily gems overrides the constant.
    /// </summary>
    public int MaxDailyGems
    {
        get
        {
            if (Bootstrap.Instance.TimedEventsManager.CurrentEvent != null)
            {
                TimedEventsManager.EventFromServer eventFromServer =
                    Bootstrap.Instance.TimedEventsManager.CurrentEvent;
                if (eventFromServer.IsActive && eventFromServer.HasGameModification(Events.Event.GameChange.Property.DailyGems))
                {
                    return eventFromServer.GetGameModificationAmount(Events.Event.GameChange.Property.DailyGems);
                }
            }

            return Constant.MaxDailyGems;
        }
    }

    public int PhotonMaxGems
    {
        get { return m_dailyGemsMax; }
    }

    /// <summary>
    /// Caps the count at MaxDailyGems, adds one gem locally, and gives the achievement whenever the
    /// count is at the cap.
    /// </summary>
    public void AddDailyGemCollected()
    {
        m_dailyGemsCollected = Mathf.Min(MaxDailyGems, m_dailyGemsCollected += 1);
        AddCurrency(CURRENCY_GEMS, 1);
        if (m_dailyGemsCollected >= MaxDailyGems)
        {
            Achievement.Give(Achievement.CITY_CRUISER);
        }
    }

    /// <summary>
    /// True unless the last share reward date equals today's UTC date.
    /// </summary>
    public bool WillGetCoinsForSharing
    {
        get { return !(int.Parse(DateTime.UtcNow.Date.ToString("yyyyMMdd")) == m_sharingCoinsDateTime); }
    }

    /// <summary>
    /// Records today's date at once, before the CloudScript reply, so WillGetCoinsForSharing turns
    /// false even if the call fails. A successful reply may then replace the date with the server's
    /// currentDate.
    /// </summary>
    public void ShareForCoins(Action<bool> callback)
    {
        Bootstrap.Instance.PlayfabManager.GiveCoinForShareCloudscript(callback);
        m_sharingCoinsDateTime = int.Parse(DateTime.UtcNow.Date.ToString("yyyyMMdd"));
    }

    public int HowManyCoinsForShare
    {
        get { return m_coinsForShare; }
    }

    void OnPlayFabError(PlayFabError error)
    {
        Debug.Log("An error happened!");
    }

    /// <summary>
    /// The ID must already be in m_currencies, or the dictionary indexer throws; OnUserAccountInfo
    /// adds coins and gems with 0. The change is local, and only the listeners for this ID are
    /// told.
    /// </summary>
    public void AddCurrency(string ID, int amount)
    {
        m_currencies[ID] += amount;
        if (m_currencyChangedDelegates.ContainsKey(ID))
        {
            m_currencyChangedDelegates[ID]();
        }
    }

    /// <summary>
    /// Number of level-ups reached by AddXP that have not been taken yet, plus the level, progress
    /// and points from just before the last AddXP, kept so callers can show the change from the old
    /// state.
    /// </summary>
    int m_needLevelUp = 0;
    int m_previousXPLevel = 0;
    float m_previousXPProgress = 0f;
    float m_previousXPPoints = 0f;

    public int LevelUpPending
    {
        get { return m_needLevelUp; }
    }

    /// <summary>
    /// Assigning any value, true or false, takes one pending level-up and moves the previous state
    /// to the start of the next level, with points and progress at 0.
    /// </summary>
    public bool NeedLevelUp
    {
        get
        {
            return m_needLevelUp > 0;
        }
        set
        {
            --m_needLevelUp;
            m_previousXPLevel += 1;
            m_previousXPPoints = 0;
            m_previousXPProgress = 0;
        }
    }

    public float XPCurrentPoints
    {
        get { return m_xpPoints; }
    }

    public int XPPreviousLevel
    {
        get { return m_previousXPLevel; }
    }

    public float XPPreviousProgress
    {
        get { return m_previousXPProgress; }
    }

    public float XPPreviousPoints
    {
        get { return m_previousXPPoints; }
    }

    /// <summary>
    /// Defaults until title data supplies RequiredXPStarter and RequiredXPperLevel.
    /// </summary>
    int m_requiredXPStarter = 50;
    int m_requiredXPperLevel = 200;
    /// <summary>
    /// Points needed to leave a level: a fixed starter amount for level 0, then the level times the
    /// per-level amount. With the defaults, level 0 needs 50, level 1 needs 200 and level 3 needs
    /// 600.
    /// </summary>
    public int XPPointsForLevel(int xpLevel)
    {
        if (xpLevel == 0)
        {
            return m_requiredXPStarter;
        }

        return xpLevel * m_requiredXPperLevel;
    }

    /// <summary>
    /// Saves the old state, then carries the points over as many levels as they cover. Title data
    /// must keep both XP amounts above 0, or the loop never ends. Example with the defaults: level
    /// 0 with 40 points plus 300 makes 340; paying 50 reaches level 1 with 290 left, paying 200
    /// reaches level 2 with 90 left, and the loop stops because level 2 needs 400, leaving two
    /// level-ups pending. Only the XP listeners are told.
    /// </summary>
    public void AddXP(int amount)
    {
        m_previousXPPoints = m_xpPoints;
        m_previousXPLevel = XPLevel;
        m_previousXPProgress = XPProgress;

        m_xpPoints += amount;
        while (m_xpPoints >= XPPointsForLevel(XPLevel))
        {
            ++m_needLevelUp;
            m_xpPoints -= XPPointsForLevel(XPLevel);
            m_XPLevel += 1;
        }

        if (m_currencyChangedDelegates.ContainsKey(CURRENCY_XP))
        {
            m_currencyChangedDelegates[CURRENCY_XP]();
        }
    }

    /// <summary>
    /// Unlike AddCurrency, this creates the entry when it is missing.
    /// </summary>
    public void SetCurrency(string ID, int amount)
    {
        m_currencies[ID] = amount;
        if (m_currencyChangedDelegates.ContainsKey(ID))
        {
            m_currencyChangedDelegates[ID]();
        }
    }

    /// <summary>
    /// Returns the first currency price of the first catalog item with this ID that has prices.
    /// Chest cars cost VIPs 40% of the price, truncated: 250 becomes 100 and 333 becomes 133.
    /// </summary>
    public bool GetPriceForItem(string ID, out string currency, out uint amount)
    {
        currency = string.Empty;
        amount = 0;
        foreach (CatalogItem catalogItem in m_catalogItems)
        {
            if (catalogItem.ItemId == ID && catalogItem.VirtualCurrencyPrices != null)
            {
                foreach (string key in catalogItem.VirtualCurrencyPrices.Keys)
                {
                    amount = catalogItem.VirtualCurrencyPrices[key];
                    currency = key;
                    if (ID.StartsWith("CHESTCAR") && Bootstrap.Instance.PlayfabManager.IsVip)
                    {
                        amount = (uint)(amount * 0.4);
                    }

                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A matching item without bundled currencies ends the search with 0. A matching bundle that
    /// lacks the currency lets the search go on to later items with the same ID.
    /// </summary>
    public uint GetCurrencyRewardOfTypeForItem(string ID, string currency)
    {
        foreach (CatalogItem catalogItem in m_catalogItems)
        {
            if (catalogItem.ItemId == ID)
            {
                if (catalogItem.Bundle == null || catalogItem.Bundle.BundledVirtualCurrencies == null)
                {
                    break;
                }

                uint result = 0;
                if (catalogItem.Bundle.BundledVirtualCurrencies.TryGetValue(currency, out result))
                {
                    return result;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Fills parallel arrays from the first matching bundle. A Dictionary's Keys and Values
    /// enumerate in the same order, so index i pairs a currency with its amount. Example: a bundle
    /// of CN 100 and GM 5 returns 2. When nothing matches, both arrays stay null.
    /// </summary>
    public int GetCurrencyRewardForItem(string ID, out string[] currency, out uint[] amount)
    {
        currency = null;
        amount = null;
        foreach (var catalogItem in m_catalogItems)
        {
            if (catalogItem.ItemId == ID && catalogItem.Bundle != null &&
                catalogItem.Bundle.BundledVirtualCurrencies != null)
            {
                int count = catalogItem.Bundle.BundledVirtualCurrencies.Count;
                currency = new string[count];
                catalogItem.Bundle.BundledVirtualCurrencies.Keys.CopyTo(currency, 0);
                amount = new uint[count];
                catalogItem.Bundle.BundledVirtualCurrencies.Values.CopyTo(amount, 0);
                return count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Team index: random in Start, then taken from the Team read-only key or from the tutorial's
    /// join team.
    /// </summary>
    int m_team;

    public int Team
    {
        get { return m_team; }
    }

    /// <summary>
    /// Set when the inventory holds a CAR item or when a tutorial CloudScript call succeeds.
    /// </summary>
    private bool m_doneTutorial;

    public bool DoneTutorial { get { return m_doneTutorial; } }

    /// <summary>
    /// The entry starts as null so that += can combine delegates into it. Registering the same
    /// delegate twice makes it fire twice.
    /// </summary>
    public void RegisterCurrencyChanged(string ID, UpdateCurrency del)
    {
        if (!m_currencyChangedDelegates.ContainsKey(ID))
        {
            m_currencyChangedDelegates.Add(ID, null);
        }
        m_currencyChangedDelegates[ID] += del;
    }

    /// <summary>
    /// Removes the entry once no listeners remain, which is why the notify paths check ContainsKey
    /// first.
    /// </summary>
    public void UnregisterCurrencyChanged(string ID, UpdateCurrency del)
    {
        if (!m_currencyChangedDelegates.ContainsKey(ID))
        {
            return;
        }

        m_currencyChangedDelegates[ID] -= del;
        if (m_currencyChangedDelegates[ID] == null)
        {
            m_currencyChangedDelegates.Remove(ID);
        }
    }

    /// <summary>
    /// Picks the Photon application ID that matches the configured title. For any other title it
    /// logs and returns, so no Photon token, user info or failed receipts are loaded and the
    /// connected events never fire. Otherwise it asks for the Photon token and the combined user
    /// info, passing the login's custom data on, and reloads failed receipts from PlayerPrefs.
    /// </summary>
    void FinishedLoggingIn(LoginResult result)
    {

        m_playFabID = result.PlayFabId;

        GetPhotonAuthenticationTokenRequest request = new GetPhotonAuthenticationTokenRequest();

        if (m_titleID == "YOUR_PLAYFAB_TITLE_ID_1")
        {
            request.PhotonApplicationId = "YOUR_PHOTON_APP_ID_1";
        }
        else if (m_titleID == "YOUR_PLAYFAB_TITLE_ID_2")
        {
            request.PhotonApplicationId = "YOUR_PHOTON_APP_ID_2";
        }
        else
        {
            Debug.LogError("I don't have a Photon Application ID for " + m_titleID +
                           ", please update PlayfabManager.cs:FinishedLoggingIn");
            return;
        }
        PlayFabClientAPI.GetPhotonAuthenticationToken(request, OnPhotonAuthenticationSuccess, OnPhotonAuthenticationError);

        // The custom data reaches OnUserAccountInfo; ForceSwitchCurrentProfile puts its callback
        // there.
        RequestUserData(result.CustomData);

        LoadFailedReceipts();
    }

    /// <summary>
    /// Fetches account info, user data, read-only data, inventory, currencies and statistics in one
    /// call, all handled by OnUserAccountInfo.
    /// </summary>
    public void RequestUserData(object customData = null)
    {
        GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest();
        request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams();
        request.InfoRequestParameters.GetUserAccountInfo = true;
        request.InfoRequestParameters.GetUserData = true;
        request.InfoRequestParameters.GetUserReadOnlyData = true;
        request.InfoRequestParameters.GetUserInventory = true;
        request.InfoRequestParameters.GetUserVirtualCurrency = true;
        request.InfoRequestParameters.GetPlayerStatistics = true;

        PlayFabClientAPI.GetPlayerCombinedInfo(request, OnUserAccountInfo, OnUserAccountInfoError, customData);
    }

    /// <summary>
    /// Passes the car's instance ID as custom data so the reply can pick that car out of the full
    /// inventory.
    /// </summary>
    public void GetStatsForCar(string ID)
    {
        GetUserInventoryRequest request = new GetUserInventoryRequest();
        PlayFabClientAPI.GetUserInventory(request, InventoryForStats, InventoryForStatsError, ID);
    }

    /// <summary>
    /// Updates stats only for the CAR instance whose ID matches the request. A car without a Stats
    /// entry gets an empty string.
    /// </summary>
    public void InventoryForStats(GetUserInventoryResult result)
    {
        foreach (ItemInstance i in result.Inventory)
        {
            if (i.ItemId == "CAR" && i.ItemInstanceId == (string)result.CustomData)
            {
                string stats = string.Empty;
                if (i.CustomData.ContainsKey("Stats"))
                {
                    stats = i.CustomData["Stats"];
                }

                Bootstrap.Instance.InventoryManager.UpdateStatsForCar((string)result.CustomData, stats);
            }
        }
    }

    public void InventoryForStatsError(PlayFabError error)
    {
    }

    /// <summary>
    /// Clears the inventory, then logs in with the stored custom ID and creates the account if
    /// needed. On success it starts the Photon, user info, catalog and title data requests plus
    /// news, and CheckGotAllData connects once the four needed replies are in. On failure the error
    /// code is kept in m_connectError.
    /// </summary>
    public void TryLogin()
    {
        Bootstrap.Instance.InventoryManager.Reset();
        LoginWithCustomIDRequest request = new LoginWithCustomIDRequest
        {
            TitleId = PlayFabSettings.TitleId, CreateAccount = true, CustomId = PlayerPrefs.GetString("ID")
        };

        PlayFabClientAPI.LoginWithCustomID(request, (LoginResult result) =>
        {
            GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_CONNECTED);
            FinishedLoggingIn(result);
            Bootstrap.Instance.NotificationManager.TryRegisterNotifications();
            PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest { CatalogVersion = m_catalogVersion }, OnCatalogInfo, OnCatalogError);
            RequestTitleData();
            RequestTitleNews();
        }, (PlayFabError error) =>
        {
            Debug.Log("Error logging in player with custom ID: " + error.ErrorMessage);
            m_connectError = error.Error;
            GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_FAILED);
        });
    }

    /// <summary>
    /// Error code of the last failed custom ID login.
    /// </summary>
    public PlayFabErrorCode m_connectError;

    /// <summary>
    /// Compared with MinimumVersion from title data; a lower build number makes IsVersionDeprecated
    /// true.
    /// </summary>
    [SerializeField]
    public int m_gameVersion = 1;

    /// <summary>
    /// Both come from title data. Until it arrives, the version check passes and maintenance is
    /// off.
    /// </summary>
    int m_minimumVersion = 0;
    bool m_maintenance = false;

    public bool IsVersionDeprecated
    {
        get { return (m_gameVersion < m_minimumVersion); }
    }

    public bool IsMaintenanceActive
    {
        get { return m_maintenance; }
    }

    /// <summary>
    /// XP amounts from the TrashValues title data key; null until title data arrives.
    /// </summary>
    int[] m_trashXPList;

    /// <summary>
    /// Handles getLevelForPlayer for the account that already owns the Facebook link. On
    /// success:true it puts that account's level and progress into UIXPField's overrides. The
    /// numbers are unboxed as ulong, so they must arrive as non-negative integers. The link
    /// callback gets (true, false) whether or not success was true, and (false, false) on a script
    /// error.
    /// </summary>
    void OnGetXPForAccount(ExecuteCloudScriptResult result)
    {
        if (result.Error != null)
        {
            Debug.Log(result.Error.Message);
            Debug.Log(result.Error.StackTrace);
            ((Action<bool, bool>)result.CustomData)(false, false);
            return;
        }

        JsonObject root = (JsonObject)result.FunctionResult;
        object successValue = null;
        object xpLevel = null;
        object xpCurrent = null;
        root.TryGetValue("success", out successValue);
        if ((bool)successValue)
        {
            root.TryGetValue("XPLevel", out xpLevel);
            root.TryGetValue("XPCurrent", out xpCurrent);
            UIXPField.m_overrideLevel = (int)(ulong)xpLevel;
            UIXPField.m_overrideProgress = XPProgressFor(UIXPField.m_overrideLevel, (int)(ulong)xpCurrent);
            Debug.Log("XP for ID: " + xpLevel.ToString() + ", XPP for ID: " + xpCurrent.ToString());
        }
        ((Action<bool, bool>)result.CustomData)(true, false);
    }

    /// <summary>
    /// Clamps the index to the list, so a negative index gives the first value and an index past
    /// the end gives the last. Example: with 5, 10 and 20, index 7 gives 20.
    /// </summary>
    public int GetTrashXP(int index)
    {
        if (index < 0)
        {
            return m_trashXPList[0];
        }
        else if (index >= m_trashXPList.Length)
        {
            return m_trashXPList[m_trashXPList.Length - 1];
        }
        else
        {
            return m_trashXPList[index];
        }
    }

    /// <summary>
    /// Also called on resume, and every reply applies all settings again.
    /// </summary>
    public void RequestTitleData()
    {
        GetTitleDataRequest request = new GetTitleDataRequest();
        PlayFabClientAPI.GetTitleData(request, OnTitleData, OnTitleDataError);
    }

    /// <summary>
    /// Asks for only the single latest news item.
    /// </summary>
    void RequestTitleNews()
    {
        GetTitleNewsRequest request = new GetTitleNewsRequest();
        request.Count = 1;
        PlayFabClientAPI.GetTitleNews(request, OnTitleNews, OnTitleNewsFailed);
    }

    /// <summary>
    /// Local time of the last title data reply. It stays at MinValue until the first reply, so a
    /// resume before then always fetches again.
    /// </summary>
    DateTime m_lastReceivedTitleData = DateTime.MinValue;

    /// <summary>
    /// Marks the Photon step done for CheckGotAllData and stores the token behind AuthToken.
    /// </summary>
    void OnPhotonAuthenticationSuccess(GetPhotonAuthenticationTokenResult result)
    {
        m_photonReceived = true;
        CheckGotAllData();
        m_authToken = result.PhotonCustomAuthenticationToken;
    }

    /// <summary>
    /// Stores the catalog and rebuilds the unlock rules from chest items whose IDs start with
    /// CHESTCAR and end with V3 and that carry custom data. A malformed rule throws: an unknown
    /// category from Enum.Parse, a missing count from the split index or int.Parse. A duplicate
    /// item ID throws from Add.
    /// </summary>
    void OnCatalogInfo(GetCatalogItemsResult result)
    {
        m_catalogItems = result.Catalog;
        m_categoryUnlockData.Clear();
        for (int i = 0; i < m_catalogItems.Count; i++)
        {
            if (m_catalogItems[i].ItemId.StartsWith("CHESTCAR") && m_catalogItems[i].ItemId.EndsWith("V3") &&
                !string.IsNullOrEmpty(m_catalogItems[i].CustomData))
            {
                //m_catalogItems[i].CustomData field will be of the form: "CAT1,5", meaning you need to buy 5 cars from
                //Category 1 before you can buy from this category
                ShopCategoryUnlockData data = new ShopCategoryUnlockData();
                data.m_requiredClass =
                    (CarMakeAndModel.ShopCategory)Enum.Parse(typeof(CarMakeAndModel.ShopCategory),
                        m_catalogItems[i].CustomData.Split(',')[0]);
                data.m_requiredAmount = int.Parse(m_catalogItems[i].CustomData.Split(',')[1]);
                m_categoryUnlockData.Add(
                    m_catalogItems[i].ItemId,
                    data);
            }
        }

        m_catalogReceived = true;
        CheckGotAllData();
    }

    /// <summary>
    /// Each of the setup errors raises PLAYFAB_FAILED, and nothing here tries again.
    /// </summary>
    void OnCatalogError(PlayFabError error)
    {
        Debug.Log("Playfab --> Catalog error: " + error.ErrorMessage);
        GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_FAILED);
    }

    /// <summary>
    /// Applies title data to this class and to the inventory, ad, mission, timed-event and
    /// daily-reward managers. Keys read with the indexer are required: a missing one throws and
    /// stops the method, which leaves m_titleDataReceived false so the connected events never fire.
    /// Keys checked with ContainsKey are optional.
    /// </summary>
    void OnTitleData(GetTitleDataResult result)
    {
        m_lastReceivedTitleData = System.DateTime.Now;

        // TrashValues is a bracketed, comma-separated list; the first and last characters are
        // dropped before the split. Example: [5,10,20] gives 5, 10 and 20.
        string[] trashValues = result.Data["TrashValues"].Substring(1, result.Data["TrashValues"].Length - 2).Split(',');
        m_trashXPList = new int[trashValues.Length];
        for (int i = 0; i < trashValues.Length; i++)
        {
            m_trashXPList[i] = int.Parse(trashValues[i]);
        }

        Bootstrap.Instance.InventoryManager.StartingSlots = int.Parse(result.Data["StartingSlots"]);

        m_minimumVersion = int.Parse(result.Data["MinimumVersion"]);
        m_maintenance = bool.Parse(result.Data["Maintenance"]);

        Bootstrap.Instance.InventoryManager.SetSlotPrices(int.Parse(result.Data["SlotBuyPriceMultiplier"]),
            int.Parse(result.Data["SlotBuyPriceAdd"]),
            int.Parse(result.Data["MaxSlots"]));

        m_haveTicker = true;
        m_tickerBody = result.Data["Ticker"];

        m_useTCP = bool.Parse(result.Data["UseTCP"]);

        m_coinsForShare = int.Parse(result.Data["CoinsForShare"]);
        Bootstrap.Instance.AdManager.ShopAdCoins = int.Parse(result.Data["ShopAdCoins"]);
        Bootstrap.Instance.AdManager.SetMaxPerDay("Shop", int.Parse(result.Data["ShopAdMaxWatchPerDay"]));
        if (result.Data.ContainsKey("MinLevelInterstitials"))
        {
            Bootstrap.Instance.AdManager.MinLevelInterstitials = int.Parse(result.Data["MinLevelInterstitials"]);
        }

        if (result.Data.ContainsKey("TimeBetweenInterstitials"))
        {
            // Parsed with the invariant culture, so a dot decimal is read the same under any
            // device locale.
            Bootstrap.Instance.AdManager.TimeBetweenInterstitials = float.Parse(result.Data["TimeBetweenInterstitials"], NumberFormatInfo.InvariantInfo);
        }

        if (result.Data.ContainsKey("MinGameTimeInterstitial"))
        {
            Bootstrap.Instance.AdManager.MinGameTimeInterstitial = int.Parse(result.Data["MinGameTimeInterstitial"]);
        }

        if (result.Data.ContainsKey("GamesBetweenInterstitial"))
        {
            Bootstrap.Instance.AdManager.GamesBetweenInterstitial = int.Parse(result.Data["GamesBetweenInterstitial"]);
        }

        if (result.Data.ContainsKey("TimedEvents"))
        {
            Bootstrap.Instance.TimedEventsManager.LoadData(result.Data["TimedEvents"]);
        }

        if (result.Data.ContainsKey("Missions"))
        {
            // When Missions is present, MissionMaxPerPeriod and MissionPeriod must be present too.
            Bootstrap.Instance.MissionManager.LoadData(result.Data["Missions"], result.Data["MissionMaxPerPeriod"],
                result.Data["MissionPeriod"]);
        }

        if (result.Data.ContainsKey("MissionCarUnlock"))
        {
            Bootstrap.Instance.MissionManager.m_missionRaceCarUnlock = int.Parse(result.Data["MissionCarUnlock"]);
        }

        // DoublerAdConfig is an array of objects, each with an optional MaxScore and a Rewards
        // array whose entries hold AdditionReward or MultiplyReward. Numbers are unboxed as ulong,
        // so they must be non-negative integers. A string that does not parse leaves the previous
        // lists in place.
        if (result.Data.ContainsKey("DoublerAdConfig"))
        {
            object rootObject;
            if (PlayFabSimpleJson.TryDeserializeObject(result.Data["DoublerAdConfig"], out rootObject))
            {
                m_doublerAdRewardLists.Clear();
                JsonArray rootArray = rootObject as JsonArray;
                foreach (object rootItem in rootArray)
                {
                    var rootItemObject = rootItem as JsonObject;
                    DoublerAdRewardList doublerAdRewardList = new DoublerAdRewardList();
                    if (rootItemObject.ContainsKey("MaxScore"))
                    {
                        doublerAdRewardList.m_maxScore = (int)(ulong)rootItemObject["MaxScore"];
                    }

                    if (rootItemObject.ContainsKey("Rewards"))
                    {
                        JsonArray rewardList = rootItemObject["Rewards"] as JsonArray;
                        foreach (object reward in rewardList)
                        {
                            var rewardObj = reward as JsonObject;
                            DoublerAdReward doublerAdReward = new DoublerAdReward();
                            if (rewardObj.ContainsKey("AdditionReward"))
                            {
                                doublerAdReward.m_action = DoublerAdReward.Action.Add;
                                doublerAdReward.m_value = (int)(ulong)rewardObj["AdditionReward"];
                            }
                            else if (rewardObj.ContainsKey("MultiplyReward"))
                            {
                                doublerAdReward.m_action = DoublerAdReward.Action.Multiply;
                                doublerAdReward.m_value = (int)(ulong)rewardObj["MultiplyReward"];
                            }
                            
                            doublerAdRewardList.m_rewards.Add(doublerAdReward);
                        }
                    }
                    
                    m_doublerAdRewardLists.Add(doublerAdRewardList);
                }
            }
        }
        
		// GameData is required and is imported into the shared constants.
		Constant.Import(result.Data["GameData"]);

        object rootObj;

        // StartGamePurchaseMainMenu is an array of objects with a Type and an optional Cost.
        // Unknown types are skipped, and a type listed twice throws from Add, since the dictionary
        // is cleared only once, before the loop. A string that does not parse leaves the previous
        // prices.
        if (PlayFabSimpleJson.TryDeserializeObject(result.Data["StartGamePurchaseMainMenu"], out rootObj))
        {
            m_purchaseInfoMainMenu.Clear();
            JsonArray jsonArray = rootObj as JsonArray;
            if (jsonArray == null)
            {
                // Reached when the JSON parses but is not an array; the prices stay cleared.
                Debug.Log("WTF");
            }
            else
            {
                foreach (object jsonObj in jsonArray)
                {
                    JsonObject jsonObject = jsonObj as JsonObject;
                    PurchaseInfoMainMenu info = new PurchaseInfoMainMenu();
                    if (jsonObject.ContainsKey("Cost"))
                    {
                        info.m_cost = (int)(ulong)jsonObject["Cost"];
                    }

                    switch (jsonObject["Type"] as string)
                    {
                        case "Tokens":
                            m_purchaseInfoMainMenu.Add(HeadStartRewards.Tokens, info);
                            break;
                        case "Weapon":
                            m_purchaseInfoMainMenu.Add(HeadStartRewards.Weapon, info);
                            break;
                        case "Shield":
                            m_purchaseInfoMainMenu.Add(HeadStartRewards.Shield, info);
                            break;
                    }
                }
            }
        }

        // New values here also change XPProgress and the level thresholds that AddXP uses from
        // then on.
        m_requiredXPStarter = int.Parse(result.Data["RequiredXPStarter"]);
        m_requiredXPperLevel = int.Parse(result.Data["RequiredXPperLevel"]);
        m_roomPriority.join = new JSONObject(result.Data["JoinPriority"]);
        m_roomPriority.migrate = new JSONObject(result.Data["MigratePriority"]);

        // DailyRewards, DailyRewardTiming and DailyRewardSellGems are required and go to the daily
        // reward manager unchanged.
        Bootstrap.Instance.DailyRewardManager.LoadTitleData(new JSONObject(result.Data["DailyRewards"]), new JSONObject(result.Data["DailyRewardTiming"]), result.Data["DailyRewardSellGems"]);

        m_rateMeLevel = int.Parse(result.Data["RateMeLevel"]);
        m_rateMeAfterGames = int.Parse(result.Data["RateMeAfterGames"]);
        JSONObject starterPackListJson = new JSONObject(result.Data["StarterPackLevels"]);
        // Each entry is read as an int, and ShouldShowStarterPack walks them in this order.
        m_starterPackLevels = starterPackListJson.list.ConvertAll<int>((JSONObject x) => { return x.AsInt; }).ToArray();
        m_maxStarterPackTime = double.Parse(result.Data["MaxStarterPackTime"]);
        
        // Set last, after every required key has parsed, so CheckGotAllData counts only a complete
        // reply.
        m_titleDataReceived = true;
        CheckGotAllData();
        
        if (TitleDataReceivedCallack != null)
        {
            TitleDataReceivedCallack();
        }
    }

    void OnTitleDataError(PlayFabError error)
    {
        Debug.Log("Playfab --> Title data error: " + error.ErrorMessage);
        GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_FAILED);
    }

    void OnPhotonAuthenticationError(PlayFabError error)
    {
        Debug.Log("Playfab --> Photon auth error: " + error.ErrorMessage);
        GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_FAILED);
    }

    /// <summary>
    /// One news entry: the title comes from the news item, the text and image from its JSON body,
    /// and the id is used for the read mark in PlayerPrefs.
    /// </summary>
    public class NewsItem
    {
        public string m_text;
        public string m_title;
        public string m_image;
        public string m_id;
    }

    /// <summary>
    /// Queue of news items not yet marked as read.
    /// </summary>
    public List<NewsItem> m_unreadNews = new List<NewsItem>();

    /// <summary>
    /// Marks the first queued item as read in PlayerPrefs and removes it. The queue must not be
    /// empty, because index 0 is read directly.
    /// </summary>
    public void ReadNews()
    {
        PlayerPrefs.SetInt("News_" + m_unreadNews[0].m_id, 1);
        m_unreadNews.RemoveAt(0);
    }

    /// <summary>
    /// Items whose body is not valid JSON are skipped without a message. PLAYFAB_GOT_NEWS fires
    /// even when nothing new was queued.
    /// </summary>
    void OnTitleNews(GetTitleNewsResult result)
    {
        foreach (TitleNewsItem item in result.News)
        {
            object rootObj;
            if (PlayFabSimpleJson.TryDeserializeObject(item.Body, out rootObj))
            {
                JsonObject rootDict = rootObj as JsonObject;

                object textNews;
                object imageNews;

                NewsItem newsItem = new NewsItem();

                newsItem.m_title = item.Title;
                if (rootDict.TryGetValue("text", out textNews))
                {
                    newsItem.m_text = (string)textNews;
                }
                if (rootDict.TryGetValue("image", out imageNews))
                {
                    newsItem.m_image = (string)imageNews;
                }
                newsItem.m_id = item.NewsId;
                // Items already marked "News_<id>" are skipped, and so are items a fetch before
                // this one has queued.
                if (!PlayerPrefs.HasKey("News_" + item.NewsId) && !m_unreadNews.Exists(n => n.m_id == item.NewsId))
                {
                    m_unreadNews.Add(newsItem);
                }
            }
        }

        GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_GOT_NEWS);
    }

    /// <summary>
    /// True from the UpdateStatistics request until its reply or error.
    /// </summary>
    bool m_gettingStats = false;

    /// <summary>
    /// Fetches all user data again and rebuilds stats, car history and perks. The callback travels
    /// as custom data and gets true or false.
    /// </summary>
    public void UpdateStatistics(Action<bool> callback)
    {
        GetUserDataRequest request = new GetUserDataRequest();
        PlayFabClientAPI.GetUserData(request, GetStats, GetStatsError, callback);
        m_gettingStats = true;
    }

    public bool IsUpdatingStatistics { get { return m_gettingStats; } }

    private DateTime m_accountCreated;
    /// <summary>
    /// The VIP expiry in use is the later of the read-only VipExpiry value and the receipt expiry.
    /// m_vipExpiryDateInUserData tracks the server's copy, so only later receipt dates are sent.
    /// </summary>
    private DateTime m_vipExpiryDate;
    private DateTime m_vipExpiryDateInUserData;
    /// <summary>
    /// Names of the statistics the player has a value for, rebuilt on each user-info reply.
    /// </summary>
    private HashSet<string> m_hasStatistics = new HashSet<string>();

    /// <summary>
    /// Resets the server copy to a default DateTime when VipExpiry is missing, and only ever moves
    /// the expiry in use to a later date.
    /// </summary>
    public void UpdateVipExpiryDateFromUserData(Dictionary<string, UserDataRecord> userData)
    {
        m_vipExpiryDateInUserData = new DateTime();
        if (userData.ContainsKey("VipExpiry"))
        {
            m_vipExpiryDateInUserData = DateTime.Parse(userData["VipExpiry"].Value);
        }

        if (m_vipExpiryDateInUserData > m_vipExpiryDate)
        {
            m_vipExpiryDate = m_vipExpiryDateInUserData;
        }
    }

    public bool HasUserReadOnlyDataKey(string key)
    {
        return m_userReadOnlyDataKeys.ContainsKey(key);
    }

    /// <summary>
    /// Returns an empty string for a missing key, so callers need HasUserReadOnlyDataKey to tell a
    /// missing key from an empty value.
    /// </summary>
    public string GetUserReadOnlyDataKey(string key)
    {
        if (!HasUserReadOnlyDataKey(key))
        {
            return string.Empty;
        }

        return m_userReadOnlyDataKeys[key];
    }

    /// <summary>
    /// Local change only; the next user-info reply rebuilds the map from the server.
    /// </summary>
    public void AddReadOnlyLocal(string key, string data)
    {
        m_userReadOnlyDataKeys[key] = data;
    }

    /// <summary>
    /// Replaces stats when present, rebuilds car history and perks from the same reply, then
    /// reports true to the callback.
    /// </summary>
    void GetStats(GetUserDataResult result)
    {
        m_gettingStats = false;
        if (result.Data.ContainsKey("Stats"))
        {
            m_statistics = new JSONObject(result.Data["Stats"].Value);
        }

        if (result.Data.ContainsKey("Cars"))
        {
            BuildCarHistory(result.Data["Cars"].Value);
        }

        if (result.Data.ContainsKey("Perks"))
        {
            BuildPerkHistory(result.Data["Perks"].Value);
        }
        ((Action<bool>)result.CustomData)(true);
    }

    /// <summary>
    /// Clears the flag and reports false through the same custom data callback.
    /// </summary>
    void GetStatsError(PlayFabError error)
    {
        m_gettingStats = false;
        ((Action<bool>)error.CustomData)(false);
    }

    void OnTitleNewsFailed(PlayFabError error)
    {
        Debug.Log("Playfab --> Title news error: " + error.ErrorMessage);
    }

    /// <summary>
    /// Reads only the two capping keys. The mission manager is updated only when both are present,
    /// and errors are ignored.
    /// </summary>
    public void RequestMissionCapping()
    {
        GetUserDataRequest request = new GetUserDataRequest();

        request.Keys = new List<string>()
        {
            "MissionCap",
            "MissionTime"
        };

        PlayFabClientAPI.GetUserReadOnlyData(request, MissionCappingResult, MissionProgressError);
    }

    void MissionCappingResult(GetUserDataResult result)
    {
        if (result.Data.ContainsKey("MissionCap") && result.Data.ContainsKey("MissionTime"))
        {
            Bootstrap.Instance.MissionManager.UserDataLoaded(result.Data["MissionCap"].Value,
                result.Data["MissionTime"].Value);
        }
    }

    void MissionProgressError(PlayFabError error)
    {
    }

    /// <summary>
    /// A successful read replaces the progress and clears the assumed extra progress; a missing key
    /// or an error leaves both unchanged.
    /// </summary>
    public void RequestMissionProgress()
    {
        GetUserDataRequest request = new GetUserDataRequest();

        request.Keys = new List<string>()
        {
            "MissionProgress"
        };

        PlayFabClientAPI.GetUserReadOnlyData(request, MissionProgressResult, MissionProgressError);
    }

    void MissionProgressResult(GetUserDataResult result)
    {
        if (result.Data.ContainsKey("MissionProgress"))
        {
            Bootstrap.Instance.MissionManager.Progress = float.Parse(result.Data["MissionProgress"].Value,
                NumberFormatInfo.InvariantInfo);
            Bootstrap.Instance.MissionManager.AssumedExtraProgress = 0;
        }
    }

    public bool GotAnyXP
    {
        get
        {
            return m_XPLevel > 0 || m_xpPoints > 0;
        }
    }

    /// <summary>
    /// Applies the combined reply to local state and to other managers. Numbers and booleans go
    /// through int, float and bool Parse, so a malformed value throws and leaves the rest
    /// unapplied. In relink mode it reports to the callback in custom data instead of marking the
    /// user step as done.
    /// </summary>
    void OnUserAccountInfo(GetPlayerCombinedInfoResult result)
    {
        GetPlayerCombinedInfoResultPayload request = result.InfoResultPayload;

        m_gotUserReadonlyData = true;
        m_isAdmin = false;

        if (request.UserReadOnlyData.ContainsKey("Admin"))
        {
            m_isAdmin = bool.Parse(request.UserReadOnlyData["Admin"].Value);
        }

        if (request.UserReadOnlyData.ContainsKey("Team"))
        {
            m_team = int.Parse(request.UserReadOnlyData["Team"].Value);
        }

        if (request.UserReadOnlyData.ContainsKey("XPCurrent"))
        {
            m_xpPoints = float.Parse(request.UserReadOnlyData["XPCurrent"].Value);
        }

        if (request.UserReadOnlyData.ContainsKey("ShopAdsWatched"))
        {
            // ShopAdsWatched is date,count. Example: an entry dated today with a count of 3 tells
            // the ad manager that three shop ads were watched; an older date leaves the ad
            // manager's count unchanged.
            string[] values = request.UserReadOnlyData["ShopAdsWatched"].Value.Split(',');
            int checkDate = int.Parse(values[0]);
            if (checkDate == int.Parse(DateTime.UtcNow.Date.ToString("yyyyMMdd")))
            {
                Bootstrap.Instance.AdManager.SetAdsWatched("Shop", int.Parse(values[1]), values[0]);
            }
        }

        // Both stay null when their key is missing and are passed on as null.
        string dailyRewardNext = null;
        string dailyRewardNextDate = null;
        if (request.UserReadOnlyData.ContainsKey("DailyRewardNext"))
        {
            dailyRewardNext = request.UserReadOnlyData["DailyRewardNext"].Value;
        }

        if (request.UserReadOnlyData.ContainsKey("DailyRewardNextDate"))
        {
            dailyRewardNextDate = request.UserReadOnlyData["DailyRewardNextDate"].Value;
        }

        Bootstrap.Instance.DailyRewardManager.LoadPlayerData(dailyRewardNext, dailyRewardNextDate);

        if (request.UserReadOnlyData.ContainsKey("Mission"))
        {
            Bootstrap.Instance.MissionManager.CurrentMissionIndex = int.Parse(request.UserReadOnlyData["Mission"].Value);
        }

        if (request.UserReadOnlyData.ContainsKey("MissionProgress"))
        {
            Bootstrap.Instance.MissionManager.Progress = float.Parse(request.UserReadOnlyData["MissionProgress"].Value,
                NumberFormatInfo.InvariantInfo);
        }

        // Reset on every reply, even when MissionProgress is absent.
        Bootstrap.Instance.MissionManager.AssumedExtraProgress = 0;

        if (request.UserReadOnlyData.ContainsKey("MissionCap") && request.UserReadOnlyData.ContainsKey("MissionTime"))
        {
            Bootstrap.Instance.MissionManager.UserDataLoaded(request.UserReadOnlyData["MissionCap"].Value, request.UserReadOnlyData["MissionTime"].Value);
        }
        else
        {
            Bootstrap.Instance.MissionManager.UserDataLoadedEmpty();
        }

        if (request.UserReadOnlyData.ContainsKey("HasVTD"))
        {
            m_hasVTD = true;
        }

        // Starts from tick 0 so that only this reply's user data and the receipts decide the
        // expiry.
        m_vipExpiryDate = new DateTime(0);
        UpdateVipExpiryDateFromUserData(request.UserReadOnlyData);
        UpdateVipExpiryDateFromReceipt();

        // DailyGems holds a date and a bit mask of collected gems, and only the lowest
        // MaxDailyGems bits are counted. Example: a mask of 11, binary 1011, with a cap of 5
        // counts 3 gems. An older stored date keeps the date but gives a count of 0.
        m_dailyGemsCollected = m_dailyGemsDateTime = 0;
        if (request.UserReadOnlyData.ContainsKey("DailyGems"))
        {
            string[] gemInfo = request.UserReadOnlyData["DailyGems"].Value.Split(',');
            m_dailyGemsDateTime = int.Parse(gemInfo[0]);
            int now = int.Parse(DateTime.UtcNow.Date.ToString("yyyyMMdd"));
            if (m_dailyGemsDateTime == now)
            {
                int gemData = int.Parse(gemInfo[1]);
                for (int i = 0; i < MaxDailyGems; i++)
                {
                    if ((gemData & (1 << i)) != 0) m_dailyGemsCollected++;
                }
            }
        }

        m_sharingCoinsDateTime = 0;
        if (request.UserReadOnlyData.ContainsKey("DailyShareCoin"))
        {
            m_sharingCoinsDateTime = int.Parse(request.UserReadOnlyData["DailyShareCoin"].Value);
        }

        m_nickname = request.AccountInfo.TitleInfo.DisplayName;

        m_currencies = request.UserVirtualCurrency;

        // Coins and gems are added with 0 so that Coins, Gems and AddCurrency can index them.
        if (!request.UserVirtualCurrency.ContainsKey(CURRENCY_COINS))
        {
            m_currencies.Add(CURRENCY_COINS, 0);
        }

        if (!request.UserVirtualCurrency.ContainsKey(CURRENCY_GEMS))
        {
            m_currencies.Add(CURRENCY_GEMS, 0);
        }

        m_hasFacebook = (request.AccountInfo.FacebookInfo != null);

        m_accountCreated = request.AccountInfo.Created;

        // CAR items become inventory cars and mark the tutorial as done, SLOT items add their
        // remaining uses as extra slots, and every other item is added by its item ID.
        Bootstrap.Instance.InventoryManager.ClearSlots();
        foreach (ItemInstance item in request.UserInventory)
        {
            if (item.ItemId == "CAR")
            {
                Bootstrap.Instance.InventoryManager.AddInventoryCar(item);
                m_doneTutorial = true;
            }
            else if (item.ItemId == "SLOT")
            {
                //Slot instance. Set the appropriate data
                Bootstrap.Instance.InventoryManager.AddExtraSlot((int)item.RemainingUses);
            }
            else
            {
                Bootstrap.Instance.InventoryManager.AddItem(item.ItemId);
            }
        }

        // Only XPLevel and MissionsFinished are read here; the full list of names goes into
        // m_hasStatistics below.
        if (request.PlayerStatistics != null)
        {
            for (int i = 0; i < request.PlayerStatistics.Count; ++i)
            {
                if (request.PlayerStatistics[i].StatisticName == "XPLevel")
                {
                    m_XPLevel = request.PlayerStatistics[i].Value;
                }
                if (request.PlayerStatistics[i].StatisticName == "MissionsFinished")
                {
                    m_missionsFinished = request.PlayerStatistics[i].Value;
                }
            }
        }

        if (request.UserReadOnlyData.ContainsKey("SelectedCar"))
        {
            Bootstrap.Instance.InventoryManager.SelectCar(request.UserReadOnlyData["SelectedCar"].Value);
        }

        // Sets the best score from the Score max, so IsBestScore compares against the server
        // value.
        if (request.UserData.ContainsKey("Stats"))
        {
            m_statistics = new JSONObject(request.UserData["Stats"].Value);
            m_bestScore = GetMaxStatistic(PlayfabManager.Statistics.Score);
        }

        m_userReadOnlyDataKeys.Clear();
        foreach (KeyValuePair<string, UserDataRecord> kvp in request.UserReadOnlyData)
        {
            m_userReadOnlyDataKeys.Add(kvp.Key, kvp.Value.Value);
        }

        m_hasStatistics.Clear();
        foreach (StatisticValue statisticValue in request.PlayerStatistics ?? new List<StatisticValue>())
        {
            m_hasStatistics.Add(statisticValue.StatisticName);
        }

        if (request.UserData.ContainsKey("Cars"))
        {
            BuildCarHistory(request.UserData["Cars"].Value);
        }

        if (request.UserData.ContainsKey("Perks"))
        {
            BuildPerkHistory(request.UserData["Perks"].Value);
        }

        m_currencies = result.InfoResultPayload.UserVirtualCurrency;

        if (request.UserData.ContainsKey("Combo"))
        {
            ComboManager.Import(request.UserData["Combo"].Value);
        }

        // Disconnect data is handled after the currencies are in place, because it fires the coin
        // listeners.
        CheckDisconnectData(request.UserData);

        if (request.UserReadOnlyData.ContainsKey("Flair"))
        {
            m_flairBits = int.Parse(request.UserReadOnlyData["Flair"].Value);
        }

        Debug.Log("PFID: " + m_playFabID);

        Bootstrap.Instance.TimedEventsManager.GotPlayerData = true;
        // After ForceSwitchCurrentProfile, the reply goes to the callback in custom data as
        // (false, true) along with RESET_UI, instead of counting toward the first connection.
        if (!m_relinkLogIn)
        {
            m_userAccountReceived = true;
            CheckGotAllData();
        }
        else
        {
            if (result.CustomData != null)
            {
                GlobalEvents.Invoke(GlobalEvents.Events.RESET_UI);
                ((Action<bool, bool>)result.CustomData)(false, true);
            }
        }
    }

    public DateTime AccountCreated
    {
        get { return m_accountCreated; }
    }

    /// <summary>
    /// Compared in UTC; a default or tick-0 expiry never counts as VIP.
    /// </summary>
    public bool IsVip
    {
        get { return m_vipExpiryDate >= System.DateTime.UtcNow; }
    }

    public bool HasStatistic(string name)
    {
        return m_hasStatistics.Contains(name);
    }

    /// <summary>
    /// Takes the receipt expiry when it is later. Once user data has arrived and the receipt date
    /// is later than the server copy, it records that date as the server copy and sends it to
    /// vipUpdate, whose success then runs checkFlairs. It also sets bit 0 of the local flair bits
    /// to match IsVip right away.
    /// </summary>
    public void UpdateVipExpiryDateFromReceipt()
    {
        DateTime updated = Bootstrap.Instance.Purchaser.GetExpiryForVipFromReceipts();
        if (updated > m_vipExpiryDate)
        {
            m_vipExpiryDate = updated;
        }

        if (m_gotUserReadonlyData && updated > m_vipExpiryDateInUserData)
        {
            m_vipExpiryDateInUserData = updated;
            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
            {
                FunctionName = "vipUpdate",
                FunctionParameter = new
                {
                    date = updated.ToString("yyyy-MM-ddTHH:mm:ss")
                }
            }, OnUpdateVipExpirySuccess, OnCloudError);
            
            if (IsVip)
            {
                m_flairBits |= 1;
            }
            else
            {
                m_flairBits &= ~1;
            }
        }
    }

    void OnUpdateVipExpirySuccess(ExecuteCloudScriptResult result)
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
        request.FunctionName = "checkFlairs";
        
        PlayFabClientAPI.ExecuteCloudScript(request, r =>
        {
        }, e =>
        {
        });
    }

    void OnUpdateVipExpiryFailed(PlayFabError error)
    {
        Debug.Log("Playfab --> Update Vip Expiry: " + error.ErrorMessage);
    }

    void OnUserAccountInfoError(PlayFabError error)
    {
        Debug.Log("Playfab --> Get account info error: " + error.ErrorMessage);
        GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_FAILED);
    }

    /// <summary>
    /// Runs the switch to connected at most once: later replies, such as title data fetched again
    /// on resume, return at the first check. The two events fire in this order.
    /// </summary>
    void CheckGotAllData()
    {
        if (m_connected)
            return;
        if (m_catalogReceived && m_userAccountReceived && m_photonReceived && m_titleDataReceived)
        {
            m_connected = true;
            GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_PHOTON_AUTHENTICATED);
            GlobalEvents.Invoke(GlobalEvents.Events.PLAYFAB_GOT_READONLY_DATA);
        }
    }

    /// <summary>
    /// User data key holding a JSON object with the XP and S values left over from a game that was
    /// disconnected.
    /// </summary>
    const string DCDATA = "DC";

    /// <summary>
    /// Deletes the key on the server without waiting for the reply, tells the coin listeners, then
    /// passes a positive XP or score to DisconnectDataReceivedCallback or keeps both for
    /// RetriggerDCCheck. Example: XP 0 with S 120 is delivered; XP 0 with S 0 is dropped.
    /// </summary>
    void CheckDisconnectData(Dictionary<string, UserDataRecord> data)
    {
        if (data.ContainsKey(DCDATA))
        {
            //This shouldn't fail, but it may fail due to other playfab error as
            //this may be called right before we enter a room, which results in us not
            //getting this data, but the data still be persistent on the playfab server.

            UpdateUserDataRequest request = new UpdateUserDataRequest();
            request.KeysToRemove = new List<string>();
            request.KeysToRemove.Add(DCDATA);

            PlayFabClientAPI.UpdateUserData(request, (UpdateUserDataResult x) => { }, (PlayFabError err) => { Debug.Log("Playfab --> Delete disconnect msg error: " + err.ErrorMessage); });


            JSONObject j = new JSONObject(data[DCDATA].Value);

            if (m_currencyChangedDelegates.ContainsKey(CURRENCY_COINS) &&
                m_currencyChangedDelegates[CURRENCY_COINS] != null)
            {
                m_currencyChangedDelegates[CURRENCY_COINS]();
            }

            int dcxp = j["XP"].AsInt;
            int dcscore = j["S"].AsInt;

            if (dcxp > 0 || dcscore > 0)
            {
                if (DisconnectDataReceivedCallback != null)
                {
                    DisconnectDataReceivedCallback(dcxp, dcscore);
                }
                else
                {
                    m_haveDCData = true;
                    m_DCScore = dcscore;
                    m_DCXP = dcxp;
                }
            }
        }
    }

    /// <summary>
    /// Disconnect values held until a listener calls RetriggerDCCheck.
    /// </summary>
    bool m_haveDCData;
    int m_DCScore = 0;
    int m_DCXP = 0;

    /// <summary>
    /// Delivers the held disconnect values once; the flag is cleared before the callback check.
    /// </summary>
    public void RetriggerDCCheck()
    {
        if (m_haveDCData)
        {
            m_haveDCData = false;
            if (DisconnectDataReceivedCallback != null)
            {
                DisconnectDataReceivedCallback(m_DCXP, m_DCScore);
            }
        }
    }

    void OnDisconnectDataError(PlayFabError error)
    {
        Debug.Log("Playfab --> Get disconnect info error: " + error.ErrorMessage);
    }

    /// <summary>
    /// Balances by currency ID, replaced by the dictionary from each user-info reply.
    /// </summary>
    Dictionary<string, int> m_currencies = new Dictionary<string, int>();

    /// <summary>
    /// CloudScript function that UploadCar calls.
    /// </summary>
    private readonly string CLOUDSCRIPT_FUNCTION_UPLOAD_CAR = "uploadCarWithPerks";
    /// <summary>
    /// Currency IDs as they appear in PlayFab's virtual currency maps. GetCurrency and AddXP handle
    /// CURRENCY_XP in their own way.
    /// </summary>
    public readonly string CURRENCY_COINS = "CN";
    public readonly string CURRENCY_GEMS = "GM";
    public readonly string CURRENCY_XP = "XP";

    /// <summary>
    /// Throws until user info has added the coin and gem entries.
    /// </summary>
    public int Coins { get { return m_currencies[CURRENCY_COINS]; } }

    public int Gems { get { return m_currencies[CURRENCY_GEMS]; } }

    /// <summary>
    /// For the XP ID this returns the level, not the points; an unknown ID gives 0.
    /// </summary>
    public int GetCurrency(string ID)
    {
        if (ID == CURRENCY_XP)
        {
            return m_XPLevel;
        }

        if (!m_currencies.ContainsKey(ID))
        {
            return 0;
        }

        return m_currencies[ID];
    }

    public int XPLevel { get { return m_XPLevel; } }

    /// <summary>
    /// Fraction of the current level. Example with the defaults: level 2 with 90 points gives 90 /
    /// 400 = 0.225.
    /// </summary>
    public float XPProgress { get { return m_xpPoints / XPPointsForLevel(XPLevel); } }

    /// <summary>
    /// Same fraction for any level and point count.
    /// </summary>
    public float XPProgressFor(int level, int val)
    {
        return (float)val / XPPointsForLevel(level);

    }

    /// <summary>
    /// False for an unknown ID; true when the balance equals the amount.
    /// </summary>
    public bool HasCurrency(string ID, int amount)
    {
        if (!m_currencies.ContainsKey(ID))
        {
            return false;
        }

        if (m_currencies[ID] < amount)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The callback travels as custom data and gets either the accepted name and true, or an empty
    /// string and false.
    /// </summary>
    public void AttemptSetNickname(string nicknameAttempt, Action<string, bool> resultCallback)
    {
        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest();
        request.DisplayName = nicknameAttempt;
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnUsernameSet, OnUsernameFailed, resultCallback);
    }

    void Update()
    {
    }

    public void OnUsernameSet(UpdateUserTitleDisplayNameResult result)
    {
        m_nickname = result.DisplayName;

        ((Action<string, bool>)result.CustomData)(result.DisplayName, true);
    }

    public void OnUsernameFailed(PlayFabError error)
    {
        ((Action<string, bool>)error.CustomData)(string.Empty, false);
    }

    /// <summary>
    /// Returns false without a request when the item is not in the catalog or one of its prices
    /// cannot be paid. True means only that a purchase was sent. With several prices, the request
    /// uses the last one enumerated. On success the price is subtracted and the bundled currencies
    /// are added locally. Example: a price of CN 500 with a bundle of GM 10 lowers coins by 500 and
    /// raises gems by 10.
    /// </summary>
    public bool TryPurchaseCurrency(string ID, Action<bool> callback)
    {
        var cItem = m_catalogItems.Find(x => x.ItemId.Equals(ID));
        if (cItem != null)
        {
            PurchaseItemRequest req = new PurchaseItemRequest();
            req.ItemId = ID;
            req.CatalogVersion = m_catalogVersion;
            foreach (string key in cItem.VirtualCurrencyPrices.Keys)
            {
                if (!HasCurrency(key, (int)cItem.VirtualCurrencyPrices[key]))
                    return false;
                req.Price = (int)cItem.VirtualCurrencyPrices[key];
                req.VirtualCurrency = key;
            }

            PlayFabClientAPI.PurchaseItem(req, (result) =>
            {

                if (result.Items != null)
                {
                    AddCurrency(req.VirtualCurrency, -req.Price);
                    foreach (var v in cItem.Bundle.BundledVirtualCurrencies.Keys)
                    {
                        AddCurrency(v, (int)cItem.Bundle.BundledVirtualCurrencies[v]);
                    }
                }

                callback(result.Items != null);
            }, (x) =>
            {
                callback(false);
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Points within the current level, from XPCurrent read-only data and from AddXP.
    /// </summary>
    float m_xpPoints;

    /// <summary>
    /// Unity passes false on resume. Title data and news are fetched again when more than
    /// m_titleDataWaitTime minutes have passed since the last title data.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            if (DateTime.Now.Subtract(m_lastReceivedTitleData).TotalMinutes > m_titleDataWaitTime)
            {
                RequestTitleData();
                RequestTitleNews();
            }
        }
    }

    /// <summary>
    /// Sends the result to OnCloudSuccess and OnCloudError with no callback.
    /// </summary>
    void CallCloudscript(string name, object parameter = null)
    {
        CallCloudscript(name, parameter, OnCloudSuccess, OnCloudError);
    }

    /// <summary>
    /// Passes the callback as custom data so OnCloudSuccess and OnCloudError can cast it back.
    /// </summary>
    void CallCloudscript(string name, object parameter, Action<bool> callback)
    {
        CallCloudscript(name, parameter, OnCloudSuccess, OnCloudError, callback);
    }

    /// <summary>
    /// Every CloudScript call goes through here. A script error, or a reply object with success set
    /// to false, calls fail with null instead of a PlayFabError, so every fail handler must accept
    /// null. A reply with no success field counts as success.
    /// </summary>
    void CallCloudscript(string name, object parameter, Action<ExecuteCloudScriptResult> success, Action<PlayFabError> fail, object customData = null)
    {
        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
        {
            FunctionName = name,
            FunctionParameter = parameter
        }, result =>
        {
            if (result.Error != null)
            {
                Debug.LogError("Cloudscript " + result.FunctionName + " returned error: " + result.Error);
                fail(null);
            }
            else
            {
                //ExecuteCloudScriptResult sucks at handling custom user serialization
                bool failed = false;
                if (result.FunctionResult != null)
                {
                    JsonObject root = result.FunctionResult as JsonObject;
                    object successValue = null;
                    if(root.TryGetValue("success", out successValue))
                    {
                        if (!((bool)successValue))
                        {
                            failed = true;
                        }
                    }
                }

                if (failed)
                {
                    Debug.LogError("Cloudscript " + result.FunctionName + " returned non-true success value!");
                    fail(null);
                }
                else
                {
                    success(result);
                }
            }
        }, error =>
        {
            fail(error);
        }, customData);
    }

    /// <summary>
    /// Shape of a rolled car in CloudScript replies. It is read with JsonUtility, so the field
    /// names must match the reply keys.
    /// </summary>
    [Serializable]
    public class JSONCarResult
    {
        public string item;
        public string body;
        public string components;
        public string custom;
        public string facade;
        public string perks;
        public string statistics;
        public string rarity;
    }

    /// <summary>
    /// Shape of the balance update carried inside CloudScript replies.
    /// </summary>
    [Serializable]
    class JSONCurrencyResult
    {
        public string currencyKey = string.Empty;
        public int currencyAmount;
    }

    /// <summary>
    /// Sets the balance the server reports, rather than adding to it, and tells that currency's
    /// listeners. Example: currencyKey GM with currencyAmount 42 makes gems 42. A reply without a
    /// coin or gem key changes nothing.
    /// </summary>
    void HandleCurrencyResult(string JSONString)
    {
        JSONCurrencyResult result = JsonUtility.FromJson<JSONCurrencyResult>(JSONString);
        if (result.currencyKey != CURRENCY_COINS && result.currencyKey != CURRENCY_GEMS)
        {
            //This method is just here to check for currencies changes where we don't have interface behind it, such as Coins and Gems.
            return;
        }

        m_currencies[result.currencyKey] = result.currencyAmount;
        if (m_currencyChangedDelegates.ContainsKey(result.currencyKey) && m_currencyChangedDelegates[result.currencyKey] != null)
        {
            m_currencyChangedDelegates[result.currencyKey]();
        }
    }

    /// <summary>
    /// For replies that pass the wrapper's checks, it applies any reported balance and reports true
    /// to the optional callback. With no function result it reports true without touching balances.
    /// </summary>
    void OnCloudSuccess(ExecuteCloudScriptResult result)
    {
        if (result.Error != null)
        {
            Debug.Log(result.Error.Message);
            Debug.Log(result.Error.StackTrace);

            if (result.CustomData != null)
            {
                ((Action<bool>)result.CustomData)(false);
            }
        }
        else
        {
            if (result.FunctionResult != null)
            {
                JsonObject root = result.FunctionResult as JsonObject;

                bool failed = false;
                if (root != null)
                {
                    object successValue = null;
                    if (root.TryGetValue("success", out successValue))
                    {
                        failed = !((bool)successValue);
                    }
                    if (failed)
                    {
                        ((Action<bool>)result.CustomData)(false);
                    }
                    else
                    {
                        HandleCurrencyResult(root.ToString());
                        if (result.CustomData != null)
                        {
                            ((Action<bool>)result.CustomData)(true);
                        }
                    }
                }
            }
            else
            {
                if (result.CustomData != null)
                {
                    ((Action<bool>)result.CustomData)(true);
                }
            }
        }
    }

    /// <summary>
    /// Only a non-null error that carries custom data reaches a callback.
    /// </summary>
    void OnCloudError(PlayFabError error)
    {
        if (error != null)
        {
            if (error.CustomData != null)
            {
                ((Action<bool>)error.CustomData)(false);
            }
        }
    }

    /// <summary>
    /// No callback is passed, and the reply is not waited on.
    /// </summary>
    public void SelectCar(string newCar)
    {
        CallCloudscript("selectCar", new { id = newCar });
    }

    /// <summary>
    /// Sends the car's custom data as nine comma-separated fields, and a team of -1 is sent as 0.
    /// Example: color 2, wheels 1, aerial 0, decal 3, garage slot 4, team 1 and horn 0 give
    /// 2,1,0,3,4,-1,-1,1,0.
    /// </summary>
    public void UpdateCar(CarInstanceDefinition carDefinition)
    {
        int team = carDefinition.m_team;
        if (team == -1)
        {
            Debug.LogWarning("Team was -1, forcing to 0!");
            team = 0;
        }
        string customData = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", carDefinition.m_color, carDefinition.m_wheels, carDefinition.m_aerial, carDefinition.m_decal, carDefinition.m_garageIndex, -1, -1, team, carDefinition.m_horn);
        CallCloudscript("updateCar", new { playFabID = carDefinition.m_playfabID, playFabCustomData = customData });
    }

    /// <summary>
    /// The reply's item name goes to the callback with true, and the balance update comes from the
    /// same reply.
    /// </summary>
    public void PurchaseContainer(string name, Action<string, bool> callback)
    {
        CallCloudscript("purchaseContainer", new { ID = name, CV = m_catalogVersion}, 
        (ExecuteCloudScriptResult result) =>
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;

            HandleCurrencyResult(jsonResult.ToString());

            object ob = null;
            jsonResult.TryGetValue("item", out ob);

            Debug.Log("Server is giving us " + ((string)ob));
            callback((string)ob, true);
        }, (PlayFabError error) =>
        {
            callback(string.Empty, false);
        }, callback);
    }

    /// <summary>
    /// Advances the doubler counter only after a reply that has a result, which moves
    /// NextDoublerAdReward to the next step. The coins value is unboxed as ulong.
    /// </summary>
    public void WatchDoublerAdCloudscript(Action<bool, int> callback)
    {
        CallCloudscript("watchDoublerAd", null, 
        (ExecuteCloudScriptResult result) =>
        {
            if (result.FunctionResult == null)
            {
                callback(false, 0);
                return;
            }
            
            JsonObject jsonResult = result.FunctionResult as JsonObject;
            m_doublerAdsWatched++;
            
            object coins = null;
            jsonResult.TryGetValue("coins", out coins);

            callback(true, (int)(ulong)coins);
        }, (PlayFabError error) =>
        {
            callback(false, 0);
        });
    }

    /// <summary>
    /// Runs the named CloudScript and adds every car in the reply's cars array, copying each car's
    /// carData values as strings into the instance's custom data.
    /// </summary>
    public void CallPackUnpack(string function, Action<bool> callback)
    {
        CallCloudscript(function, null,
            (ExecuteCloudScriptResult result) =>
            {
                if (result.FunctionResult == null)
                {
                    callback(false);
                    return;
                }

                JsonObject jsonResult = (JsonObject)result.FunctionResult;
                JsonArray jsonArray = (JsonArray)jsonResult["cars"];
                for (int i = 0; i < jsonArray.Count; ++i)
                {
                    JsonObject jsonObject = (JsonObject)jsonArray[i];
                    ItemInstance item = new ItemInstance();
                    object ob;
                    jsonObject.TryGetValue("ID", out ob);
                    object carData;
                    jsonObject.TryGetValue("carData", out carData);
                    item.ItemInstanceId = ob as string;
                    item.CustomData = new Dictionary<string, string>();

                    foreach (string key in ((JsonObject)carData).Keys)
                    {
                        object carDataOb;
                        ((JsonObject)carData).TryGetValue(key, out carDataOb);
                        item.CustomData.Add(key, carDataOb as string);
                    }
                    
                    CarInstanceDefinition def = Bootstrap.Instance.InventoryManager.AddInventoryCar(item);
                        
                    if (i == 1) // switch to the second
                    {
                        UISwitchCars switchCars = FindObjectOfType<UISwitchCars>();
                        switchCars.SwitchCar(def);
                    }
                }

                callback(true);
            }, (PlayFabError error) => { callback(false); });
    }

    /// <summary>
    /// Adds the rolled car, applies the balance update and counts the car toward its category,
    /// which may set an UnlockCat flag.
    /// </summary>
    public void PurchaseCarContainer(string name, Action<JSONCarResult, bool> resultCallback)
    {
        CallCloudscript("rollNewCar", new { ID = name, CV = m_catalogVersion },
                        (ExecuteCloudScriptResult result) =>
                        {
                            JsonObject jsonResult = (JsonObject)result.FunctionResult;
                            
                            JSONCarResult value = JsonUtility.FromJson<JSONCarResult>(jsonResult.ToString());
                            HandleCurrencyResult(jsonResult.ToString());
                            
                            CarInstanceDefinition instance = Bootstrap.Instance.InventoryManager.AddInventoryCar(value);
                            AddCarForCategory(instance);
                            resultCallback(value, true);

                        }, (PlayFabError error) =>
                        {
                            resultCallback(null, false);
                        });
    }

    /// <summary>
    /// Sends the serialized definition. When the reply holds both ID and carData, the car is added,
    /// the UI switches to it and the callback gets true.
    /// </summary>
    public void UploadCar(CarInstanceDefinition definition, Action<bool> callback = null)
    {
        string uploadString = definition.Serialize();
        CallCloudscript(CLOUDSCRIPT_FUNCTION_UPLOAD_CAR, new { definition = uploadString },
                        (ExecuteCloudScriptResult result) =>
                        {
                            JsonObject jsonResult = result.FunctionResult as JsonObject;
                            object id;
                            object carData;

                            if (jsonResult != null && jsonResult.TryGetValue("ID", out id) && jsonResult.TryGetValue("carData", out carData))
                            {
                                ItemInstance item = new ItemInstance();
                                item.ItemInstanceId = id as string;

                                JsonObject jsonObject = carData as JsonObject;
                                item.CustomData = new Dictionary<string, string>();

                                foreach (string key in jsonObject.Keys)
                                {
                                    item.CustomData.Add(key, jsonObject[key] as string);
                                }

                                CarInstanceDefinition def = Bootstrap.Instance.InventoryManager.AddInventoryCar(item);

                                UISwitchCars switchCars = FindObjectOfType<UISwitchCars>();
                                switchCars.SwitchCar(def);

                                if (callback != null)
                                {
                                    callback(true);
                                }
                            }
                        }, (PlayFabError error) => { if (callback != null) callback(false); });
    }

    /// <summary>
    /// The callback travels as custom data for the success handler, and the error lambda captures
    /// it directly.
    /// </summary>
    public void CollectTournamentReward(string tournamentId, Action<bool, int, int, CarInstanceDefinition> callback)
    {
        CallCloudscript("collectReward", new { tournamentId = tournamentId },
            OnCollectTournamentRewardSuccess, (PlayFabError error) => { callback(false, 0, 0, null); }, callback);
    }

    /// <summary>
    /// Reads coins and gems, unboxed as ulong, plus an optional item ID and an optional car. The
    /// item is equipped on the new car when there is one, otherwise on the current car, and that
    /// car's custom data is uploaded.
    /// </summary>
    private void OnCollectTournamentRewardSuccess(ExecuteCloudScriptResult result)
    {
        if (result.FunctionResult == null)
        {
            ((Action<bool, int, int, CarInstanceDefinition>)result.CustomData)(false, 0, 0, null);
            return;
        }

        JsonObject jsonResult = (JsonObject)result.FunctionResult;

        object successValue = null;
        jsonResult.TryGetValue("success", out successValue);
        if ((bool)successValue)
        {
            object obj_coins;
            object obj_gems;
            object obj_item;
            object obj_car;

            CarInstanceDefinition car = null;
            
            jsonResult.TryGetValue("coins", out obj_coins);
            jsonResult.TryGetValue("gems", out obj_gems);
            jsonResult.TryGetValue("item", out obj_item);
            jsonResult.TryGetValue("car", out obj_car);

            int coins = (int)(ulong)obj_coins;
            int gems = (int)(ulong)obj_gems;
            EquipItemProperties item = null;
            if (obj_item != null && ((string)obj_item) != string.Empty)
            {
                item = Bootstrap.Instance.InventoryManager.AddItem((string)obj_item);
            }

            if (obj_car != null)
            {
                JsonObject jsonObject = (JsonObject)obj_car;
                ItemInstance instance = new ItemInstance();
                object id;
                jsonObject.TryGetValue("ID", out id);
                object carData;
                jsonObject.TryGetValue("carData", out carData);
                instance.ItemInstanceId = id as string;
                instance.CustomData = new Dictionary<string, string>();

                foreach (string key in ((JsonObject)carData).Keys)
                {
                    object carDataOb;
                    ((JsonObject)carData).TryGetValue(key, out carDataOb);
                    instance.CustomData.Add(key, carDataOb as string);
                }

                car = Bootstrap.Instance.InventoryManager.AddInventoryCar(instance);

                if (obj_item != null && ((string)obj_item) != string.Empty)
                {
                    Bootstrap.Instance.InventoryManager.EquipItem(item, car);
                    car.UploadCustomToPlayfab();
                }
            }
            else
            {
                if (item != null)
                {
                    Bootstrap.Instance.InventoryManager.EquipItem(item, null);
                    Bootstrap.Instance.InventoryManager.CurrentCar.UploadCustomToPlayfab();
                }
            }
            
            ((Action<bool, int, int, CarInstanceDefinition>)result.CustomData)(true, coins, gems, car);
        }
        else
        {
            ((Action<bool, int, int, CarInstanceDefinition>)result.CustomData)(false, 0, 0, null);
        }
    }

    /// <summary>
    /// A null callback is allowed here.
    /// </summary>
    public void RemoveInventoryItem(string itemID, Action<bool> resultCallback)
    {
        CallCloudscript("scrapCar", new { ID = itemID }, (ExecuteCloudScriptResult result) =>
        {
            if (resultCallback != null)
            {
                resultCallback(true);
            }
        }, (PlayFabError error) =>
        {
            if (resultCallback != null)
            {
                resultCallback(false);
            }
        });
    }

    /// <summary>
    /// Applies the balance update and adds one slot locally after the server reply.
    /// </summary>
    public void BuySlot(Action<bool> callback)
    {
        CallCloudscript("buySlot", new { nextCV = m_catalogVersion }, (ExecuteCloudScriptResult result) =>
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;

            HandleCurrencyResult(jsonResult.ToString());
            Bootstrap.Instance.InventoryManager.AddExtraSlot(1);
            callback(true);
        }, (PlayFabError error) =>
        {
            callback(false);
        });
    }

    /// <summary>
    /// The callback runs before the shop ad count and date from the reply are passed to the ad
    /// manager.
    /// </summary>
    public void WatchAd(Action<bool> callback)
    {
        CallCloudscript("watchAd", null, (ExecuteCloudScriptResult result) =>
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;

            object watchedAds = null;
            jsonResult.TryGetValue("watched", out watchedAds);

            object currentDate = null;
            jsonResult.TryGetValue("currentDate", out currentDate);

            callback(true);

            if (watchedAds != null && currentDate != null)
            {
                Bootstrap.Instance.AdManager.SetAdsWatched("Shop", (int)(ulong)watchedAds, (string)currentDate);
            }
        }, (PlayFabError error) =>
        {
            callback(false);
        });
    }

    /// <summary>
    /// On success:true the team becomes the tutorial join team, which is then reset to -1; the
    /// rolled car is added and counted, and the tutorial is marked as done.
    /// </summary>
    void OnTutorialSuccess(ExecuteCloudScriptResult result)
    {
        if (result.Error != null)
        {
            if (result.CustomData != null)
            {
                ((Action<JSONCarResult, bool>)result.CustomData)(null, false);
            }
        }
        else
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;

            object successValue = null;
            jsonResult.TryGetValue("success", out successValue);
            if ((bool)successValue)
            {
                JSONCarResult value = JsonUtility.FromJson<JSONCarResult>(jsonResult.ToString());
                m_team = Bootstrap.Instance.m_tutorialJoinTeam;
                Bootstrap.Instance.m_tutorialJoinTeam = -1;
                CarInstanceDefinition instance = Bootstrap.Instance.InventoryManager.AddInventoryCar(value);
                AddCarForCategory(instance);
                m_doneTutorial = true;
                ((Action<JSONCarResult, bool>)result.CustomData)(value, (bool)successValue);
            }
            else
            {
                ((Action<JSONCarResult, bool>)result.CustomData)(null, false);
            }
        }
    }

    /// <summary>
    /// Handles finishTutorialNew: the granted car arrives as an ID plus a carData object, and is
    /// added and selected.
    /// </summary>
    void OnTutorialNewSuccess(ExecuteCloudScriptResult result)
    {
        if (result.Error != null)
        {
            if (result.CustomData != null)
            {
                ((Action<bool>)result.CustomData)(false);
            }
        }
        else
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;

            object successValue = null;
            jsonResult.TryGetValue("success", out successValue);
            if ((bool)successValue)
            {
                m_team = Bootstrap.Instance.m_tutorialJoinTeam;
                Bootstrap.Instance.m_tutorialJoinTeam = -1;

                JsonObject jsonObject = (JsonObject)jsonResult["car"];
                ItemInstance instance = new ItemInstance();
                object id;
                jsonObject.TryGetValue("ID", out id);
                object carData;
                jsonObject.TryGetValue("carData", out carData);
                instance.ItemInstanceId = id as string;
                instance.CustomData = new Dictionary<string, string>();

                foreach (string key in ((JsonObject)carData).Keys)
                {
                    object carDataOb;
                    ((JsonObject)carData).TryGetValue(key, out carDataOb);
                    instance.CustomData.Add(key, carDataOb as string);
                }

                CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.AddInventoryCar(instance);
                Bootstrap.Instance.InventoryManager.SelectCar(instance.ItemInstanceId);
                m_doneTutorial = true;
                ((Action<bool>)result.CustomData)((bool)successValue);
            }
            else
            {
                ((Action<bool>)result.CustomData)(false);
            }
        }
    }

    /// <summary>
    /// The index goes to the server as fakeIndex.
    /// </summary>
    public void FinishTutorialNew(int index, Action<bool> callback)
    {
        CallCloudscript("finishTutorialNew", new { fakeIndex = index, nextCV = m_catalogVersion },
                OnTutorialNewSuccess, (PlayFabError error) => { callback(false); }, callback);
    }

    /// <summary>
    /// Sends the join team chosen in Bootstrap, which OnTutorialSuccess then takes on locally.
    /// </summary>
    public void FinishTutorial(Action<JSONCarResult, bool> callback)
    {
        CallCloudscript("finishTutorial", new { tutorialJoinTeam = Bootstrap.Instance.m_tutorialJoinTeam, nextCV = m_catalogVersion },
                OnTutorialSuccess, (PlayFabError error) => { callback(null, false); }, callback);
    }

    /// <summary>
    /// Counts one more purchase in the car's category. Example: a rule needing 5 cars sets its flag
    /// when the count goes from 4 to 5, not when it goes from 5 to 6.
    /// </summary>
    private void AddCarForCategory(CarInstanceDefinition car)
    {
        if (!m_carCategoriesPurchased.ContainsKey(car.m_carMakeAndModel.m_shopCategory))
        {
            m_carCategoriesPurchased.Add(car.m_carMakeAndModel.m_shopCategory, 0);
        }

        m_carCategoriesPurchased[car.m_carMakeAndModel.m_shopCategory]++;
        //Check if this purchase unlocked a new shop category
        foreach (KeyValuePair<string, ShopCategoryUnlockData> kvp in m_categoryUnlockData)
        {
            //Make sure the category changed, but also make sure its not unlocked by previous category upload
            if (kvp.Value.m_requiredClass == car.m_carMakeAndModel.m_shopCategory &&
                kvp.Value.m_requiredAmount == m_carCategoriesPurchased[car.m_carMakeAndModel.m_shopCategory])
            {
                PlayerPrefs.SetInt("UnlockCat_" + kvp.Key, 1);
            }
        }
    }

    /// <summary>
    /// No callback is passed, and the reply is not waited on.
    /// </summary>
    public void OnCombo(string str)
    {
        CallCloudscript("comboUpdate", new { combo = str });
    }

    void GiveCoinForShareCloudscript(Action<bool> callback)
    {
        CallCloudscript("GiveCoinForShare", null,
                OnCoinShareSuccess, (PlayFabError error) => { callback(false); }, callback);
    }

    /// <summary>
    /// Adds m_coinsForShare locally on success:true, and takes the server's currentDate as the
    /// share date whether or not the reward was granted.
    /// </summary>
    void OnCoinShareSuccess(ExecuteCloudScriptResult result)
    {
        JsonObject jsonResult = (JsonObject)result.FunctionResult;
        if (result.Error == null)
        {
            object successValue = null;
            object currentDate = null;
            jsonResult.TryGetValue("success", out successValue);
            jsonResult.TryGetValue("currentDate", out currentDate);
            if ((bool)successValue)
            {
                AddCurrency(CURRENCY_COINS, m_coinsForShare);
                ((Action<bool>)result.CustomData)(true);
            }
            else
            {
                ((Action<bool>)result.CustomData)(false);
            }
            if (currentDate != null)
            {
                m_sharingCoinsDateTime = int.Parse((string)currentDate);
            }
        }
        else
        {
            ((Action<bool>)result.CustomData)(false);
        }
    }

    /// <summary>
    /// On success the callback gets the car ID, the new rarity and the perk.
    /// </summary>
    public void UpgradeCar(string carPlayfabID, Action<bool, string, string, string> callback)
    {
        CallCloudscript("upgradeCar", new { ID = carPlayfabID, CV = m_catalogVersion },
                OnUpgradeCarSuccess, (PlayFabError PlayFabError) => { callback(false, string.Empty, string.Empty, string.Empty); }, callback);
    }

    /// <summary>
    /// Applies the upgrade to the local car found by itemID: the new rarity, the perkSlot appended
    /// to the slot string, and the perk added to the list.
    /// </summary>
    void OnUpgradeCarSuccess(ExecuteCloudScriptResult result)
    {
        JsonObject jsonResult = (JsonObject)result.FunctionResult;
        if (result.Error == null)
        {
            object ob = null;
            jsonResult.TryGetValue("success", out ob);
            if ((bool)ob)
            {
                object ob2 = null;
                object ob3 = null;
                object ob4 = null;
                object ob5 = null;
                jsonResult.TryGetValue("itemID", out ob2);
                jsonResult.TryGetValue("rarity", out ob3);
                jsonResult.TryGetValue("perk", out ob4);
                jsonResult.TryGetValue("perkSlot", out ob5);

                HandleCurrencyResult(jsonResult.ToString());
                CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.Find((string)ob2);
                car.m_rarity = (string)ob3;
                //Only time we add a perk via server is when we add a locked slot instead.
                car.m_perkSlots += (string)ob5;
                car.m_perks.Add((string)ob4);
                ((Action<bool, string, string, string>)result.CustomData)(true, (string)ob2, (string)ob3, (string)ob4);
            }
            else
            {
                ((Action<bool, string, string, string>)result.CustomData)(false, string.Empty, string.Empty, string.Empty);
            }
        }
        else
        {
            ((Action<bool, string, string, string>)result.CustomData)(false, string.Empty, string.Empty, string.Empty);
        }
    }

    public void ClaimDailyReward(Action<bool, DailyRewardManager.Reward, int> callback)
    {
        CallCloudscript("claimDailyReward", new { nextCV = m_catalogVersion },
            OnClaimRewardSuccess, (PlayFabError PlayFabError) => { callback(false, null, 0); }, callback);
    }

    /// <summary>
    /// On success:true it reloads the daily reward schedule from NextList and NextDate, refreshes
    /// notifications and builds the reward; when Car is a non-empty object, the car is added and
    /// attached to the reward. The Index value goes to the callback.
    /// </summary>
    void OnClaimRewardSuccess(ExecuteCloudScriptResult result)
    {
        if (result.Error == null)
        {
            JsonObject jsonResult = (JsonObject)result.FunctionResult;
            object successValue = null;
            jsonResult.TryGetValue("success", out successValue);
            if ((bool)successValue)
            {
                object rewardValue = null;
                object nextList = null;
                object nextDate = null;
                object indexValue = null;
                object carValue = null;
                jsonResult.TryGetValue("Reward", out rewardValue);
                jsonResult.TryGetValue("NextList", out nextList);
                jsonResult.TryGetValue("NextDate", out nextDate);
                jsonResult.TryGetValue("Index", out indexValue);
                jsonResult.TryGetValue("Car", out carValue);
                
                
                Bootstrap.Instance.DailyRewardManager.LoadPlayerData((nextList as JsonArray).ToString(), nextDate as string);
                
                Bootstrap.Instance.NotificationManager.UpdateNotifications();
                
                DailyRewardManager.Reward reward = Bootstrap.Instance.DailyRewardManager.FromPlayfab(rewardValue as string);
                if (carValue != null && ((carValue as JsonObject).Count != 0))
                {
                    JSONCarResult cardata = JsonUtility.FromJson<JSONCarResult>((carValue as JsonObject).ToString());
                    Debug.Log(string.Format("Server is giving us {0}:{1}:{2}:{3}", cardata.body, cardata.custom, cardata.custom, cardata.facade, cardata.perks));
                    reward.m_car = Bootstrap.Instance.InventoryManager.AddInventoryCar(cardata);
                    AddCarForCategory(reward.m_car);
                }
                ((Action<bool, DailyRewardManager.Reward, int>)result.CustomData)(true, reward, (int)(ulong)indexValue);
            }
            else
            {
                ((Action<bool, DailyRewardManager.Reward, int>)result.CustomData)(false, null, 0);
            }
        }
        else
        {
            ((Action<bool, DailyRewardManager.Reward, int>)result.CustomData)(false, null, 0);
        }
    }

    /// <summary>
    /// Moves to the server's new mission index and sets local progress back to 0.
    /// </summary>
    public void SwapMission(Action<bool> callback)
    {
        CallCloudscript("swapMission", null, (ExecuteCloudScriptResult result) =>
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;
            
            object newMissionIndex = null;
            jsonResult.TryGetValue("newMissionIndex", out newMissionIndex);
            Bootstrap.Instance.MissionManager.CurrentMissionIndex = (int)(ulong)newMissionIndex;
            Bootstrap.Instance.MissionManager.AssumedExtraProgress = 0;
            Bootstrap.Instance.MissionManager.Progress = 0;
            callback(true);
        }, (PlayFabError PlayFabError) =>
        {
            callback(false);
        });
    }

    /// <summary>
    /// The mission manager is told only after the server confirms the renewal.
    /// </summary>
    public void NextMissionCapped(Action<bool> callback)
    {
        CallCloudscript("missionAdRenew", null, (ExecuteCloudScriptResult result) =>
        {            
            Bootstrap.Instance.MissionManager.WatchedAdForNextMission();
            callback(true);
        }, (PlayFabError PlayFabError) =>
        {
            callback(false);
        });
    }

    /// <summary>
    /// Replies and errors are ignored.
    /// </summary>
    public void DebugSetMissionTo(int index)
    {
        CallCloudscript("missionDebugSet", new {index = index},
            (ExecuteCloudScriptResult result) =>
            {
            }, (PlayFabError PlayFabError) =>
            {
            });
    }

    /// <summary>
    /// Reloads the schedule from the reply and reports the Gems value to the callback.
    /// </summary>
    public void SellDailyReward(Action<bool, int> callback)
    {
        CallCloudscript("sellDailyReward", null, (ExecuteCloudScriptResult result) =>
        {
            JsonObject jsonResult = result.FunctionResult as JsonObject;

            object gems = null;
            jsonResult.TryGetValue("Gems", out gems);
            object nextList = null;
            jsonResult.TryGetValue("NextList", out nextList);
            object nextDate = null;
            jsonResult.TryGetValue("NextDate", out nextDate);
            Bootstrap.Instance.DailyRewardManager.LoadPlayerData((nextList as JsonArray).ToString(), nextDate as string);

            callback(true, (int)(ulong)gems);
        }, (PlayFabError PlayFabError) =>
        {
            callback(false, 0);
        });
    }

    /// <summary>
    /// Validates a Google Play receipt. The receipt JSON holds a Payload string; its escaped
    /// backslashes and quotes are undone before it is parsed for the json and signature fields,
    /// which get the same unescaping plus \/ turned into /. The price becomes whole hundredths, so
    /// 4.99 gives 499. A holder with the callbacks and retry data travels as custom data.
    /// </summary>
    public void ValidateReceipt(string receipt, string currency, decimal price, int gems, Action<object> success, Action<object, PlayFabError> failure, object custom = null)
    {
        ValidateReceiptHolder holder = new ValidateReceiptHolder();
        holder.m_failure = failure;
        holder.m_success = success;
        holder.m_receipt = receipt;
        holder.m_currency = currency;
        holder.m_gems = gems;
        holder.m_price = (int)(price * 100m);
        holder.m_custom = custom;
        
        JSONObject j = new JSONObject(receipt);
        string payload = j["Payload"].AsString;
        
        payload = payload.Replace("\\\\", "\\");
        payload = payload.Replace("\\\"", "\"");

        ValidateGooglePlayPurchaseRequest request = new ValidateGooglePlayPurchaseRequest();
        var jObj = new JSONObject(payload);
        request.ReceiptJson = jObj["json"].AsString.Replace("\\\\", "\\").Replace("\\\"", "\"").Replace("\\/", "/");
        request.Signature = jObj["signature"].AsString.Replace("\\\\", "\\").Replace("\\\"", "\"").Replace("\\/", "/");
        request.CurrencyCode = currency;
        request.PurchasePrice = (uint)(price * 100m);

        PlayFabClientAPI.ValidateGooglePlayPurchase(request, OnSuccessGoogle, OnValidateReceiptError, holder);
    }

    /// <summary>
    /// Both success handlers set m_hasVTD and pass the holder itself to the success callback.
    /// </summary>
    public void OnSuccessApple(ValidateIOSReceiptResult result)
    {
        m_hasVTD = true;
        ((ValidateReceiptHolder)result.CustomData).m_success(result.CustomData);
    }

    public void OnSuccessGoogle(ValidateGooglePlayPurchaseResult result)
    {
        m_hasVTD = true;
        ((ValidateReceiptHolder)result.CustomData).m_success(result.CustomData);
    }

    public void OnValidateReceiptError(PlayFabError error)
    {
        ValidateReceiptHolder holder = (ValidateReceiptHolder)error.CustomData;
        if (holder.m_custom == null)
        {
            //No additional data passed in, so we definitely aren't retrying this at the moment, make sure we save it to retry later.
            AddFailedReceipt(holder.m_receipt, holder.m_currency, holder.m_price, holder.m_gems);
        }
        // The failure callback also receives the holder.
        holder.m_failure(error.CustomData, error);
    }

    /// <summary>
    /// Request context for one validation. m_custom is null for a new purchase and holds the
    /// ReceiptRetry during a retry.
    /// </summary>
    class ValidateReceiptHolder
    {
        public string m_receipt;
        public string m_currency;
        public int m_price;
        public Action<object> m_success;
        public Action<object, PlayFabError> m_failure;
        public int m_gems;
        public object m_custom;
    }

    /// <summary>
    /// Four parallel lists with one entry per failed receipt at the same index, mirrored in
    /// PlayerPrefs as a FailedReceipts count plus indexed keys.
    /// </summary>
    List<string> m_failedReceipts = new List<string>();
    List<string> m_failedCurrencies = new List<string>();
    List<int> m_failedPrices = new List<int>();
    List<int> m_failedGems = new List<int>();

    /// <summary>
    /// Appends the entry and writes the whole set to PlayerPrefs again.
    /// </summary>
    public void AddFailedReceipt(string receipt, string currency, int price, int gems)
    {
        m_failedReceipts.Add(receipt);
        m_failedCurrencies.Add(currency);
        m_failedPrices.Add(price);
        m_failedGems.Add(gems);

        WriteFailedReceipts();
    }

    /// <summary>
    /// Deletes the indexed keys for the current list length, so it must run before the lists
    /// shrink.
    /// </summary>
    public void ClearPlayerPrefReceipts()
    {
        for (int i = 0; i < m_failedReceipts.Count; ++i)
        {
            PlayerPrefs.DeleteKey("FailedReceipt" + i);
            PlayerPrefs.DeleteKey("FailedCurrency" + i);
            PlayerPrefs.DeleteKey("FailedPrice" + i);
            PlayerPrefs.DeleteKey("FailedGems" + i);
        }

        PlayerPrefs.DeleteKey("FailedReceipts");
    }

    void WriteFailedReceipts()
    {
        PlayerPrefs.SetInt("FailedReceipts", m_failedReceipts.Count);
        for (int i = 0; i < m_failedReceipts.Count; ++i)
        {
            PlayerPrefs.SetString("FailedReceipt" + i, m_failedReceipts[i]);
            PlayerPrefs.SetString("FailedCurrency" + i, m_failedCurrencies[i]);
            PlayerPrefs.SetInt("FailedPrice" + i, m_failedPrices[i]);
            PlayerPrefs.SetInt("FailedGems" + i, m_failedGems[i]);
        }
    }

    /// <summary>
    /// Reads the saved set back after each login; a missing count key means an empty set.
    /// </summary>
    void LoadFailedReceipts()
    {
        m_failedReceipts.Clear();
        m_failedCurrencies.Clear();
        m_failedPrices.Clear();
        m_failedGems.Clear();

        if (!PlayerPrefs.HasKey("FailedReceipts"))
        {
            Debug.Log("No items in receipts");
            return;
        }

        int count = PlayerPrefs.GetInt("FailedReceipts");
        for (int i = 0; i < count; ++i)
        {
            m_failedReceipts.Add(PlayerPrefs.GetString("FailedReceipt" + i));
            m_failedCurrencies.Add(PlayerPrefs.GetString("FailedCurrency" + i));
            m_failedPrices.Add(PlayerPrefs.GetInt("FailedPrice" + i));
            m_failedGems.Add(PlayerPrefs.GetInt("FailedGems" + i));
        }

        Debug.Log("Loaded " + count + " items");
    }

    public int FailedReceiptCount { get { return m_failedReceipts.Count; } }

    /// <summary>
    /// State of one retry pass: the index being validated and the indices to drop at the end.
    /// </summary>
    class ReceiptRetry
    {
        public Action<int, int> m_callback;
        public int m_index;
        public List<int> m_succeeded = new List<int>();
    }

    /// <summary>
    /// Validates the saved receipts one at a time, starting at index 0. The list must not be empty,
    /// because the first retry reads entry 0 directly. The callback gets the number removed and the
    /// number tried.
    /// </summary>
    public void RetryFailedReceipts(Action<int, int> callback)
    {
        ReceiptRetry retry = new ReceiptRetry();
        retry.m_callback = callback;
        retry.m_index = 0;
            
        RetryFailedReceipt(retry);
    }

    void RetryFailedReceipt(ReceiptRetry currentItem)
    {
        ValidateReceipt(m_failedReceipts[currentItem.m_index], m_failedCurrencies[currentItem.m_index], ((decimal)m_failedPrices[currentItem.m_index]) / 100m, m_failedGems[currentItem.m_index], SuccessRetryReceipt, FailRetryReceipt, currentItem);
    }

    /// <summary>
    /// Adds the saved gems locally and marks the index for removal.
    /// </summary>
    void SuccessRetryReceipt(object custom)
    {
        ValidateReceiptHolder holder = ((ValidateReceiptHolder)custom);
        ReceiptRetry item = ((ReceiptRetry)holder.m_custom);
        AddCurrency(CURRENCY_GEMS, m_failedGems[item.m_index]);
        item.m_succeeded.Add(item.m_index);
        DoneProcessingFailedReceipt(item);
    }

    /// <summary>
    /// A receipt the server reports as already used is also removed, with no gems added; any other
    /// failure keeps it.
    /// </summary>
    void FailRetryReceipt(object custom, PlayFabError error)
    {
        ValidateReceiptHolder holder = ((ValidateReceiptHolder)custom);
        ReceiptRetry item = ((ReceiptRetry)holder.m_custom);
        if (error.Error == PlayFabErrorCode.ReceiptAlreadyUsed)
        {
            item.m_succeeded.Add(item.m_index);
        }
        DoneProcessingFailedReceipt(item);
    }

    /// <summary>
    /// Either starts the next receipt or, after the last one, rebuilds the lists without the
    /// removed entries. Example: three receipts where only index 1 succeeds keep entries 0 and 2
    /// and report (1, 3).
    /// </summary>
    void DoneProcessingFailedReceipt(ReceiptRetry retryItem)
    {
        retryItem.m_index++;
        if (retryItem.m_index == m_failedReceipts.Count)
        {
            //We're done retrying receipts, now lets remove the failed ones from the list
            List<string> newReceipts = new List<string>();
            List<string> newCurrencies = new List<string>();
            List<int> newPrices = new List<int>();
            List<int> newGems = new List<int>();

            for (int i = 0; i < m_failedReceipts.Count; ++i)
            {
                if (!retryItem.m_succeeded.Contains(i))
                {
                    newReceipts.Add(m_failedReceipts[i]);
                    newCurrencies.Add(m_failedCurrencies[i]);
                    newPrices.Add(m_failedPrices[i]);
                    newGems.Add(m_failedGems[i]);
                }
            }

            // Runs while the lists still have the old length, so every old indexed key is deleted
            // before the shorter set is written.
            ClearPlayerPrefReceipts();

            m_failedReceipts = newReceipts;
            m_failedCurrencies = newCurrencies;
            m_failedPrices = newPrices;
            m_failedGems = newGems;

            WriteFailedReceipts();

            retryItem.m_callback(retryItem.m_index - newReceipts.Count, retryItem.m_index);
        }
        else
        {
            RetryFailedReceipt(retryItem);
        }
    }


    /// <summary>
    /// The callback travels as custom data and gets false with null on error.
    /// </summary>
    public void GetLeaderboardAroundPlayer(string name, int count, System.Action<bool, GetLeaderboardAroundPlayerResult> callback)
    {
        GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest();
        request.StatisticName = name;
        request.MaxResultsCount = count;

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, GotLeaderboardAroundPlayer, GetLeaderboardAroundPlayerError, callback);
    }

    void GotLeaderboardAroundPlayer(GetLeaderboardAroundPlayerResult result)
    {
        ((Action<bool, GetLeaderboardAroundPlayerResult>)result.CustomData)(true, result);
    }

    void GetLeaderboardAroundPlayerError(PlayFabError error)
    {
        ((Action<bool, GetLeaderboardAroundPlayerResult>)error.CustomData)(false, null);
    }


    /// <summary>
    /// Position counts from 1, so position 1 starts at leaderboard index 0.
    /// </summary>
    public void GetLeaderboardAroundPosition(string name, int position, Action<bool, GetLeaderboardResult> callback, int amount = 1)
    {
        GetLeaderboardRequest request = new GetLeaderboardRequest();
        request.StatisticName = name;
        request.MaxResultsCount = amount;
        request.StartPosition = position - 1;

        PlayFabClientAPI.GetLeaderboard(request, GotLeaderboard, GetLeaderboardError, callback);
    }

    void GotLeaderboard(GetLeaderboardResult result)
    {
        ((Action<bool, GetLeaderboardResult>)result.CustomData)(true, result);
    }

    void GetLeaderboardError(PlayFabError error)
    {
        ((Action<bool, GetLeaderboardResult>)error.CustomData)(false, null);
    }

    /// <summary>
    /// Links the current Facebook token to this PlayFab account. The callback travels as custom
    /// data and receives two flags, as listed in OnLinkResult.
    /// </summary>
    public void LinkAccounts(Action<bool, bool> callback)
    {
        LinkFacebookAccountRequest request = new LinkFacebookAccountRequest();
        request.AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;

        PlayFabClientAPI.LinkFacebookAccount(request, OnLinkResult, OnLinkError, callback);
    }

    void OnLinkResult(LinkFacebookAccountResult result)
    {
        // Success : false, False
        // X_ACCOUNT_ALREADY_LINKED : false, True
        // Error : false, false

        Debug.Log("Got a result!");
        // Marks the link locally before reporting.
        m_hasFacebook = true;
        ((Action<bool, bool>)result.CustomData)(false, true);
    }

    /// <summary>
    /// When the Facebook account belongs to another PlayFab account, it looks that account up and
    /// fetches its level for display before reporting. An account that is already linked reports
    /// (false, true), and any other error reports (false, false).
    /// </summary>
    void OnLinkError(PlayFabError error)
    {
        if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
        {
            GetPlayFabIDsFromFacebookIDsRequest request = new GetPlayFabIDsFromFacebookIDsRequest();
            request.FacebookIDs = new List<string>();
            request.FacebookIDs.Add(Bootstrap.Instance.FacebookManager.LoggedInID);
            PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(request, OnGetLinkedAccounts, OnGetLinkedAccountsError, error.CustomData);
        }
        else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
        {
            ((Action<bool, bool>)error.CustomData)(false, true);
        }
        else
        {
            ((Action<bool, bool>)error.CustomData)(false, false);
            Debug.Log("Got an error!");
        }
    }

    /// <summary>
    /// Only the first returned ID is used.
    /// </summary>
    void OnGetLinkedAccounts(GetPlayFabIDsFromFacebookIDsResult result)
    {
        Debug.Log("New ID: " + result.Data[0].PlayFabId);

        PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest()
        {
            FunctionName = "getLevelForPlayer",
            FunctionParameter = new
            {
                id = result.Data[0].PlayFabId
            }
        }, OnGetXPForAccount, OnGetLinkedAccountsError, result.CustomData);

    }

    bool m_hasFacebook = false;

    /// <summary>
    /// Set by ForceSwitchCurrentProfile. After that, user-info replies go to the callback in custom
    /// data instead of the connection flags.
    /// </summary>
    bool m_relinkLogIn = false;

    public bool IsFacebookLinked
    {
        get { return m_hasFacebook; }
    }

    void OnGetLinkedAccountsError(PlayFabError error)
    {
        ((Action<bool, bool>)error.CustomData)(false, false);
    }

    /// <summary>
    /// The same link request with ForceLink, which moves the Facebook link to this account.
    /// </summary>
    public void ForceLinkCurrentProfile(Action<bool, bool> callback)
    {
        LinkFacebookAccountRequest request = new LinkFacebookAccountRequest();
        request.AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
        request.ForceLink = true;

        PlayFabClientAPI.LinkFacebookAccount(request, OnLinkResult, OnLinkError, callback);
    }

    /// <summary>
    /// Logs in as the account linked to Facebook. The callback rides in the login result's custom
    /// data through FinishedLoggingIn and RequestUserData to OnUserAccountInfo, which reports
    /// (false, true). The device custom ID is then force-linked to that account, and errors from
    /// that link are ignored.
    /// </summary>
    public void ForceSwitchCurrentProfile(Action<bool, bool> callback)
    {
        LoginWithFacebookRequest request = new LoginWithFacebookRequest();
        request.AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;

        m_relinkLogIn = true;

        PlayFabClientAPI.LoginWithFacebook(request, (LoginResult result) =>
        {
            Bootstrap.Instance.InventoryManager.Reset();
            result.CustomData = callback;
            FinishedLoggingIn(result);

            LinkCustomIDRequest linkRequest = new LinkCustomIDRequest();
            linkRequest.CustomId = PlayerPrefs.GetString("ID");
            linkRequest.ForceLink = true;

            PlayFabClientAPI.LinkCustomID(linkRequest, (LinkCustomIDResult resultLink) =>
            {
                //Custom ID is now linked to the Facebook profile, it is safe to login using the custom ID from now on
            }, (PlayFabError errorLink) =>
            {
            });

        }, (PlayFabError error) =>
        {
            callback(false, false);
        });
    }
}
