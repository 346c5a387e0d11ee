/*
 * Shrinks its object from full scale to zero over m_sinkTime seconds, then destroys it. Lerp
 * clamps, so the scale stays at zero once the time is reached.
 */
using UnityEngine;

public class CarSink : MonoBehaviour
{
	private float m_currentTime;

	[SerializeField]
	private float m_sinkTime = 1f;

	private void Start()
	{
	}

	private void Update()
	{
		m_currentTime += Time.deltaTime;
		base.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, m_currentTime / m_sinkTime);
		if (m_currentTime >= m_sinkTime)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
