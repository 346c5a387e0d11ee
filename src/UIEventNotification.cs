using UnityEngine;
using UnityEngine.Events;

public class UIEventNotification : MonoBehaviour
{
	[SerializeField] private bool m_forDailySpin;
	[SerializeField] private UIBlockingMessageManager m_messageManager;
	[SerializeField] private UIMenuGenericMessagePopUp m_pushPopup;

	/// <summary>
	/// Used to set "we need to notify about newest event" flag. Its notification will be posted when player will press Start button.
	/// </summary>
	public void Click()
	{
		
		#if !UNITY_EDITOR
		if (m_forDailySpin)
		{
			Bootstrap.Instance.NotificationManager.SetDailyPrizeNotification(true);
		}
		else
		{
			Bootstrap.Instance.NotificationManager.SetEventNotification();
		}
		#endif
		
	}

	/// <summary>
	/// Used to change state between asked-wanted and asked-didn't-want.
	/// </summary>
	public void Toggled()
	{
		switch (PlayerPrefs.GetInt("NotificationAskedState"))
		{
			case 0: Bootstrap.Instance.NotificationManager.AskedState = NotificationManager.NotificationAskedState.AskedDoesntWant; break;
			case 1: Bootstrap.Instance.NotificationManager.AskedState = NotificationManager.NotificationAskedState.AskedWant; break;
		}

		if (Bootstrap.Instance.NotificationManager.AskedState == NotificationManager.NotificationAskedState.AskedWant)
		{
			Bootstrap.Instance.NotificationManager.TryRegisterNotifications();
		}

		Bootstrap.Instance.NotificationManager.UpdateNotifications();
	}

	/// <summary>
	/// Used when player explicitly gave permission to notifications (toggle changed from don't want to want).
	/// </summary>
	public void AskWant()
	{
		Bootstrap.Instance.NotificationManager.AskedState = NotificationManager.NotificationAskedState.AskedWant;
		Bootstrap.Instance.NotificationManager.TryRegisterNotifications();
		Bootstrap.Instance.NotificationManager.UpdateNotifications();
	}

	/// <summary>
	/// Used when player explicitly declined permission to notifications (toggle changed from want to not want).
	/// </summary>
	public void AskDontWant()
	{
		Bootstrap.Instance.NotificationManager.AskedState = NotificationManager.NotificationAskedState.AskedDoesntWant;
		Bootstrap.Instance.NotificationManager.UpdateNotifications();
	}

	/// <summary>
	/// Called when player leaves ANY Tournament menu (either start, leaderboard or leagues), it'll set which UI texts the notification should use and/or postpone it if player didn't ask yet.
	/// </summary>
	public void LeaveTournamentMenu()
	{
		if (Bootstrap.Instance.NotificationManager.AskedState == NotificationManager.NotificationAskedState.AskedWant)
		{
			Bootstrap.Instance.NotificationManager.SetEventNotification();
		}
		else if (Bootstrap.Instance.NotificationManager.AskedState == NotificationManager.NotificationAskedState.NotAsked)
		{
			m_messageManager.CreateGenericMessage(m_pushPopup);
		}
	}

	/// <summary>
	/// Used by buttons on UI, when pressed it'll only post local notification if it's not registered already, but it'll also force register notifications if ask state says to want it.
	/// </summary>
	public void NotifyDailyGems()
	{
		Bootstrap.Instance.NotificationManager.AskedState = NotificationManager.NotificationAskedState.AskedWant;
		PlayerPrefs.SetString("DailyGemsNotify", (System.DateTime.UtcNow + new System.TimeSpan(1, 0, 0, 0)).ToString("yyyyMMdd"));
		Bootstrap.Instance.NotificationManager.TryRegisterNotifications();
		Bootstrap.Instance.NotificationManager.UpdateNotifications();
	}
}
