using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match banner. Messages are shown one at a time, in the order they become due, each for
/// m_messageTime seconds.
/// </summary>
public class UIMessageManager : MonoBehaviour
{
	public enum MessageSprite
	{
		DEATH,
		OLDTIMEY,
		TOKEN,
		RACE,
		AMMO
	}

	private class Message
	{
		public MessageSprite m_sprite;
		public Color m_colour;
		public string m_text;
		public string m_subText;
		public float m_dueTime;
	}

	[Header("Template Set Up")]
	[SerializeField] private GameObject m_messageHolder = null;
	[SerializeField] private Image m_icon = null;
	[SerializeField] private Text m_text = null;
	[SerializeField] private Text m_subText = null;
	// One sprite per MessageSprite value, in the enum's order.
	[SerializeField] private Sprite[] m_sprites = null;

	[Header("Timing")]
	[SerializeField] private float m_messageTime = 1.5f;

	private List<Message> m_pending = new List<Message>();
	private float m_showTimer;

	private void OnEnable()
	{
		m_messageHolder.SetActive(false);
		m_pending.Clear();
		m_showTimer = 0f;
	}

	public void CreateMessage(MessageSprite sprite, Color colour, string text)
	{
		CreateMessage(sprite, colour, text, 0f, null);
	}

	public void CreateMessage(MessageSprite sprite, Color colour, string text, string subText)
	{
		CreateMessage(sprite, colour, text, 0f, subText);
	}

	/// <summary>
	/// The text is a localisation term; the sub text (a nickname, a time) is shown as it is. The
	/// message waits delay seconds before it joins the queue.
	/// </summary>
	public void CreateMessage(MessageSprite sprite, Color colour, string text, float delay, string subText)
	{
		Message message = new Message();
		message.m_sprite = sprite;
		message.m_colour = colour;
		message.m_text = text;
		message.m_subText = subText;
		message.m_dueTime = Time.time + delay;

		// Kept sorted by due time; a message due at the same time as others goes after them.
		int index = m_pending.FindIndex(x => x.m_dueTime > message.m_dueTime);
		m_pending.Insert(index < 0 ? m_pending.Count : index, message);
	}

	private void Update()
	{
		if (m_showTimer > 0f)
		{
			m_showTimer -= Time.deltaTime;
			if (m_showTimer > 0f)
			{
				return;
			}
			m_messageHolder.SetActive(false);
		}

		if (m_pending.Count > 0 && m_pending[0].m_dueTime <= Time.time)
		{
			Show(m_pending[0]);
			m_pending.RemoveAt(0);
		}
	}

	private void Show(Message message)
	{
		m_icon.sprite = m_sprites[(int)message.m_sprite];
		m_icon.color = message.m_colour;
		m_text.color = message.m_colour;
		m_text.text = I2.Loc.ScriptLocalization.Get(message.m_text);
		m_subText.text = message.m_subText ?? string.Empty;
		m_subText.gameObject.SetActive(!string.IsNullOrEmpty(message.m_subText));

		m_messageHolder.SetActive(true);
		m_showTimer = m_messageTime;
	}
}
