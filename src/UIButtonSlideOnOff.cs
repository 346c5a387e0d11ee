using UnityEngine;

/// <summary>
/// Slides a button between its place on screen and a place off screen. The position is written
/// only while sliding, so others (a shake) may move the button once it has arrived.
/// </summary>
public class UIButtonSlideOnOff : MonoBehaviour
{
	[SerializeField] private RectTransform m_button = null;
	[SerializeField] private Vector2 m_offScreenOffset = new Vector2(0f, -300f);
	[SerializeField] private float m_slideTime = 0.3f;
	[SerializeField] private AnimationCurve m_slideCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[HideInInspector]
	public bool m_isButtonShowing;

	private Vector2 m_onScreenPos;
	private bool m_onScreenPosSet;
	// 0 is off screen and 1 on screen.
	private float m_slideFactor;
	private bool m_sliding;

	public Vector2 OnScreenPos
	{
		get { return m_onScreenPos; }
	}

	/// <summary>
	/// Puts the button off screen. The first call takes the button's place then as its place on
	/// screen, so a later call made while it is hidden does not take the hidden place.
	/// </summary>
	public void SetButtonPos()
	{
		if (!m_onScreenPosSet)
		{
			m_onScreenPos = m_button.anchoredPosition;
			m_onScreenPosSet = true;
		}
		m_isButtonShowing = false;
		m_slideFactor = 0f;
		m_sliding = false;
		Place();
	}

	public void ShowButton()
	{
		m_isButtonShowing = true;
		m_sliding = true;
	}

	public void HideButton()
	{
		m_isButtonShowing = false;
		m_sliding = true;
	}

	/// <summary>
	/// Ends any slide at once, with the button where it is headed.
	/// </summary>
	public void ForceUpdate()
	{
		m_slideFactor = m_isButtonShowing ? 1f : 0f;
		m_sliding = false;
		Place();
	}

	private void Update()
	{
		if (!m_sliding)
		{
			return;
		}

		float step = m_slideTime > 0f ? Time.deltaTime / m_slideTime : 1f;
		m_slideFactor = Mathf.MoveTowards(m_slideFactor, m_isButtonShowing ? 1f : 0f, step);
		m_sliding = m_slideFactor != (m_isButtonShowing ? 1f : 0f);
		Place();
	}

	private void Place()
	{
		m_button.anchoredPosition = Vector2.LerpUnclamped(m_onScreenPos + m_offScreenOffset, m_onScreenPos, m_slideCurve.Evaluate(m_slideFactor));
	}
}
