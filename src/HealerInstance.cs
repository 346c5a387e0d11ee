/*
 * Runs a car's heal weapon. SendHealthTo picks a target and calls Fire. Fire either queues the tap
 * while the car is busy or starts a heal. When a local car heals a networked target, it raises a
 * Photon event carrying both view IDs and the server time at which the warm-up ends. In every
 * other case it runs the HealLocal coroutine. HealNetworkRemote turns that time back into the
 * remaining wait and runs the same coroutine. HealLocal waits, starts the reload, heals
 * non-networked targets and spawns the rockets. Update handles target rings, queued taps and the
 * reload countdown.
 */
using UnityEngine;

/// <summary>
/// Healer instance class.
/// </summary>
public class HealerInstance : MonoBehaviour
{
	public HealerProperties m_definition;

	Car m_car;
	Car m_target;
	float m_reloadTime;
	bool m_firing;
	/// <summary>
	/// Seconds left in which a tap made while the car was busy will still be retried; Update counts
	/// it down.
	/// </summary>
	float m_tapQueued;
	bool m_firedThisTarget;
    float m_timeWithoutTap;
	bool m_gotLock;
	
	public void Start()
	{
		m_car = transform.parent.GetComponent<Car>();
	}

	public bool Reloading
	{
		get { return m_reloadTime > 0f; }
	}

	public bool Firing
	{
		get { return m_firing; }
	}

	public void SendHealthTo(Car target)
	{
		// Healing is allowed only while the car is out of the shop (network shop state None).
		if (m_car.NetworkShopState != Car.KinematicState.None)
			return;

        if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
        {
            return;
        }

		m_target = target;
		m_gotLock = true;
		Fire();

        if (target == null)
            Debug.LogError("Target is null, wtf...");

        target.FlashWhite(m_car.PropVisual.m_whiteFlashTime);

		if(m_car.PropWeapons.m_tapHealEffect != null)
        {
			target.ApplyForceEffect(m_car.PropWeapons.m_tapHealEffect, 1.0f);
        }
	}

	public void Fire()
	{

		// While the car is reloading or firing, the tap is kept for m_maxTimeQueueHeal seconds.
		// Update calls Fire again once the car is free or the reload timer ends.
		if (m_car.IsReloading || m_car.IsFiring)
		{
            // queue for retry
			m_tapQueued = m_car.PropWeapons.m_maxTimeQueueHeal;
			return;
		}

        if (m_target == null || m_target.IsDead)
        {
            return;
        }

		m_target.TargetRing.GetComponent<TargetRingNewAnimations>().StartShootingNew(true);

		m_firedThisTarget = true;
		m_timeWithoutTap = 0f;

		m_firing = true;

		m_definition.m_deployAudioLink.Play(transform);

		//do network stuff first
		if (Bootstrap.Instance != null && m_car.IsLocal && m_target.IsNetworked)
		{
			// The third value is an absolute server time, not a duration. For example, a 0.5 s
			// warm-up adds 500 ms to the current timestamp, so each receiver can work out how much
			// warm-up remains.
			int[] data = new int[] {
				m_car.NetworkViewID,
				m_target.NetworkViewID,
				PhotonNetwork.ServerTimestamp + (int)(m_definition.m_warmUpTime * 1000)
			};

			PhotonNetwork.RaiseEvent(55, data, true, RaiseEventOptions.Default);
		}
		else
		{
			var health = 1;
			var points = 0;
			var units = 0;

			StartCoroutine(HealLocal(m_target, m_definition.m_warmUpTime, health, points, units));
		}
	}

	public System.Collections.IEnumerator HealLocal(Car target, float waitTime, int health, int points, int unitsPerHeal)
	{
		StartLocalHeal(waitTime);

		yield return new WaitForSeconds(waitTime);

		// The reload starts only after the warm-up, so a full cycle lasts warm-up plus reload.
		m_reloadTime = m_definition.m_reloadTime;

		if (target != null && !target.IsNetworked)
		{
			target.DoLocalHeal(health, m_car);

			m_car.AddScore(points, Car.ScoreSource.Other);
		}

		m_firing = false;

		// Spawns one rocket per health unit, then one per point, and only the first `health`
		// rockets are marked as heals. For example, health 1 and points 0 give a single rocket
		// with index 0 and isHealer true.
		for (int i = 0; i < health + points; i++)
		{
			FireProjectileVisual(target, i, i < health, unitsPerHeal);
		}
	}

