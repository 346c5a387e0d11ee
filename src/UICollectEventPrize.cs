/*
 * Drives the popup for collecting a finished timed event's reward, reading everything from
 * TimedEventsManager.PendingReward. OnEnable shows either the prize panel or a participation panel
 * and fills in the rank, the statistic label and the score. CollectReward locks the button, shows
 * a spinner and asks PlayfabManager to collect by the event's user data key. OnCollectReward then
 * restores the button. On success it plays the reward effects and clears the pending reward; on
 * failure it replaces the popup with an error message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICollectEventPrize : MonoBehaviour
{
    [SerializeField] private UIEventPrize m_eventPrize;
    [SerializeField] private Text m_myRank;
    [SerializeField] private Text m_myScore;
	[SerializeField] private Text m_statistic;

    [SerializeField] private UIBlockingMessageManager m_blockingMessageManager;
    [SerializeField] private UIMenuGenericMessagePopUp m_errorMessage;
    [SerializeField] private UISpawnTravellers m_travellerCoins;
    [SerializeField] private UISpawnTravellers m_travellerGems;
    [SerializeField] private Button3D m_collectButton;
    [SerializeField] private GameObject m_buttonAccent;
    [SerializeField] private GameObject m_loadingSpinner;
    [SerializeField] private UISwitchCars m_switchCars;
    [SerializeField] private Text m_buttonText;
    [SerializeField] private GameObject m_confettiEffect;
    [SerializeField] private Transform m_confettiPosition;

    [SerializeField] private GameObject m_prizeObject;
    [SerializeField] private GameObject m_participationObject;

    private string m_stat = string.Empty;
    private string m_prizeStat = string.Empty;

    [SerializeField, MasterAudioBusGroup("Menu")] private MasterAudioLink m_confettiAudioLink;

    private void OnEnable()
    {
        // With no pending reward the popup is left unfilled; all the values set below come from
        // PendingReward.
        if(Bootstrap.Instance.TimedEventsManager.PendingReward == null)
        {
            Debug.LogError("Popup opened for event reward when no event reward is available!");
            return;
        }

        TimedEventsManager.EventFromServer tEvent = Bootstrap.Instance.TimedEventsManager.PendingReward;

        if (tEvent.TournamentFinalReward == null)
        {
            m_prizeObject.SetActive(false);
            m_participationObject.SetActive(true);
        }
        else
        {
            m_prizeObject.SetActive(true);
            m_participationObject.SetActive(false);

            m_eventPrize.SetUpPrize(tEvent.TournamentFinalReward);
        }

        // The rank is shown with group separators, e.g. 12345 becomes #12,345 in an English
        // culture.
        m_myRank.text = "#" + string.Format("{0:n0}", tEvent.TournamentFinalRank);

        SetEventStrings(tEvent);
    }


    private void SetEventStrings(TimedEventsManager.EventFromServer tEvent)
    {
        bool isCumulative = false;

        // Total aggregation picks the localisation key ending in " Total" and any other
        // aggregation the one ending in " Best"; the key prefix is the statistic's enum name.
        if (tEvent.StatisticAggregation == Events.Event.StatAggregation.Total)
        {
            isCumulative = true;
        }

        string statName = tEvent.StatisticForUI.ToString();

        m_prizeStat = I2.Loc.ScriptLocalization.Get("Event Strings/" + statName + " Req");

        if (isCumulative)
        {
            m_stat = I2.Loc.ScriptLocalization.Get("Event Strings/" + statName + " Total");
        }
        else
        {
            m_stat = I2.Loc.ScriptLocalization.Get("Event Strings/" + statName + " Best");
        }

		m_statistic.text = m_stat;

        // A distance score is divided by 200 and shown with two decimals, e.g. 1000 gives "5.00
        // mi."; a lap time is divided by 100 before RaceManager.FormatTime, e.g. 6543 becomes
        // 65.43; other statistics show as grouped integers.
        if (tEvent.StatisticForUI == Events.Event.Statistic.Distance)
        {
			m_myScore.text = string.Format("{0:n0}", (tEvent.TournamentFinalScore / 200f).ToString("F2"))+ " mi.";
        }
        else if (tEvent.StatisticForUI == Events.Event.Statistic.RaceLapTime)
        {
			m_myScore.text = RaceManager.FormatTime(tEvent.TournamentFinalScore / 100.0f);
        }
        else
        {
			m_myScore.text = string.Format("{0:n0}" , tEvent.TournamentFinalScore);
        }
    }

    public void CollectReward()
    {
        TimedEventsManager.EventFromServer tEvent = Bootstrap.Instance.TimedEventsManager.PendingReward;

        string userDataKey = tEvent.TournamentUserDataKey;

        // The button stays disabled with the spinner showing until OnCollectReward runs and
        // re-enables it.
        m_collectButton.isDisabled = true;
        m_buttonAccent.SetActive(false);
        m_loadingSpinner.SetActive(true);
        m_buttonText.gameObject.SetActive(false);

        Bootstrap.Instance.PlayfabManager.CollectTournamentReward(userDataKey, OnCollectReward);
    }

    public void OnCollectReward(bool success, int coins, int gems, CarInstanceDefinition car)
    {
        m_loadingSpinner.SetActive(false);
        m_buttonText.gameObject.SetActive(true);
        m_collectButton.isDisabled = false;
        m_buttonAccent.SetActive(true);

        if (success)
        {
            // DoSeePopup is called while PendingReward is still set; RemovePendingReward further
            // down clears it.
            Bootstrap.Instance.TimedEventsManager.PendingReward.DoSeePopup();

            if (coins != 0)
            {
                m_travellerCoins.SpawnTravellers(5);
                // Started on Bootstrap.Instance, so the coroutine belongs to that object rather
                // than to this popup, which is dismissed a few lines below; the balance is added
                // 0.7 s later.
                Bootstrap.Instance.StartCoroutine(GiveGUIReward("CN", coins));
            }

            if (gems != 0)
            {
                m_travellerGems.SpawnTravellers(5);
                Bootstrap.Instance.StartCoroutine(GiveGUIReward("GM", gems));
            }

            if(car != null)
            {
                m_switchCars.SwitchCar(car);
            }

            Bootstrap.Instance.TimedEventsManager.RemovePendingReward();

            var pfx = Instantiate(m_confettiEffect, m_confettiPosition.parent, false);
            pfx.transform.position = m_confettiPosition.position;
            m_confettiAudioLink.Play();
            m_blockingMessageManager.DismissMessage(false);
        }
        else
        {
            // On failure the popup is dismissed and the prefilled error message takes its place;
            // RemovePendingReward is not called, so the pending reward remains.
            m_blockingMessageManager.DismissMessage(false);
            m_blockingMessageManager.CreatePrefilledMessage(m_errorMessage);
        }
    }

    public IEnumerator GiveGUIReward(string currency, int amount)
    {
        yield return new WaitForSeconds(0.7f);
        Bootstrap.Instance.PlayfabManager.AddCurrency(currency, amount);
    }
}
