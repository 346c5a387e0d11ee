using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows where hits on the local car come from: an indicator round the screen centre turned
/// towards the source, fading over m_showTime. A source that hits again restarts its indicator.
/// </summary>
public class UIDamageFeedback : MonoBehaviour
{
	private class Indicator
	{
		public Image m_image;
		public Transform m_source;
		public Vector3 m_lastSourcePos;
		public float m_timer;
	}

	[Header("Template Set Up")]
	// One template per indicator style; Hit picks one by index.
	[SerializeField] private Image[] m_templates = null;

	[Header("Settings")]
	[SerializeField] private float m_showTime = 1f;
	[SerializeField] private AnimationCurve m_alphaCurve = null;

	private List<Indicator> m_indicators = new List<Indicator>();

	private void OnEnable()
	{
		foreach (Image template in m_templates)
		{
			template.gameObject.SetActive(false);
		}
	}

	public void Hit(Transform source, int style)
	{
		Indicator indicator = m_indicators.Find(x => x.m_source == source);
		if (indicator == null)
		{
			Image template = m_templates[Mathf.Clamp(style, 0, m_templates.Length - 1)];
			indicator = new Indicator();
			indicator.m_image = Instantiate(template, template.transform.parent, false);
			indicator.m_image.gameObject.SetActive(true);
			indicator.m_source = source;
			m_indicators.Add(indicator);
		}
		indicator.m_lastSourcePos = source.position;
		indicator.m_timer = m_showTime;
		Point(indicator);
	}

	private void Update()
	{
		for (int i = 0; i < m_indicators.Count; i++)
		{
			Indicator indicator = m_indicators[i];
			indicator.m_timer -= Time.deltaTime;
			if (indicator.m_timer <= 0f || Car.LocalPlayerCar == null)
			{
				Destroy(indicator.m_image.gameObject);
				// Step the index back so the entry that moves into slot i is not skipped.
				m_indicators.RemoveAt(i--);
				continue;
			}

			// A source that is destroyed leaves its indicator pointing at where it last was.
			if (indicator.m_source != null)
			{
				indicator.m_lastSourcePos = indicator.m_source.position;
			}
			Point(indicator);
		}
	}

	private void Point(Indicator indicator)
	{
		if (Car.LocalPlayerCar == null)
		{
			return;
		}

		// Angles are measured on the ground plane against the camera's view, so straight ahead on
		// screen is 0 and a source to the right gives a negative z rotation.
		Transform view = Camera.main != null ? Camera.main.transform : Car.LocalPlayerCar.transform;
		Vector3 forward = Vector3.ProjectOnPlane(view.forward, Vector3.up);
		Vector3 direction = Vector3.ProjectOnPlane(indicator.m_lastSourcePos - Car.LocalPlayerCar.transform.position, Vector3.up);
		float angle = Vector3.SignedAngle(forward, direction, Vector3.up);

		indicator.m_image.transform.localRotation = Quaternion.Euler(0f, 0f, -angle);

		Color colour = indicator.m_image.color;
		colour.a = m_alphaCurve.Evaluate(1f - indicator.m_timer / m_showTime);
		indicator.m_image.color = colour;
	}
}
