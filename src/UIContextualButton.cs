/*
 * Start hides every child along with the two managed objects. After that, Update either reveals
 * the mission info once if the player has gained any XP, or, once m_showSpinButton is set, grows
 * the spin button in and keeps the mission info hidden. Start also creates the MenuViews
 * preference at 0 when it is missing.
 */
using System.Collections;
using UnityEngine;

public class UIContextualButton : MonoBehaviour
{
	[SerializeField] private Transform m_showSpinButtonTransform;
	[SerializeField] private Transform m_missionInfo;

	private bool m_isSetUp;

	public bool m_showSpinButton;
	private bool m_isShowingSpinButton;

	[SerializeField, Header("Animation")] private float m_delay;
	[SerializeField] private AnimationCurve m_scaleCurve;
	[SerializeField] private float m_animTime;

	System.Collections.Generic.List<Transform> m_possibleButtons = new System.Collections.Generic.List<Transform>();

	public void Start()
	{
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(false);
		}

		m_missionInfo.gameObject.SetActive(false);
		m_showSpinButtonTransform.gameObject.SetActive(false);

		m_isSetUp = false;
		m_isShowingSpinButton = false;

		if (!PlayerPrefs.HasKey("MenuViews"))
		{
			PlayerPrefs.SetInt("MenuViews", 0);
		}
	}

	void Update()
	{
		// m_isShowingSpinButton is reset only in Start, so the spin button animation starts at
		// most once after each Start.
		if (m_showSpinButton && !m_isShowingSpinButton)
		{
			StartCoroutine(ShowSpinButton());
			m_isSetUp = true;
			m_isShowingSpinButton = true;
			m_missionInfo.gameObject.SetActive(false);
		}
			
		if (m_isSetUp)
		{
			return;
		}

		if (Bootstrap.Instance.PlayfabManager.GotAnyXP)
		{
			m_missionInfo.gameObject.SetActive(true);
		}

		m_isSetUp = true;
	}

	private IEnumerator ShowSpinButton()
	{
		float timer = 0;

		yield return new WaitForSeconds(m_delay);

		m_showSpinButtonTransform.localScale = Vector3.zero;
		m_showSpinButtonTransform.gameObject.SetActive(true);
		
		while (timer < m_animTime)
		{
			// LerpUnclamped lets curve values above 1 overshoot full scale; the final assignment
			// after the loop snaps to exactly one, which also covers an m_animTime of zero.
			m_showSpinButtonTransform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_scaleCurve.Evaluate(timer / m_animTime));
			timer += Time.deltaTime;
			yield return null;
		}

		m_showSpinButtonTransform.localScale = Vector3.one;
	}
}
