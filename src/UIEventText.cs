/*
 * Fills a Text with the localized title or description of either the current timed event or the
 * event with a pending reward, as chosen in the inspector. It runs once each time the object is
 * enabled and never updates while it stays enabled. With no Bootstrap or no matching event, the
 * text keeps its previous content.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIEventText : MonoBehaviour
{
    [SerializeField] private Text m_text;
    [SerializeField] private TextType m_textType;
    [SerializeField] private EventType m_eventType;

    private enum TextType
    {
        Title,
        Description
    };

    private enum EventType
    {
        Current,
        Rewarded
    };

    private void OnEnable()
    {
        // Obviously 'Boot' is not running, so skip this. UI Should be in the right state from editor time anyway.
        if (Bootstrap.Instance == null)
        {
            return;
        }

        TimedEventsManager.EventFromServer eventFromServer = null;
        // An unmatched value in either switch leaves the text untouched, because eventFromServer
        // stays null or no branch assigns.
        switch (m_eventType)
        {
            case EventType.Current: eventFromServer = Bootstrap.Instance.TimedEventsManager.CurrentEvent; break;
            case EventType.Rewarded: eventFromServer = Bootstrap.Instance.TimedEventsManager.PendingReward; break;
        }

        if (eventFromServer == null)
        {
			return;
        }
		else
		{
			switch (m_textType)
			{
				case TextType.Title: m_text.text = eventFromServer.GetLocalisedTitle(); break;
				case TextType.Description: m_text.text = eventFromServer.GetLocalisedDescription(); break;
			}
		}
    }
}
