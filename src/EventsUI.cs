/*
 * Drives the menu's event button and event popups from TimedEventsManager state. On enable it
 * toggles the button. On the first enable only, it starts a check delayed to the end of the frame
 * that registers this component as the manager's UI handler and shows the current event's popup to
 * players at XP level 2 or above. While registered, the manager calls ShowPopup(ev) for queued
 * tournament rewards; OnDisable unregisters it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventsUI : MonoBehaviour
{
    [SerializeField]
    private UIMenuGenericMessagePopUp m_eventPopup;

    [SerializeField]
    private UIMenuGenericMessagePopUp m_rewardPopup;

    [SerializeField]
    private UIBlockingMessageManager m_messageManager;


    [SerializeField]
    private MenuController m_menuController;

    [SerializeField]
    private GameObject m_menuEventsButton;

    private TimedEventsManager.EventFromServer m_currentEvent;

    /// <summary>
    /// FirstCheck flips to false on its first read, so only the first enable after startup shows
    /// popups from here; later enables refresh the button and register this UI as the handler again.
    /// </summary>
    private void OnEnable()
    {
        CheckUI();
        if (Bootstrap.Instance != null && Bootstrap.Instance.TimedEventsManager.FirstCheck)
        {
            CheckPopups();
        }
        else if (m_eventPopup != null && Bootstrap.Instance != null)
        {
            Bootstrap.Instance.TimedEventsManager.SetUIHandler(this);
        }
    }

    /// <summary>
    /// m_eventPopup being assigned acts as the gate, so an instance without a popup leaves the
    /// button untouched here.
    /// </summary>
    private void CheckUI()
    {
        if (m_eventPopup != null && Bootstrap.Instance != null)
        {
            m_menuEventsButton.SetActive(Bootstrap.Instance.TimedEventsManager.CurrentEvent != null);
        }
    }

    bool m_popupsChecked = false;
    /// <summary>
    /// m_popupsChecked limits this to one run per component instance, and forceForDebug bypasses
    /// that limit.
    /// </summary>
    public void CheckPopups(bool forceForDebug = false)
    {
        if (m_popupsChecked && !forceForDebug)
        {
            return;
        }

        StartCoroutine(CheckPopupsInternal());
        m_popupsChecked = true;
    }

    IEnumerator CheckPopupsInternal()
    {
        // leaderboard code needs XP to tell whether user has unlocked tournaments
        yield return new WaitForEndOfFrame();


        if (m_eventPopup != null && Bootstrap.Instance != null)
        {
            Bootstrap.Instance.TimedEventsManager.SetUIHandler(this);

            m_currentEvent = Bootstrap.Instance.TimedEventsManager.CurrentEvent;

            if (m_currentEvent != null && m_currentEvent.NeedsPopup)
            {
                // Below XP level 2 DoSeePopup is not reached, so the event's seen flag stays unset
                // for that player.
                if (Bootstrap.Instance.PlayfabManager.XPLevel >= 2)
                {
                    ShowPopup();
                }
            }

            m_menuEventsButton.SetActive(m_currentEvent != null);
        }
    }

    private void OnDisable()
    {
        if (Bootstrap.Instance != null)
        {
            // Unregisters so the manager stops calling a disabled UI. GotLBForPrizeCheck checks
            // for a null handler before showing.
            Bootstrap.Instance.TimedEventsManager.RemoveUIHandler();
        }
    }

    public void ShowPopup(TimedEventsManager.EventFromServer ev)
    {
        // The image download runs as a coroutine and the popup is created without waiting for it,
        // so the texture can arrive after the popup appears.
        StartCoroutine(ev.LoadImage());
        m_messageManager.CreatePrefilledMessageAndModify(m_rewardPopup);
    }

    public void ShowPopup()
    {
        // Marks the event as seen before showing it, so NeedsPopup turns false for it on later
        // checks.
        m_currentEvent.DoSeePopup();
        m_messageManager.CreatePrefilledMessageAndModify(m_eventPopup);
    }
}
