/*
 * A pooled projectile that carries a heal from a source car to a target. Reset and then Setup
 * prepare it, and it waits out its delay. DoHealVisual then checks line of sight past walls, may
 * set a waypoint, spawns the launch visual and plays the launch audio. Update unparents the rocket
 * and flies it to the waypoint or the target, with a speed ramp and a sideways wobble. On arrival,
 * or on trigger contact with the target, VisualDestroy runs once: it hides the rocket, schedules
 * the return to the pool and lets the caller apply the hit.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;

/// <summary>
/// Healer rocket class.
/// </summary>
public class HealerRocket : MonoBehaviour
{
	private Car m_target;
	private Car m_source;

	private HealerProperties m_definition;

	[SerializeField]
	private MeshRenderer m_rocketMesh;
	[SerializeField]
	private ParticleSystem[] m_rocketParticles;

	[SerializeField]
	private float m_wobbleAmplitude;
	[SerializeField]
	private float m_wobbleFrequency;

	/// <summary>
	/// A random phase from 0 to 360, added to the sine argument so that rockets launched together
	/// do not wobble in step.
	/// </summary>
	private float m_wobbleOffset;
	
	private bool m_reachedDestination;
	/// <summary>
	/// The target's position captured at Setup; it is the base point if the target is null during
	/// flight.
	/// </summary>
	Vector3 m_hitLocation = Vector3.zero;

	bool m_isHealer = true;

	private float m_timeLive = 0;

	/// <summary>
	/// While m_intermediatePosition is set, this holds the waypoint's world position. Otherwise it
	/// is an offset in the target's local space, or an offset from m_hitLocation when there is no
	/// target.
	/// </summary>
	Vector3 m_offset = Vector3.zero;
	private float m_delay = 0;

	int m_unitsPerHeal = 1;

	private bool m_intermediatePosition = false;
	private Vector3 m_finalDestination;

	private Transform m_launchParent;

	/// <summary>
	/// Saves the current offset as the final destination and replaces it with a world-space
	/// waypoint; Update restores the offset when the waypoint is reached. This must run after
	/// Setup, which overwrites m_offset.
	/// </summary>
	public void SetIntermediatePosition(Vector3 position)
	{
		m_intermediatePosition = true;
		m_finalDestination = m_offset;
		m_offset = position;
	}

	/// <summary>
	/// Setup the specified definition, target, offset and isHealer.
	/// Params: definition, target, offset, isHealer
	/// Return: void
	/// </summary>
	public void Setup(HealerProperties definition, Car target, Car source, Vector3 offset, bool isHealer, Transform launchParent)
	{
		m_definition = definition;
		m_target = target;
		m_timeLive = 0;
		m_launchParent = launchParent;
		m_hitLocation = target != null ? target.transform.position : Vector3.zero;
		m_source = source;
		m_offset = offset;
		m_isHealer = isHealer;
		m_wobbleOffset = UnityEngine.Random.Range(0f, 360f);
	}

	public int Units
	{
		set { m_unitsPerHeal = value; }
		get { return m_unitsPerHeal; }
	}

	/// <summary>
	/// Raises the fast instantiate event.
	/// Params: none
	/// Return: void
	/// </summary>
	private void OnFastInstantiate()
	{
		Reset();
	}

	void OnEnable()
	{
		Reset();
	}

	/// <summary>
	/// Reset this instance.
	/// Return: void
	/// Param: none
	/// </summary>
	public void Reset()
	{
		// Called from OnEnable and OnFastInstantiate, so a reused pooled instance starts visible
		// and undelayed. Target and definition are not cleared, so Setup must follow.
		m_reachedDestination = false;
		m_intermediatePosition = false;
		m_timeLive = 0;
		m_delay = 0;

		if (m_rocketMesh != null)
			m_rocketMesh.enabled = true;

		if (m_rocketParticles != null)
		{
			for (int i = 0; i < m_rocketParticles.Length; i++)
			{
				m_rocketParticles[i].Play();
			}
		}
	}

	public void SetDelay(float time)
	{
		m_delay = time;
	}

	public void DoHealVisual()
	{

		// if there is not a clear line of sight then find a nearish point to hit
		if (m_target != null)
		{
			RaycastHit hit;
			// Casts against walls from the source body. If blocked, it tries up to five pairs of
			// directions rotated around the up axis: positive angles 0, 10 … 40 degrees and
			// negative angles -10 … -50. A clear positive test places the waypoint one step
			// further, so a clear 10-degree ray yields a waypoint at 20 degrees. If no ray is
			// clear, no waypoint is set.
			Ray testHitRay = new Ray(m_source.BodyMeshColliderHome.transform.position, (m_target.transform.position - base.transform.position).normalized);
			if (Physics.Raycast(testHitRay, out hit, Vector3.Distance(m_target.transform.position, base.transform.position), 1 << Layers.Walls))
			{
				for (int test = 0; test < 5; test++)
				{
					testHitRay.direction = Quaternion.AngleAxis((float)test * 10, Vector3.up) * (m_target.BodyMeshColliderHome.position - testHitRay.origin).normalized;

					if (!Physics.Raycast(testHitRay, out hit, Vector3.Distance(m_target.transform.position, base.transform.position), 1 << Layers.Walls))
					{
						testHitRay.direction = Quaternion.AngleAxis((float)(test+1) * 10, Vector3.up) * (m_target.BodyMeshColliderHome.position - testHitRay.origin).normalized;
						// The waypoint lies half the rocket-to-target distance along the clear
						// direction, at the height of the ray origin.
						Vector3 result = testHitRay.origin + Vector3.Distance(m_target.transform.position, base.transform.position) * 0.5f * (testHitRay.direction);
						SetIntermediatePosition(new Vector3(result.x, testHitRay.origin.y, result.z));
						break;
					}

					testHitRay.direction = Quaternion.AngleAxis((float)(test + 1) * -10, Vector3.up) * (m_target.BodyMeshColliderHome.position - testHitRay.origin).normalized;

					if (!Physics.Raycast(testHitRay, out hit, Vector3.Distance(m_target.transform.position, base.transform.position), 1 << Layers.Walls))
					{
						Vector3 result = testHitRay.origin + Vector3.Distance(m_target.transform.position, base.transform.position) * 0.5f * (testHitRay.direction);
						SetIntermediatePosition(new Vector3(result.x, testHitRay.origin.y, result.z));
						break;
					}
				}


			}

		}
		if (m_definition.m_healerVisual != null)
			Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_healerVisual, m_launchParent, base.transform.position, m_definition.m_healerVisual.rotation * base.transform.rotation);

		m_definition.m_launchAudioLink.Play(transform);
	}

	/// <summary>
	/// Raises the trigger enter event.
	/// Params: other.
	/// Return: void
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		//collision detection
		if (m_target != null && other.tag == Tags.Player && other.transform.root == m_target.transform.root && VisualDestroy())
		{
			m_target.DoHealerVisualHit(m_definition, m_isHealer, m_unitsPerHeal, m_source, transform.position);
		}
	}

	public bool VisualDestroy()
	{
		// Makes the call idempotent: once the rocket has finished, later calls return false and
		// change nothing.
		if (m_reachedDestination)
			return false;

		if (m_source == Car.LocalPlayerCar && m_target != null)
		{
			m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();
		}

		if (m_target != null)
		{
			m_target.RemoveHealerRocket(this);
		}
		m_reachedDestination = true;

		if (m_rocketMesh != null)
			m_rocketMesh.enabled = false;

		if (m_rocketParticles != null)
		{
			for (int i = 0; i < m_rocketParticles.Length; i++)
			{
				m_rocketParticles[i].Stop();
			}
		}
		StopAllCoroutines();
		// The object stays hidden, with its particles stopped, for two seconds before going back
		// to the pool. StopAllCoroutines does not cancel this Invoke.
		Invoke("ReturnToPool", 2f);
		return true;

	}

	/// <summary>
	/// Update this instance.
	/// Params: none
	/// Return: void
	/// </summary>
	void Update()
	{
		if (m_reachedDestination)
			return;

		// During the delay the rocket stays parented at its launch point. When the delay crosses
		// zero, DoHealVisual runs and movement starts on the next frame.
		if (m_delay > 0.0f)
		{
			m_delay -= Time.deltaTime;

			if (m_delay <= 0.0f)
			{
				DoHealVisual();
			}
			return;
		}

		if (transform.parent != null)
		{
			// Unparents while keeping the world position, so the rocket no longer moves with the
			// car.
			transform.SetParent(null, true);
		}

		Vector3 dest = Vector3.zero;

		if (m_intermediatePosition)
		{
			dest = m_offset;
		}
		else if (m_target == null)
		{
			dest = m_hitLocation + m_offset;
		}
		else
		{
			dest = m_target.transform.position + m_target.transform.TransformVector(m_offset);
		}
		float projectileWorldSpeed = 0;
		// For example, with a max speed of 20, a speed-up time of 0.5 and a curve value of 0.5 at
		// t = 0.25, the speed is 10 units/s. m_timeLive is read before it is increased, so the
		// first moving frame samples the curve at 0.
		if (m_timeLive < m_definition.m_projectileSpeedUpTime)
		{
			projectileWorldSpeed = m_definition.m_projectileMaxSpeed * m_definition.m_projectileSpeedCurve.Evaluate(m_timeLive / m_definition.m_projectileSpeedUpTime);
		}
		else
		{
			projectileWorldSpeed = m_definition.m_projectileMaxSpeed;
		}

		m_timeLive += Time.deltaTime;

		//wobble
		if (m_wobbleAmplitude > 0)
		{
			Vector3 wobble = transform.right;
			// The wobble scales with the current speed and is added along the rocket's right axis
			// before MoveTowards, so there is no wobble at zero speed.
			wobble *= Mathf.Sin(m_timeLive * m_wobbleFrequency + m_wobbleOffset) * m_wobbleAmplitude * projectileWorldSpeed;
			transform.localPosition += wobble;
		}

		transform.position = Vector3.MoveTowards(transform.position, dest, projectileWorldSpeed * Time.deltaTime);

		// Arriving within 0.01 of a waypoint switches to the final destination. Arriving at the
		// final point finishes the rocket: with a target it applies the hit, and without one it
		// only plays the hit sound.
		if (Vector3.Distance(transform.position, dest) < 0.01f)
		{
			if (m_intermediatePosition)
			{
				m_intermediatePosition = false;
				m_offset = m_finalDestination;
			}
			else
			{
				bool justArrived = VisualDestroy();
				if (m_target != null)
				{
					if(justArrived)
					m_target.DoHealerVisualHit(m_definition, m_isHealer, m_unitsPerHeal, m_source, dest);
				}
				else
				{
					m_definition.m_hitTargetAudioLink.Play(transform);
				}
			}
		}
		else
		{
			// Faces the direction of travel; this is skipped on arrival, where the direction would
			// be zero-length.
			transform.rotation = Quaternion.LookRotation((dest - transform.position).normalized);
		}
	}

	private void ReturnToPool()
	{
		// The prefab is the pool key, so this must match the prefab passed to PooledInstantiate.
		Game.Instance.PooledDestroy(m_definition.m_projectilePrefab.gameObject, gameObject);
	}
}
