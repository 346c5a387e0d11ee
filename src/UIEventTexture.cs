using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Shows the event image once its texture has arrived, keeping the loading indicator up until then.
/// </summary>
public class UIEventTexture : MonoBehaviour
{
	[SerializeField] private Image m_image;
	[SerializeField] private EventType m_eventType;
	[SerializeField] private GameObject m_loading;
	private float timeSinceUpdate;
	private bool m_gotTexture;

    private enum EventType
    {
        Current,
        Rewarded
    };

	private void OnEnable()
	{
		m_image.enabled = false;

		if (m_loading != null)
			m_loading.SetActive(true);

		// Starting at 1 makes the first Update check the texture straight away instead of waiting
		// a second.
		timeSinceUpdate = 1.0f;

		m_gotTexture = false;

		// Calling Update here lets a texture that is already loaded show in the same frame the
		// object is enabled.
		if (Bootstrap.Instance != null && Bootstrap.Instance.TimedEventsManager.CurrentEvent != null)
			Update();
	}

	//Its job is to wait for the texture to load (since its a url then it takes a while)
	void Update()
	{
		if (m_gotTexture) return;

		// Obviously 'Boot' is not running, so skip this. UI Should be in the right state from editor time anyway.
		if (Bootstrap.Instance == null)
		{
			return;
		}

		TimedEventsManager.EventFromServer eventFromServer = null;
		switch (m_eventType)
		{
			case EventType.Current: eventFromServer = Bootstrap.Instance.TimedEventsManager.CurrentEvent; break;
			case EventType.Rewarded: eventFromServer = Bootstrap.Instance.TimedEventsManager.PendingReward; break;
		}

		if (eventFromServer == null)
		{
			return;
		}
        // The texture is polled about once a second. Subtracting 1 keeps the leftover time, so a
        // 1.02 value becomes 0.02.
        if (timeSinceUpdate >= 1f)
        {
            if (eventFromServer.m_texture != null)
            {
                m_gotTexture = true;
                Texture texture = eventFromServer.m_texture;

                // The pivot is at Vector2.zero, which is the bottom-left corner. The cast assumes
                // the downloaded texture is a Texture2D.
                m_image.sprite = Sprite.Create((Texture2D) texture,
                    new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                m_image.enabled = true;

                if (m_loading != null)
                    m_loading.SetActive(false);
            }
            else
            {
                timeSinceUpdate -= 1f;
            }
        }
        timeSinceUpdate += Time.deltaTime;
		
    }
}
