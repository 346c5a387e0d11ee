/*
 * Asks the timed events manager to check finished events for prizes when the app regains focus
 * outside the showroom, or when CheckLeaderboard is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIEventPrizeChecker : MonoBehaviour
{
	[SerializeField] private MenuController m_menuController;

	private void OnApplicationFocus(bool focus)
	{
		if (focus && !m_menuController.IsInShowroom)
		{
			CheckLeaderboard();
		}
	}

	public void CheckLeaderboard()
	{
		if (Bootstrap.Instance != null)
		{
			Bootstrap.Instance.TimedEventsManager.CheckFinishedEventsForPrizes();
		}
	}
}
