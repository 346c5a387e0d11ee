/*
 * Builds one prize card per tournament reward of the current event each time it is enabled, and
 * sets the score heading and required-score format from localized event strings. Earlier cards are
 * destroyed first, and each new card receives the format string before SetUpPrize.
 * LeaderboardsSet, called after the leaderboard loads, forwards to each card's SetScores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEventPrizeSetUp : MonoBehaviour
{
    [SerializeField]
    private UIEventPrize m_prizeTemplate;
    [SerializeField]
    private Text m_scoreText;
    [SerializeField]
    private Transform m_info;

    private string m_stat = string.Empty;

    private string m_prizeStat = string.Empty;

    List<UIEventPrize> m_prizeList = new List<UIEventPrize>();

    private void OnEnable()
    {
        if(Bootstrap.Instance == null)
        {
            // Without Bootstrap nothing is touched, including the template and any earlier cards.
            return;
        }

        m_prizeTemplate.gameObject.SetActive(false);

        foreach(UIEventPrize prize in m_prizeList)
        {
            Destroy(prize.gameObject);
        }
        m_prizeList.Clear();

        // With no current event the card list stays empty after clearing.
        if (Bootstrap.Instance.TimedEventsManager.CurrentEvent == null)
        {
            return;
        }
        SetEventStrings(Bootstrap.Instance.TimedEventsManager.CurrentEvent);

        for (int i = 0; i < Bootstrap.Instance.TimedEventsManager.CurrentEvent.TournamentRewards.Count; i++)
        {
            UIEventPrize prizeNew = Instantiate(m_prizeTemplate, m_prizeTemplate.transform.parent, false);
            // The format string must be set before SetUpPrize, since SetScores later reads it from
            // the card.
            prizeNew.m_prizeStat = m_prizeStat;
            prizeNew.SetUpPrize(Bootstrap.Instance.TimedEventsManager.CurrentEvent.TournamentRewards[i]);
            prizeNew.gameObject.SetActive(true);
            m_prizeList.Add(prizeNew);
        }

        // Moving the info element to the end keeps it after the new cards in layout order.
        m_info.SetAsLastSibling();
    }

    public void LeaderboardsSet()
    {
        foreach (UIEventPrize prize in m_prizeList)
        {
            prize.SetScores();
        }
    }

    private void SetEventStrings(TimedEventsManager.EventFromServer tEvent)
    {
        bool isStatAggregationOfTotals = false;

        if (tEvent.StatisticAggregation == Events.Event.StatAggregation.Total)
        {
            isStatAggregationOfTotals = true;
        }

        
        // Localization keys are built from the statistic's enum name, e.g. Distance gives "Event
        // Strings/Distance Req" and either "Event Strings/Distance Total" or "Event
        // Strings/Distance Best" depending on aggregation.
        string statUiName = tEvent.StatisticForUI.ToString();
        m_prizeStat = I2.Loc.ScriptLocalization.Get("Event Strings/" + statUiName + " Req");

        if (isStatAggregationOfTotals)
        {                      
            m_stat = I2.Loc.ScriptLocalization.Get("Event Strings/" + statUiName+ " Total");
        }
        else
        {
            m_stat = I2.Loc.ScriptLocalization.Get("Event Strings/" + statUiName + " Best");
        }
        m_scoreText.text = m_stat;
    }
}
