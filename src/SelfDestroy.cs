using UnityEngine;

/// <summary>
/// Destroys its object m_time seconds after it is enabled. Left disabled on a prefab, it waits
/// until a caller enables it, for example once an effect's particles are stopped.
/// </summary>
public class SelfDestroy : MonoBehaviour
{
	public float m_time = 2f;

	private float m_elapsed;

	void Update()
	{
		m_elapsed += Time.deltaTime;
		if (m_elapsed >= m_time)
		{
			enabled = false;
			Destroy(gameObject);
		}
	}
}
