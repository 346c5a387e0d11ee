using UnityEngine;

/// <summary>
/// A pooled pick-up thrown out by a smash or a wreck. It arcs out along its direction, then bobs
/// and is drawn to the local player's car, which collects it on reaching it: a token adds a token
/// to the car, a gem reports the gem of smashable m_smashableIndex as found. Not collected within
/// its alive time, it flashes and goes back to its pool.
/// </summary>
public class Collectible : MonoBehaviour
{
	[HideInInspector] public bool m_isForToken;
	[HideInInspector] public int m_smashableIndex = -1;

	private CollectibleProperties m_props;
	private GameObject m_prefab;
	private Car m_car;
	private bool m_fromCar;
	private Vector3 m_start;
	private Vector3 m_throw;
	private Vector3 m_position;
	private float m_moveTime;
	private float m_aliveTime;
	private float m_bobSpeed;
	private float m_age;
	private float m_speed;

	/// <summary>
	/// Starts the collectible where it stands. car is the car it came from when fromCar is set, which
	/// cannot pick it up for the first m_excludeCarTime seconds; otherwise it is the car that caused
	/// the drop, to which the collectible flies at the fast rate. prefab is the pool's original.
	/// The token and gem fields are cleared; callers set them afterwards.
	/// </summary>
	public void SetUpCollectible(Car car, Vector3 direction, CollectibleProperties props, bool fromCar, GameObject prefab)
	{
		m_car = car;
		m_props = props;
		m_fromCar = fromCar;
		m_prefab = prefab;
		m_isForToken = false;
		m_smashableIndex = -1;

		direction.y = 0f;
		if (direction.sqrMagnitude < 0.0001f)
			direction = Vector3.forward;
		m_throw = Quaternion.AngleAxis(props.m_smashableAngleJitter.Random(), Vector3.up) * direction.normalized * props.m_moveDistance.Random();
		m_start = m_position = transform.position;
		m_moveTime = props.m_moveTime.Random();
		m_aliveTime = props.m_aliveTime.Random();
		m_bobSpeed = props.m_yBobSpeed.Random();
		m_age = 0f;
		m_speed = 0f;
		SetVisible(true);
	}

	void Update()
	{
		if (m_props == null)
			return;

		m_age += Time.deltaTime;
		if (m_age < m_moveTime)
		{
			float t = m_age / m_moveTime;
			m_position = m_start + m_throw * Evaluate(m_props.m_xMove, t);
			transform.position = m_position + Vector3.up * Evaluate(m_props.m_yBounce, t) * m_props.m_yBouncefactor;
			return;
		}

		if (m_age >= m_aliveTime + m_props.m_flashTime)
		{
			ReturnToPool();
			return;
		}
		if (m_age >= m_aliveTime)
		{
			// Each flash is one hidden and one shown half.
			int half = (int)((m_age - m_aliveTime) / m_props.m_flashTime * m_props.m_numberOfFlashes * 2f);
			SetVisible(half % 2 == 1);
		}

		Car car = Car.LocalPlayerCar;
		if (car != null && !car.IsDead && !(m_fromCar && car == m_car && m_age < m_props.m_excludeCarTime))
		{
			m_speed += (car == m_car && !m_fromCar ? m_props.m_fastAccelTowardsCar : m_props.m_accelerationTowardsCar) * Time.deltaTime;
			Vector3 toCar = car.transform.position - m_position;
			float step = m_speed * Time.deltaTime;
			if (toCar.magnitude <= step)
			{
				Collect(car);
				return;
			}
			m_position += toCar.normalized * step;
		}

		transform.position = m_position + Vector3.up * Evaluate(m_props.m_yBob, Mathf.Repeat((m_age - m_moveTime) * m_bobSpeed, 1f));
	}

	private void Collect(Car car)
	{
		if (m_props.m_collectEffect != null)
			Game.Instance.TryPooledInstantiateSelfReturn(m_props.m_collectEffect, null, transform.position, m_props.m_collectEffect.rotation);
		if (m_props.m_collectPlayOnCar != null)
			Game.Instance.TryPooledInstantiateSelfReturn(m_props.m_collectPlayOnCar, car.transform, car.transform.position, m_props.m_collectPlayOnCar.rotation);

		if (m_isForToken)
		{
			car.AddTokens(1);
			Game.Instance.UILeaderboardManager.AddToken();
		}
		else if (m_smashableIndex >= 0)
		{
			car.TriggerGemCollect(m_smashableIndex);
		}

		ReturnToPool();
	}

	private void ReturnToPool()
	{
		m_props = null;
		SetVisible(true);
		if (m_prefab != null)
			Game.Instance.PooledDestroy(m_prefab, gameObject);
		else
			Destroy(gameObject);
	}

	/// <summary>
	/// A curve the properties leave out counts as flat at zero.
	/// </summary>
	private static float Evaluate(AnimationCurve curve, float t)
	{
		return curve != null ? curve.Evaluate(t) : 0f;
	}

	private void SetVisible(bool visible)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.enabled = visible;
	}
}