	public void HealNetworkRemote(int target, int serverTime, int health, int points, int unitsPerHeal)
	{
		Car targetCar = Car.GetByViewID(target);

		if (targetCar != null)
		{
			// Turns the sender's target time into a remaining wait in seconds. It can be zero or
			// negative when the message arrives after the warm-up has ended.
			float waitTime = (serverTime - PhotonNetwork.ServerTimestamp) / 1000f;

			StartCoroutine(HealLocal(targetCar, waitTime, health, points, unitsPerHeal));
		}
	}

	public void StartLocalHeal(float waitTime)
	{

	}

	public void FireProjectileVisual(Car target, int index, bool isHealer, int unitsPerHeal)
	{
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		
		Vector3 explosionOffset = target.RandomExplosionOffset();

        if (m_car == Car.LocalPlayerCar && m_target!=null)
        {
            m_target.TargetRing.GetComponent<TargetRingNewAnimations>().AddArrowObject(true);
        }


		HealerRocket rocket = Game.Instance.PooledInstantiate(m_definition.m_projectilePrefab.gameObject, transform, position, rotation).GetComponent<HealerRocket>();
		
        rocket.enabled = true;

		rocket.Reset();
		rocket.Setup(m_definition, target, m_car, explosionOffset, isHealer, m_car.transform);
		rocket.Units = unitsPerHeal;
		// Staggers the launches: with a delay of 0.1, index 2 waits 0.2 s. Index 0 plays its
		// launch visual here. Later rockets call DoHealVisual themselves when their delay runs out
		// in HealerRocket.Update.
		rocket.SetDelay(index * m_definition.m_delayBetweenHeals);

		if (index == 0)
		{
			rocket.DoHealVisual();
		}
	}

	void Update()
	{
		// Rings are managed only for the local player's car. While firing, only the current
		// target's ring is shown. Otherwise Car chooses which rings to show, based on closeness.
		if (m_car == Car.LocalPlayerCar)
		{
            
			//auto mark target
			if (Firing)
			{

				for (int i = 0; i < Car.m_allCarsList.Count; i++)
				{
					if (Car.m_allCarsList[i] == m_target)
					{
						Car.m_allCarsList[i].TargetRing.Show(true);
					}
					else
					{
						Car.m_allCarsList[i].TargetRing.Hide();
					}
				}

			}
			else if (m_car.IsReloading)
			{
				m_car.SetClosestTargetRings(false); // false -- show only attack healer
			}
			else if (!m_car.IsFiring && !m_car.IsReloading)
			{
				m_car.SetClosestTargetRings(true);
			}
		}

		//checks that the target is available and that it's not firing
		if (m_target != null)
		{
			// Retries a queued tap as soon as the car is neither firing nor reloading.
			if (m_tapQueued > 0.0f && !m_car.IsFiring && !m_car.IsReloading)
			{
				m_tapQueued = 0.0f;
				Fire();
			}

            // Counts time since the lock was taken without a shot, stopping at
            // m_timeToTapToFireUI; Fire resets it to zero.
            if (m_car == Car.LocalPlayerCar && m_gotLock && !m_firedThisTarget && m_timeWithoutTap < m_car.PropWeapons.m_timeToTapToFireUI)
            {
                m_timeWithoutTap += Time.deltaTime;
            }
		}

		// When the helper reports that the reload timer is done, any queued tap fires.
		if (MathExtensions.TimerTowardsZeroLazy(ref m_reloadTime))
		{
			if (m_tapQueued > 0.0f)
			{
				m_tapQueued = 0.0f;
				Fire();
			}
		}

		if (m_tapQueued > 0f)
		{
			// A queued tap expires once its window runs out; the value is clamped at zero.
			m_tapQueued = Mathf.Max(0.0f, m_tapQueued - Time.deltaTime);
		}
	}
}
