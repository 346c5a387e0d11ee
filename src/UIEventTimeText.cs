/*
 * Shows the string returned by the current timed event's TimeString, refreshed every frame. When
 * the current event object differs from the last one seen, it triggers a prize check for finished
 * events and starts tracking the new one. When there is no current event, it deactivates the
 * optional m_disableIfNoEvent object and leaves the text as it was.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEventTimeText : MonoBehaviour
{
	[SerializeField] private Text m_timeText;
	[SerializeField] private GameObject m_disableIfNoEvent;
    private TimedEventsManager.EventFromServer m_lastEvent;
    private float timeSinceUpdate;

	private void OnEnable()
	{
		if (Bootstrap.Instance != null && Bootstrap.Instance.TimedEventsManager.CurrentEvent != null)
        {
			m_lastEvent = Bootstrap.Instance.TimedEventsManager.CurrentEvent;
			m_timeText.text = Bootstrap.Instance.TimedEventsManager.CurrentEvent.TimeString();
        }
	}


    private void Update()
    {
        // m_lastEvent is set only in OnEnable or here, so change detection starts only if an event
        // existed at enable time. The comparison is by reference, so any new event object counts
        // as a change.
        if (m_lastEvent != null && Bootstrap.Instance.TimedEventsManager.CurrentEvent != m_lastEvent)
        {
            Bootstrap.Instance.TimedEventsManager.CheckFinishedEventsForPrizes();
            m_lastEvent = Bootstrap.Instance.TimedEventsManager.CurrentEvent;
        }

        if (Bootstrap.Instance == null || Bootstrap.Instance.TimedEventsManager.CurrentEvent == null)
        {
            if (m_disableIfNoEvent != null)
            {
                m_disableIfNoEvent.SetActive(false);
            }
            return;
        }
        m_timeText.text = Bootstrap.Instance.TimedEventsManager.CurrentEvent.TimeString();
    }
}
