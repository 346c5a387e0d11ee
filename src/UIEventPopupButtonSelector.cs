using UnityEngine;
using UnityEngine.Events;

public class UIEventPopupButtonSelector : MonoBehaviour
{
	[SerializeField] private GameObject m_futureButton;  
	[SerializeField] private GameObject m_activeButton;  

	private void OnEnable()
	{
		// Obviously 'Boot' is not running, so skip this. UI Should be in the right state from editor time anyway.
		if (Bootstrap.Instance == null)
		{
			return;
		}

		// CurrentEvent is dereferenced without a null check, so this assumes an event is already
		// loaded whenever this object is enabled.
		if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.IsActive)
		{
			m_activeButton.SetActive(true);
			m_futureButton.SetActive(false);
		}
		else
		{
			m_activeButton.SetActive(false);
			m_futureButton.SetActive(true);
		}
	}
}
