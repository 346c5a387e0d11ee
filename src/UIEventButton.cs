/*
 * Handles clicks on event buttons. When the current timed event is an active tournament, it sets
 * the event canvas's wall index to one past the current canvas's and navigates there. Otherwise
 * the plain button shows the events popup, and the m_isLetsDoThisButton variant does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIEventButton : MonoBehaviour
{
	[SerializeField] private CanvasController m_eventCanvas;
	[SerializeField] private EventsUI m_eventsUI;
	[SerializeField] private bool m_isLetsDoThisButton;

	public void Click()
	{
		TimedEventsManager.EventFromServer currentEvent = Bootstrap.Instance.TimedEventsManager.CurrentEvent;
		// Without a current event, neither button variant does anything.
		if (currentEvent == null) return;

		bool canGoToWall = currentEvent.IsTournament && currentEvent.IsActive;

		if (m_isLetsDoThisButton)
		{
			if (canGoToWall)
			{
				m_eventCanvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 1;
				WallController.instance.GoToWallByMenu(m_eventCanvas);
			}
		}
		else
		{
			if (canGoToWall)
			{
				m_eventCanvas.m_myWall = WallController.instance.m_currentCanvas.m_myWall + 1;
				WallController.instance.GoToWallByMenu(m_eventCanvas);
			}
			else
			{
				m_eventsUI.ShowPopup();
			}
		}
	}
}
