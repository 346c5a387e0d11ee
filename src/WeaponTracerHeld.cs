using UnityEngine;

/// <summary>
/// Pooled beam held for the weapon's m_tracerHold seconds between a start and a destination, after
/// an optional delay. The start is m_startNode plus m_startOffset; the destination is
/// m_destinationObject plus m_destination, or m_destination as a world point when there is no
/// object. The object sits on the destination and its mesh runs along +z towards the start, its
/// width following the weapon's tracer scale curve. A miss leaves the weapon's miss explosion at
/// the destination. The hits themselves are shown by the firing weapon.
/// </summary>
public class WeaponTracerHeld : MonoBehaviour
{
	public Transform m_startNode;
	public Vector3 m_startOffset;
	public Transform m_destinationObject;
	public Vector3 m_destination;

	public WeaponProperties m_definition;
	public Car m_source;
	public Car m_target;

	public bool m_doLight;
	public bool m_spawnMiss;
	public float m_delay;

	private float m_heldTime;
	private bool m_started;

	void OnEnable()
	{
		m_destinationObject = null;
		m_spawnMiss = false;
		m_delay = 0f;
		m_heldTime = 0f;
		m_started = false;
		transform.localScale = Vector3.zero;
	}

	public void SetDelay(float delay)
	{
		m_delay = delay;
	}

	void Update()
	{
		if (m_definition == null)
			return;

		if (m_delay > 0f)
		{
			m_delay -= Time.deltaTime;
			return;
		}

		Vector3 end = m_destinationObject != null ? m_destinationObject.position + m_destination : m_destination;
		transform.position = end;
		if (!m_started)
		{
			m_started = true;
			if (m_spawnMiss && m_definition.m_missExplosion != null)
				Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_missExplosion, null, end, m_definition.m_missExplosion.rotation);
		}

		float t = m_definition.m_tracerHold > 0f ? Mathf.Clamp01(m_heldTime / m_definition.m_tracerHold) : 1f;
		Vector3 start = (m_startNode != null ? m_startNode.position : end) + m_startOffset;
		Vector3 toStart = start - end;
		if (toStart.sqrMagnitude > 0f)
			transform.rotation = Quaternion.LookRotation(toStart);
		transform.localScale = new Vector3(m_definition.m_tracerXScale != null ? m_definition.m_tracerXScale.Evaluate(t) : 1f, 1f, toStart.magnitude);

		foreach (Light light in GetComponentsInChildren<Light>(true))
		{
			light.enabled = m_doLight;
			if (m_definition.m_lightIntensity != null)
				light.intensity = m_definition.m_lightIntensity.Evaluate(t);
		}

		m_heldTime += Time.deltaTime;
		if (m_heldTime >= m_definition.m_tracerHold)
			ReturnToPool();
	}

	private void ReturnToPool()
	{
		if (m_source == Car.LocalPlayerCar && m_target != null)
			m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();

		Game.Instance.PooledDestroy(m_definition.m_visualTracer.gameObject, gameObject);
		m_definition = null;
	}
}
