using UnityEngine;

/// <summary>
/// A pooled effect that goes back to its pool m_time seconds after it is taken out, or when
/// ReturnToPool is called. Prefab is the pool's original, set by Game.TryPooledInstantiateSelfReturn;
/// without one the object is destroyed instead. m_car is the car the effect is registered on as a
/// hit effect, which forgets it on return.
/// </summary>
public class SelfReturnToPool : MonoBehaviour
{
	[SerializeField] private float m_time = 2f;

	[HideInInspector] public Car m_car;

	private Transform m_prefab;
	private float m_elapsed;

	public Transform Prefab
	{
		get { return m_prefab; }
		set { m_prefab = value; }
	}

	void OnEnable()
	{
		m_elapsed = 0f;
	}

	void Update()
	{
		m_elapsed += Time.deltaTime;
		if (m_elapsed >= m_time)
			ReturnToPool();
	}

	public void ReturnToPool()
	{
		if (m_car != null)
		{
			m_car.UnregisterHitEffect(transform);
			m_car = null;
		}

		if (m_prefab != null)
			FastPoolManager.GetPool(m_prefab.gameObject, true).FastDestroy(gameObject);
		else
			Destroy(gameObject);
	}
}
