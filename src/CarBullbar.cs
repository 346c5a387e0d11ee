/*
 * Counts the car's wall contacts for each physics step and reports contact with another car to its
 * owning Car. FixedUpdate zeroes the counter and OnTriggerStay adds one per wall collider still
 * overlapping, so CollisionsActive counts the wall overlaps seen since the last reset.
 * OnTriggerEnter reports a living, enabled car at most once every 1.5 seconds per bullbar. The
 * static m_collisionTimeout table is shared by every bullbar and keeps each ordered (this car,
 * other car) pair until RemoveCollisionParticles clears it. A pair already in the table is never
 * reported again.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarBullbar : MonoBehaviour
{
	private int m_collisions;

	public Car m_car;

	/// <summary>
	/// Seconds left before this bullbar may report another car hit. It is set to 1.5 on each hit
	/// and run down to zero in Update.
	/// </summary>
	private float m_otherColliderParticleTime;

	/// <summary>
	/// Keyed by (this car, other car), so A hitting B and B hitting A are separate entries. The
	/// stored 1.5 is written but not read in this class.
	/// </summary>
	private static Dictionary<Tuple<GameObject, GameObject>, float> m_collisionTimeout = new Dictionary<Tuple<GameObject, GameObject>, float>();

	public int CollisionsActive
	{
		get
		{
			return m_collisions;
		}
	}

	private void Update()
	{
		MathExtensions.TimerTowardsZero(ref m_otherColliderParticleTime);
	}

	private void OnDisable()
	{
		m_collisions = 0;
	}

	/// <summary>
	/// Resetting here and counting in OnTriggerStay makes the count cover only the triggers seen
	/// after the latest reset.
	/// </summary>
	private void FixedUpdate()
	{
		m_collisions = 0;
	}

	private void OnTriggerStay(Collider collision)
	{
		// Wall contact is ignored for the local car while its input is off in the tutorial scene.
		if (m_car == Car.LocalPlayerCar && !m_car.InputEnabled && SceneManagerHelper.ActiveSceneName == "tutorial")
		{
			return;
		}
		// Walls tagged for AI count only for AI cars, so player cars can pass through them without
		// adding to the count.
		if (collision.gameObject.CompareTag(Tags.Walls) || (m_car.IsAI && collision.gameObject.CompareTag(Tags.AIWalls)))
		{
			m_collisions++;
		}
	}

	private void OnTriggerEnter(Collider collision)
	{
		if (m_car.ForUI)
		{
			return;
		}
		if (m_car == Car.LocalPlayerCar && !m_car.InputEnabled && SceneManagerHelper.ActiveSceneName == "tutorial")
		{
			return;
		}
		// The parent check stops the car from hitting itself. The exact zero test relies on
		// TimerTowardsZero settling on 0.
		if (collision.gameObject.CompareTag(Tags.Player) && collision.gameObject != base.transform.parent.gameObject && m_otherColliderParticleTime == 0f)
		{
			Car otherCar = collision.gameObject.GetComponent<Car>();
			if (otherCar != null && !otherCar.IsDead && !otherCar.IsDisabledForROI)
			{
				m_otherColliderParticleTime = 1.5f;
				Tuple<GameObject, GameObject> key = new Tuple<GameObject, GameObject>(m_car.gameObject, collision.gameObject);
				if (!m_collisionTimeout.ContainsKey(key))
				{
					// The sign of the angle between this car's forward vector and the direction to
					// the other car picks -45 or +45 by which side the other car is on. Mathf.Sign
					// gives 1 for a zero angle, so a car dead ahead gets -45.
					m_car.CollidedOtherCar(otherCar, -45f * Mathf.Sign(MathExtensions.AngleSigned(m_car.transform.forward, (collision.transform.position - m_car.transform.position).normalized, Vector3.up)));
					m_collisionTimeout.Add(key, 1.5f);
				}
			}
		}
	}

	public static void RemoveCollisionParticles()
	{
		m_collisionTimeout.Clear();
	}
}
