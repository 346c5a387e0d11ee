using UnityEngine;
using System;
using System.Collections.Generic;

public class AdManager : MonoBehaviour
{    
    public int ShopAdCoins = 400;

    /// <summary>
    /// Daily caps per placement. SetMaxPerDay can override or add entries.
    /// </summary>
    private Dictionary<string, int> AdMaxPerDay = new Dictionary<string, int>()
    {
        { "Shop", 5 },
        { "HeadStart", 5 }
    };

    private Dictionary<string, int> AdsWatched = new Dictionary<string, int>();
    private Dictionary<string, string> AdsWatchedSyncDate = new Dictionary<string, string>();

    private bool m_wasMuted;
    private int m_gamesSinceIntersitial;

    private bool m_adPlayedSinceLastGame;
    private float m_minGameTimeInterstitial;

    private Action<bool> m_rewardedCallback;

    private bool m_interstitialRequested;
    private bool m_interstitialReady;

    private int m_minLevelInterstitials = 7;
    private float m_timeBetweenInterstitials = 5.0f * 60.0f;
    private int m_gamesBetweenInterstitial = 2;

    private float m_lastInterstitialTime;
    private bool m_disconnectedCleanly;

    private float m_gameTimeStart;
    private float m_lastGameTime;

    /// <summary>
    /// Handlers are attached before init, so callbacks raised during initialisation are not missed.
    /// </summary>
    void Start()
    {
        // Add Rewarded Video and Interstitial Events
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;

        IronSource.Agent.init("IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL);
    }

    //Invoked when the RewardedVideo ad view has opened.
    void RewardedVideoAdOpenedEvent()
    {
        // A rewarded video resets the interstitial game count and blocks WantInterstitial until
        // ResetAdPlayedSinceLastGame runs.
        m_gamesSinceIntersitial = 0;
        m_adPlayedSinceLastGame = true;
    }
    //Invoked when the RewardedVideo ad view is about to be closed.
    //Your activity will now regain its focus.
    void RewardedVideoAdClosedEvent()
    {
        // Success is reported on close, not on the rewarded event. The callback is kept until the
        // next ShowRewardedVideoAd replaces it.
        if (m_rewardedCallback != null)
            m_rewardedCallback(true);
    }
    //Invoked when there is a change in the ad availability status.
    //@param - available - value will change to true when rewarded videos are available. 
    //Value will change to false when no videos are available.
    void RewardedVideoAvailabilityChangedEvent(bool available)
    {
    }
    //Invoked when the video ad starts playing.
    void RewardedVideoAdStartedEvent()
    {
    }
    //Invoked when the video ad finishes plating.
    void RewardedVideoAdEndedEvent()
    {
    }
    //Invoked when the user completed the video and should be rewarded.
    //@param - placement - placement object which contains the reward data
    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
    }
    //Invoked when the Rewarded Video failed to show
    //@param description - string - contains information about the failure.
    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        if (m_rewardedCallback != null)
            m_rewardedCallback(false);
    }
    //Invoked when the Interstitial failed to load.
    //@param description - string - contains information about the failure.

    void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        // Clearing the request flag lets LoadIntersitial try again.
        m_interstitialRequested = false;
    }
    //Invoked when the Interstitial ad was shown.
    void InterstitialAdShowSucceededEvent()
    {

    }
    //Invoked when the method 'showInterstitial' is called and the ad fails to show.
    //@param description - string - contains information about the failure.
    void InterstitialAdShowFailedEvent(IronSourceError error)
    {
    }
    //Invoked when the ad was clicked.
    void InterstitialAdClickedEvent()
    {
    }
    //Invoked each time the Interstitial ad has closed.
    void InterstitialAdClosedEvent()
    {
    }
    //Invoked once the Interstitial loaded
    void InterstitialAdReadyEvent()
    {
        m_interstitialReady = true;
        m_interstitialRequested = false;
    }
    //Invoked each time the Interstitial ad has opened.
    void InterstitialAdOpenedEvent()
    {

    }

    public void ShowRewardedVideoAd(string placement, Action<bool> callback)
    {
        m_rewardedCallback = callback;

        IronSource.Agent.showRewardedVideo(placement);
    }

    public bool IsRewardedAdAvailable(string placement)
    {
        if (!IronSource.Agent.isRewardedVideoAvailable())
        {
            return false;
        }

        // With no synced data for a placement, it is treated as available.
        if (!AdsWatched.ContainsKey(placement) || !AdsWatchedSyncDate.ContainsKey(placement))
        {
            return true;
        }

        // Counts synced for any other UTC day are treated as stale. The date passed to
        // SetAdsWatched must be a UTC day in yyyyMMdd form.
        if (AdsWatchedSyncDate[placement] != DateTime.UtcNow.Date.ToString("yyyyMMdd"))
        {
            return true;
        }

        // Any placement with counts synced for today must also have a cap entry, or this lookup
        // throws KeyNotFoundException.
        return AdsWatched[placement] < AdMaxPerDay[placement];
    }

    public void SetAdsWatched(string placement, int amount, string date)
    {
        if (!AdsWatched.ContainsKey(placement))
        {
            AdsWatched.Add(placement, amount);
        }
        else
        {
            AdsWatched[placement] = amount;
        }

        if (!AdsWatchedSyncDate.ContainsKey(placement))
        {
            AdsWatchedSyncDate.Add(placement, date);
        }
        else
        {
            AdsWatchedSyncDate[placement] = date;
        }
    }

    public void SetMaxPerDay(string placement, int amount)
    {
        if (!AdMaxPerDay.ContainsKey(placement))
        {
            AdMaxPerDay.Add(placement, amount);
        }
        else
        {
            AdMaxPerDay[placement] = amount;
        }
    }

    public void LoadIntersitial()
    {
        // Prevents overlapping load requests, and reloading while an ad is already loaded.
        if (m_interstitialReady || m_interstitialRequested)
            return;

        IronSource.Agent.loadInterstitial();
        m_interstitialRequested = true;
    }
    
    public bool InterstitialReady { get { return m_interstitialReady; } }
    public float MinGameTimeInterstitial { set { m_minGameTimeInterstitial = value; } }

    public void ShowInterstitial(string placement)
    {
        // Shows only when an ad is loaded and DisconnectedCleanly has been set since the last
        // PlayGameForInterstitial.
        if (!InterstitialReady || !m_disconnectedCleanly)
            return;

        m_gamesSinceIntersitial = 0;
        // Each show uses up the loaded ad, so LoadIntersitial must run again before the next one.
        m_interstitialReady = false;
        m_lastInterstitialTime = Time.realtimeSinceStartup;
        IronSource.Agent.showInterstitial(placement);
    }

    public int MinLevelInterstitials
    {
        set
        {
            m_minLevelInterstitials = value;
        }
    }

    public float TimeBetweenInterstitials
    {
        set
        {
            // The value is in minutes: 5 becomes 300 s.
            m_timeBetweenInterstitials = value * 60.0f;

            // The first assignment starts the clock from now if no interstitial has been shown
            // yet.
            if (m_lastInterstitialTime == 0)
                m_lastInterstitialTime = Time.realtimeSinceStartup;
        }
    }

    public int GamesBetweenInterstitial
    {
        get
        {
            // The getter adds one: setting 2 means WantInterstitial needs 3 games since the last
            // ad.
            return m_gamesBetweenInterstitial + 1;
        }
        set
        {
            m_gamesBetweenInterstitial = value;
        }
    }

    public void PlayGameForInterstitial()
    {
        m_gamesSinceIntersitial++;
        m_disconnectedCleanly = false;
    }

    public bool DisconnectedCleanly
    {
        set
        {
            // Any assignment sets the flag true, whatever value is given. Only
            // PlayGameForInterstitial clears it.
            m_disconnectedCleanly = true;
        }
    }

    public void ResetAdPlayedSinceLastGame()
    {
        // A rewarded ad watched during the last game restarts the game count.
        if (m_adPlayedSinceLastGame)
            m_gamesSinceIntersitial = 0;

        m_adPlayedSinceLastGame = false;
    }

    public void GameTimeStart()
    {
        m_gameTimeStart = Time.realtimeSinceStartup;
    }

    public void GameTimeEnd()
    {
        m_lastGameTime = Time.realtimeSinceStartup - m_gameTimeStart;
    }

    /// <summary>
    /// Requires Bootstrap.Instance. The level check is inclusive of one below the minimum: a
    /// minimum of 7 lets level 6 qualify. ignoreTime skips the game-length check, which uses the
    /// GameTimeStart/GameTimeEnd span in real seconds.
    /// </summary>
    public bool WantInterstitial(bool ignoreTime)
    {
        return !Bootstrap.Instance.PlayfabManager.IsVip &&
            Bootstrap.Instance.PlayfabManager.XPLevel >= m_minLevelInterstitials - 1 &&
            !Bootstrap.Instance.PlayfabManager.HasVTD &&            
            m_gamesSinceIntersitial >= GamesBetweenInterstitial &&
            !m_adPlayedSinceLastGame &&
            (ignoreTime || m_lastGameTime >= m_minGameTimeInterstitial);
    }
}
