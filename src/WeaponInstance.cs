/*
 * Runs one weapon mounted on a car, from setup to teardown, for both player and AI cars.
 * SetupPreload stores the car and definition and SetupPostLoad reads them to set ammo, spawn the
 * gun visual and the ammo UI, so the two must run in that order. Each frame Update keeps the
 * target list, turret rotation, speed, reload tint and queued taps up to date, and it ends the
 * weapon when the reload finishes with no ammo left. FireAt and Fire choose targets and spend
 * ammo. Networked targets get a network request, while local targets get locally rolled hit counts
 * that the FireLocal coroutine (also used by FireNetworkRemote) turns into damage and visuals
 * after the warm-up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CrashyTownServerData;

public class WeaponInstance : MonoBehaviour
{
	/// <summary>
	/// Targets of the current shot. Index 0 is the primary target: the turret tracks it, Target
	/// returns it, and the single-target visuals aim at it. Null entries are removed in Update and
	/// in Fire.
	/// </summary>
	private List<Car> m_targets = new List<Car>();
	private WeaponProperties m_definition;
	private Car m_car;
	/// <summary>
	/// Seconds of reload left. FireLocal sets it to the definition's reload time after the warm-up,
	/// and Update counts it down. Reloading is true while it is above zero.
	/// </summary>
	private float m_reloadTime = 0f;
	/// <summary>
	/// Set by FireAt for the player, and set every frame an AI has targets. It is cleared when an
	/// AI loses all its targets.
	/// </summary>
	private bool m_gotLock = false;
	/// <summary>
	/// Ammo units left. A value of zero at setup marks the weapon as infinite. A value of zero
	/// later means the weapon is empty, and the weapon is torn down when the reload ends.
	/// </summary>
	private int m_ammo;
	/// <summary>
	/// Running count of attacks fired. Each shot adds m_attacksPerShot, and FireProjectileVisual
	/// uses the count to rotate through spawn points and ammo meshes from one shot to the next.
	/// </summary>
	private int m_currentAmmoFiring;
	/// <summary>
	/// True from the moment Fire commits a shot until FireLocal finishes its warm-up. CancelFiring
	/// clears it early.
	/// </summary>
	private bool m_firing = false;
	private bool m_infiniteAmmo = false;
	/// <summary>
	/// Seconds a tap stays queued after Fire was called while the car was busy. Update lowers it
	/// toward zero and fires once the car is free or the reload ends.
	/// </summary>
	private float m_tapQueued = 0f;
	/// <summary>
	/// Time the player has held a lock without firing, capped at m_timeToTapToFireUI. Fire resets
	/// it, and so does an AI losing its targets.
	/// </summary>
	private float m_timeWithoutTap = 0f;
	private bool m_firedThisTarget = false;
	private WeaponVisual m_weaponVisualDef;
	private Transform m_weaponVisual;
	private WeaponTargettingLaser m_weaponAiming;
	private MasterAudioLoopLink m_weaponDeployAudioLink = null;
	/// <summary>
	/// Per-instance clone of the gun material, made only for the local player, so that the reload
	/// tint in Update changes this gun alone and not the shared asset.
	/// </summary>
	private Material m_localMaterialCopy = null;
	/// <summary>
	/// Point ten units ahead of the car, taken once at setup and not updated when the car moves.
	/// Held tracers use it as a destination when there is no car.
	/// </summary>
	private Vector3 m_carShotgunPos = Vector3.zero;
	/// <summary>
	/// Primary target the turret turns toward. It is set for each shot and cleared when the reload
	/// ends, after which the turret eases back to its parent's rotation.
	/// </summary>
	private GameObject m_turretTrack = null;
	/// <summary>
	/// When true, the depth texture user on the camera is released, both when the reload ends and
	/// in DestroyMe.
	/// </summary>
	private bool m_isUsingDepth = false;

	private bool m_setup = false;
	public bool IsSetup { get { return m_setup; } }

	/// <summary>
	/// Recursively gives every MeshRenderer under visualBase the same material instance. The first
	/// renderer found clones its sharedMaterial into newMaterial, and the ref parameter passes that
	/// instance on to all later renderers and children. If newMaterial is already non-null, nothing
	/// is cloned and that material is reused. GetComponentsInChildren already reaches all
	/// descendants, so the recursion assigns the same instance to them again.
	/// </summary>
	public void CloneMaterials(Transform visualBase, ref Material newMaterial)
	{
		foreach (MeshRenderer mr in visualBase.transform.GetComponentsInChildren<MeshRenderer>())
		{
			if (newMaterial == null)
			{
				newMaterial = new Material(mr.sharedMaterial);
			}
			mr.sharedMaterial = newMaterial;
		}
		foreach (Transform child in visualBase)
		{
			CloneMaterials(child, ref newMaterial);
		}
	}

	/// <summary>
	/// Runs both setup phases together. SetupPreload only stores the car and definition, and
	/// SetupPostLoad reads them, so the order of the two calls matters.
	/// </summary>
	public void Setup(Car car, WeaponProperties definition)
	{
		SetupPreload(car, definition);
		SetupPostLoad();
	}

	public void SetupPreload(Car car, WeaponProperties definition)
	{
		m_car = car;
		m_definition = definition;
	}

	public void ShowGetTitle()
	{
	}

	/// <summary>
	/// Refills to the perk-adjusted starting ammo. The on-screen counter counts shots, not units:
	/// 12 ammo with 3 used per attack refills 4 shots. It reads m_weaponVisualDef directly, so it
	/// expects SetupPostLoad to have found a WeaponVisual.
	/// </summary>
	public void FullAmmo()
	{
		m_ammo = m_car.GetPerkIntValue(m_definition.m_startingAmmo, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_startingAmmo", Definition.name);
		if (m_weaponVisualDef.m_ammoUI != null && m_car == Car.LocalPlayerCar)
		{
			Game.Instance.m_onscreenAmmo.Refill(m_ammo / m_definition.m_ammoConsumedPerAttack);
		}
	}

	public void CancelFiring()
	{
		m_firing = false;
	}

	public void SetupPostLoad()
	{
		m_setup = true;

		ShowGetTitle();

		// Taken once at setup, so later car movement does not change this fallback point.
		m_carShotgunPos = m_car.transform.position + m_car.transform.forward * 10f;

		if (m_definition.m_equipForceEffect != null)
		{
			m_car.ApplyForceEffect(m_definition.m_equipForceEffect, 1);
		}
		// Starting ammo goes through the car's perk lookup, so perks can raise or lower it. The
		// infinite check below tests the perk-adjusted value.
		m_ammo = m_car.GetPerkIntValue(m_definition.m_startingAmmo, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_startingAmmo", Definition.name);
		if (m_ammo == 0)//0 means infinite
		{
			m_infiniteAmmo = true;
		}

		if (m_definition.m_visualGun != null)
		{
			// Spawned at the origin and then parented with worldPositionStays false, so the gun
			// sits at this weapon's local origin.
			m_weaponVisual = Instantiate(m_definition.m_visualGun, Vector3.zero, Quaternion.identity);
			m_weaponVisual.SetParent(transform, false);
			// Only local-player weapons that use the reload curve get their own material. Update
			// tints only when m_localMaterialCopy exists.
			if (m_car == Car.LocalPlayerCar && m_definition.m_useReloadCurve)
			{
				//Hacky re-colour system
				CloneMaterials(m_weaponVisual, ref m_localMaterialCopy);
			}
			// Puts the whole spawned visual hierarchy on layer 10 through MoveToLayer.
			MoveToLayer(m_weaponVisual.transform, 10);
			if (m_weaponVisual.GetComponent<WeaponVisual>() != null)
			{
				m_weaponVisualDef = m_weaponVisual.GetComponent<WeaponVisual>();
				if (m_definition.m_aimingObject != null &&  m_car == Car.LocalPlayerCar && m_weaponVisualDef.m_instaniateTapParent != null)
				{
					// The aiming object exists only for the local player. Setting the Z scale to
					// zero flattens it along its local depth axis.
					m_weaponAiming = Instantiate(m_definition.m_aimingObject, m_weaponVisualDef.m_instaniateTapParent, false);
					m_weaponAiming.transform.localScale = new Vector3(1f, 1f, 0f);
				}

				if (m_weaponVisualDef.m_ammoUI != null)
				{
					if (m_car == Car.LocalPlayerCar)
					{
						if (!m_infiniteAmmo)
						{
							// The ammo UI is set up in shots: integer division of units by ammo
							// per attack, so 10 units at 3 per attack shows 3.
							Game.Instance.m_onscreenAmmo.SetUpAmmo(m_ammo / m_definition.m_ammoConsumedPerAttack);
						}
						else
						{ //infinite Ammo
						}
					}
					else
					{
						if (m_definition.m_nonPlayerCarAmmoMesh != null)
						{
						}
					}
				}
			}
		}
	}

	public WeaponProperties Definition
	{
		get { return m_definition; }
	}

	/// <summary>
	/// Sets the layer on root and, depth first, on every descendant transform.
	/// </summary>
	private void MoveToLayer(Transform root, int layer)
	{
		root.gameObject.layer = layer;
		foreach (Transform child in root)
		{
			MoveToLayer(child, layer);
		}
	}

	/// <summary>
	/// Runs in a fixed order each frame: AI target upkeep, null pruning, target rings, queued taps,
	/// turret rotation, speed override, reload tint, reload end, then tap decay. A tap fired
	/// earlier in the frame can therefore still be affected by the reload-end block later in the
	/// same frame.
	/// </summary>
	private void Update()
	{
		if (m_car != null && m_car.IsAI)
		{
			if (m_targets.Count == 0)
			{
				// An idle AI looks for a target only when it is not in shop state. If the search
				// comes back null, the null sweep below removes that entry.
				if (m_car.NetworkShopState == Car.KinematicState.None)
				{
					m_targets.Add(m_car.FindClosestOtherTeam(m_definition.m_lockOnRange));
				}
			}
			else
			{
				for (int i = 0; i < m_targets.Count; i++)
				{
					Car target = m_targets[i];
					// Drops targets that are gone, out of lock range, dead, disabled, or in shop
					// state. It drops all of them when the AI itself is in shop state.
					// Decrementing i after RemoveAt keeps the next element from being skipped.
					if (target == null || (Vector3.Distance(m_car.transform.position, target.transform.position) > m_definition.m_lockOnRange) || target.IsDead || target.IsDisabledForROI || target.NetworkShopState != Car.KinematicState.None || m_car.NetworkShopState != Car.KinematicState.None)
					{
						m_targets.RemoveAt(i--);
					}
				}
				// Losing every target resets the lock state, so the next target starts fresh.
				if (m_targets.Count == 0)
				{
					m_gotLock = false;
					m_firedThisTarget = false;
					m_timeWithoutTap = 0f;
				}
			}
		}

		// Applies to every car, player included. Destroyed Unity objects compare equal to null
		// here.
		for (int i = 0; i < m_targets.Count; i++)
		{
			if (m_targets[i] == null)
			{
				m_targets.RemoveAt(i--);
			}
		}

		if (m_car == Car.LocalPlayerCar)
		{

			// While firing, a ring shows only on cars in m_targets. Otherwise the closest-target
			// rings are hidden during a reload and shown when the car is idle.
			if (Firing)
			{
				for (int i = 0; i < Car.m_allCarsList.Count; i++)
				{
					if (m_targets.Exists(x => x == Car.m_allCarsList[i]))
					{
						Car.m_allCarsList[i].TargetRing.Show();
					}
					else
					{
						Car.m_allCarsList[i].TargetRing.Hide();
					}
				}
			}
			else if (m_car.IsReloading)
				m_car.SetClosestTargetRings(false);
			else if (!m_car.IsFiring && !m_car.IsReloading)
				m_car.SetClosestTargetRings(true);
        }

		if (m_targets.Count > 0)
		{

			if (m_car != null && m_car.IsAI)
			{
				m_gotLock = true;
			}

			// A queued tap fires as soon as the car has ammo and is neither firing nor reloading.
			// Clearing it first makes one tap give at most one shot.
			if (m_tapQueued > 0f)
			{
				if (m_ammo > 0 || m_infiniteAmmo)
				{
					if (!m_car.IsFiring && !m_car.IsReloading)
					{
						m_tapQueued = 0f;
						Fire();
					}
				}
			}

			if (m_car == Car.LocalPlayerCar)
			{
				if (m_gotLock && !m_firedThisTarget)
				{
					// Counts up only until it reaches the UI threshold, then holds.
					if (m_timeWithoutTap < m_car.PropWeapons.m_timeToTapToFireUI)
					{
						m_timeWithoutTap += Time.deltaTime;
					}
				}
			}
		}

		if (m_weaponVisualDef != null && m_weaponVisualDef.m_rotatorTransform != null)
		{
			Quaternion lookRotation;
			// The equal-position check avoids passing a zero direction to LookRotation.
			if (m_turretTrack != null && m_turretTrack.transform.position != m_car.transform.position)
			{
				lookRotation = Quaternion.AngleAxis(m_car.transform.rotation.y, Vector3.up) * Quaternion.LookRotation((m_turretTrack.transform.position - m_car.transform.position).normalized, Vector3.up);
			}
			else
			{
				// With no target, the rotator eases back to its parent's rotation.
				lookRotation = m_weaponVisualDef.m_rotatorTransform.parent.rotation;
            }
			// RotateTowards caps the turn at m_trackRate degrees per second. At a rate of 180 and
			// 60 fps, the turret turns at most 3 degrees a frame.
			m_weaponVisualDef.m_rotatorTransform.rotation = Quaternion.RotateTowards(m_weaponVisualDef.m_rotatorTransform.rotation, lookRotation, m_definition.m_trackRate * Time.deltaTime);
		}

		if (m_car == Car.LocalPlayerCar)
		{
			// While firing, the speed override falls linearly to m_minCarSlowdown over
			// m_carSlowdownTime. For example, a minimum of 0.4 and a time of 2 give a rate of 0.3
			// per second, so the speed goes from 1 to 0.4 in 2 seconds and holds. Otherwise the
			// override is reset every frame to the perk-adjusted carrying speed.
			if (Firing && m_definition.m_minCarSlowdown != 1f)
			{
				float v = m_car.GetVelocityOverride();
				float diff = 1f - m_definition.m_minCarSlowdown;
				float rateChange = diff / m_definition.m_carSlowdownTime;
				v = Mathf.Max(m_definition.m_minCarSlowdown, v - rateChange * Time.deltaTime);
				m_car.SetVelocityOverride(v);
			}
			else
			{
				m_car.SetVelocityOverride(m_car.GetPerkFloatValue(m_definition.m_carSpeedWhenCarrying, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_carSpeedWhenCarrying", m_definition.name));
			}
		}

		if(m_localMaterialCopy != null)
		{
			// rate sets the green and blue channels, so 1 is white and 0 is full red. The curve
			// input runs from 0 at the start of a reload to 1 at its end. With a curve that maps x
			// to x, half way through gives rate 0.5 and the colour (1, 0.5, 0.5).
			float rate = 1f - m_car.PropVisual.m_reloadRedCurve.Evaluate(1f - m_reloadTime / m_definition.m_reloadTime);
			if(m_ammo == 0 && !m_infiniteAmmo)
            {
				rate = 1f; //No Ammo, steady red is maximum reload
            }
			m_localMaterialCopy.SetColor("_MainTint", new Color(1f, rate, rate));
		}

		// When MathExtensions.TimerTowardsZeroLazy returns true, this block ends the reload. It
		// releases depth use, drops the turret target, stops the cooldown effect and shows every
		// ammo mesh hidden by FireProjectileVisual.
		if (MathExtensions.TimerTowardsZeroLazy(ref m_reloadTime))
		{
			if(m_isUsingDepth)
			{
				m_isUsingDepth = false;
				Game.Instance.Camera.RemoveDepthTextureUser();
			}
			m_turretTrack = null;
			if (m_weaponVisualDef != null && m_weaponVisualDef.m_cooldownSystem != null)
			{
				m_weaponVisualDef.m_cooldownSystem.Stop();
			}
			if(m_weaponVisualDef != null)
            {
				if (m_weaponVisualDef.m_ammoVisualTransforms != null && m_weaponVisualDef.m_ammoVisualTransforms.Length > 0)
				{
					for (int i = 0; i < m_weaponVisualDef.m_ammoVisualTransforms.Length; i++)
					{
						MeshRenderer mr = m_weaponVisualDef.m_ammoVisualTransforms[i].GetComponent<MeshRenderer>();
						if (mr != null)
						{
							mr.enabled = true;
						}
					}
				}
			}
			// When the weapon is empty and not infinite, it shows the out-of-ammo message and the
			// decouple animation. It then invokes NetworkDestroy after 1.5 s and DestroyMe after
			// 2.5 s. Invoke looks these methods up by name, so renaming them breaks these calls.
			if (m_ammo == 0 && !m_infiniteAmmo)
			{
				if (m_car == Car.LocalPlayerCar && m_definition.m_showOutOfAmmo)
				{
					Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.AMMO, m_definition.m_uiColour, m_definition.m_bottomOutOfAmmoString, 0f, null);
					m_definition.m_outOfAmmoAudioLink.Play(null, false);
				}
				if (m_definition.m_decoupleStateName != string.Empty && m_weaponVisualDef != null)
				{
					m_weaponVisualDef.m_animator.Play(m_definition.m_decoupleStateName, 0, 0f);
				}
				this.Invoke("DestroyMe", 2.5f);
				this.Invoke("NetworkDestroy", 1.5f);
			}
			else if (m_tapQueued > 0f)
			{
				// A tap queued during the reload fires as soon as the reload ends.
				m_tapQueued = 0f;
				Fire();
			}
		}

		if (m_tapQueued > 0f)
		{
			// Decays the queue window and clamps it at zero, so a tap expires after
			// m_maxTimeQueueFire seconds.
			m_tapQueued = Mathf.Max(0, m_tapQueued - Time.deltaTime);
		}
	}

	/// <summary>
	/// Only the local player's car, and only when Bootstrap exists, announces the end of the
	/// weapon. It sends the car's view ID as the event content, with the reliable flag passed as
	/// true.
	/// </summary>
	public void NetworkDestroy()
	{
		if (Bootstrap.Instance != null && m_car == Car.LocalPlayerCar)
		{
			PhotonNetwork.RaiseEvent((byte)Car.PhotonEventID.WeaponEnded, m_car.NetworkViewID, true, RaiseEventOptions.Default);
		}
	}

	/// <summary>
	/// The teardown order is: clear the rings, release the depth user, destroy the visual, restore
	/// full speed for the local car, stop the deploy audio, then destroy this object. Unity defers
	/// Destroy to the end of the frame, so the final RemoveWeapon call still runs.
	/// </summary>
	public void DestroyMe()
	{
		m_car.SetClosestTargetRings(false);
		if (m_isUsingDepth)
		{
			m_isUsingDepth = false;
			Game.Instance.Camera.RemoveDepthTextureUser();
		}
		if (m_weaponVisual != null)
		{
			Destroy(m_weaponVisual.gameObject);
		}
		if (m_car == Car.LocalPlayerCar)
		{
			m_car.SetVelocityOverride(1f);
		}
		m_weaponDeployAudioLink.Stop();
		Destroy(gameObject);
		m_car.RemoveWeapon();
	}

	/// <summary>
	/// Compares against the definition's raw starting ammo, not the perk-adjusted value that setup
	/// uses.
	/// </summary>
	public bool HasFullAmmo
	{
		get { return m_ammo == m_definition.m_startingAmmo; }
	}

	/// <summary>
	/// Builds one entry per rolled attack, paired with its damage points: hits first, then crits,
	/// then misses. For example, 2 hits, 1 crit and 1 miss give [Hit, Hit, Critical, Miss] before
	/// any shuffle. Order matters because FireLocal gives entry i the visual index i, which sets
	/// its spawn point and delay.
	/// </summary>
	private Tuple<HitType, int>[] ShuffledHitType(WeaponFireResult wfr)
	{
		Tuple<HitType, int>[] hitTypes = new Tuple<HitType, int>[wfr.m_misses + wfr.m_hits + wfr.m_crits];
		for (int i = 0; i < wfr.m_hits; i++)
		{
			hitTypes[i] = new Tuple<HitType, int>(HitType.Hit, wfr.m_hitPnts);
		}
		for (int i = 0; i < wfr.m_crits; i++)
		{
			hitTypes[i + wfr.m_hits] = new Tuple<HitType, int>(HitType.Critical, wfr.m_critPnts);
		}
		for (int i = 0; i < wfr.m_misses; i++)
		{
			hitTypes[i + wfr.m_crits + wfr.m_hits] = new Tuple<HitType, int>(HitType.Miss, 0);
		}
		if (m_definition.m_shuffle)
		{
			RandomExtensions.Shuffle(new System.Random(), hitTypes);
		}
		return hitTypes;
	}

	public bool HasAmmo
	{
		// Infinite weapons always report ammo, even though m_ammo stays at zero.
		get { return m_ammo != 0 || m_infiniteAmmo; }
	}

	public bool InifiniteAmmo { get { return m_infiniteAmmo; } }

	//Called by the player touching a target
	public void FireAt(Car target)
	{
		// Ignored while the car is in shop state or while the network has high latency. No tap is
		// queued in either case.
		if (m_car.NetworkShopState != Car.KinematicState.None)
		{
			return;
		}
		if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
		{
			return;
		}
		m_gotLock = true;
		// The touched car replaces any earlier targets as the primary target.
		m_targets.Clear();
		m_targets.Add(target);
		// MultiHit weapons add nearby enemies in the order ClosestEnemies returns them. They skip
		// the primary, dead, disabled and shop-state cars, and stop once the count reaches
		// m_targetLimit. With a limit of 3, that is the primary plus the first two eligible
		// enemies.
		if (m_definition.m_weaponType == WeaponProperties.WeaponType.MultiHit)
		{
			List<Car> cars = m_car.ClosestEnemies();
			for (int i = 0; i < cars.Count; i++)
			{
				Car car = cars[i];
				if (car == target)
					continue;
				if (car.IsDead || car.IsDisabledForROI || car.NetworkShopState != Car.KinematicState.None)
				{
					continue;
				}
				m_targets.Add(car);
				if (m_targets.Count >= m_definition.m_targetLimit)
				{
					break;
				}
			}
		}
		// The flash and the tap force are applied before Fire, even when Fire then only queues the
		// tap or fails for lack of ammo.
		target.FlashRed(m_car.PropVisual.m_redFlashTime);
		if (m_car.PropWeapons.m_tapFireEffect != null)
		{
			target.ApplyForceEffect(m_car.PropWeapons.m_tapFireEffect, 1);
		}
		Fire();
	}

	//Fires Weapon, takes into account reload times
	public void Fire()
	{
		// When the car is busy, the tap is queued for m_maxTimeQueueFire seconds, and Update fires
		// it later.
		if (m_car.IsReloading || m_car.IsFiring)
		{
			m_tapQueued = m_car.PropWeapons.m_maxTimeQueueFire;
			return;
		}
		if (m_ammo == 0 && !m_infiniteAmmo)
		{
			return;
		}
		// Removes null and dead targets, starts the player's ring animation, and collects the view
		// IDs of networked targets.
		List<int> networkedTargetIDs = new List<int>();
		for (int i = 0; i < m_targets.Count; i++)
		{
			//Remove dead targets
			if (m_targets[i] == null || m_targets[i].IsDead)
			{
				m_targets.RemoveAt(i--);
			}
			else
			{
				if (!m_car.IsAI)
				{
					m_targets[i].TargetRing.GetComponent<TargetRingNewAnimations>().StartShootingNew();
				}
				if (m_targets[i].IsNetworked)
				{
					networkedTargetIDs.Add(m_targets[i].NetworkViewID);
				}
			}
		}
		// If no target survives, the shot is abandoned and the firing flag is cleared. No ammo has
		// been spent yet at this point.
		if (m_targets.Count == 0)
		{
			m_firing = false;
			return;
		}
		// The turret aims at the first surviving target.
		m_turretTrack = m_targets[0].gameObject;

		if (m_definition.m_instantiateTap != null && m_weaponVisualDef.m_instaniateTapParent != null)
		{
			Instantiate(m_definition.m_instantiateTap, m_weaponVisualDef.m_instaniateTapParent.position, (m_definition.m_instantiateTap.rotation * m_weaponVisualDef.m_instaniateTapParent.rotation), m_weaponVisualDef.m_instaniateTapParent);
		}
		int ammoSpent = Mathf.Min(m_ammo, m_definition.m_ammoConsumedPerAttack);

		bool debugInfinite = false;
		// Ammo is not spent in the tutorial scene or on infinite weapons. Otherwise it is clamped
		// at zero: 2 left with 3 per attack leaves 0.
		if (!debugInfinite && SceneManagerHelper.ActiveSceneName != "tutorial" && !m_infiniteAmmo)
		{
			m_ammo = Mathf.Max(0, m_ammo - m_definition.m_ammoConsumedPerAttack);
		}
		m_firedThisTarget = true;
		m_timeWithoutTap = 0f;
		m_firing = true;
		// Networked targets get a request stamped with the fire time, which is the server
		// timestamp plus the warm-up in milliseconds (a 0.75 s warm-up adds 750). This path starts
		// no local damage or visuals for them.
		if (networkedTargetIDs.Count > 0)
		{
			WeaponFireRequest wfr = new WeaponFireRequest
			{ 
				m_senderViewID = m_car.NetworkViewID,
				m_weaponID = m_definition.CRC,
				m_time = PhotonNetwork.ServerTimestamp + (int)(m_definition.m_warmUpTime * 1000f),
				m_targetViewIDs = networkedTargetIDs.ToArray(),
				m_power = 1
			};
			PhotonNetwork.RaiseEvent((byte)Car.PhotonEventID.WeaponFire, wfr, true, RaiseEventOptions.Default);
		}

		// When any target is local, hit counts are rolled here against the first local target, and
		// FireLocal runs over every local target. Mixed targets lead to both a request and a local
		// fire. Points are stored as a third of the damage, so a damage of 30 gives m_hitPnts 10.
		if (m_targets.Count > networkedTargetIDs.Count)
		{
			WeaponFireResult wfr = new WeaponFireResult { m_hitPnts = (byte)(m_definition.m_damagePerImpact / 3), m_critPnts = (byte)(m_definition.m_critDamage / 3) };

			if (m_definition.m_weaponType == WeaponProperties.WeaponType.Projectile)
			{
				// The projectile attack count goes through the perk lookup. The hitscan and
				// multi-hit counts use the raw m_attacksPerShot.
				GetHMCProjectiles(m_targets.Find(x => !x.IsNetworked), m_car.GetPerkIntValue(m_definition.m_attacksPerShot, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_attacksPerShot", m_definition.name), out wfr.m_misses, out wfr.m_hits, out wfr.m_crits);
			}
			else if (m_definition.m_weaponType == WeaponProperties.WeaponType.MultiHit)
			{
				// GetHMCMultiHit sets hits to 1 and misses and crits to 0.
				GetHMCMultiHit(m_targets.Find(x => !x.IsNetworked), m_definition.m_attacksPerShot, out wfr.m_misses, out wfr.m_hits, out wfr.m_crits);
			}
			else
			{
				GetHMCHitscan(m_targets.Find(x => !x.IsNetworked), m_definition.m_attacksPerShot, out wfr.m_misses, out wfr.m_hits, out wfr.m_crits);
			}

			StartCoroutine(FireLocal(m_targets.FindAll(x => !x.IsNetworked).ToArray(), m_definition.m_warmUpTime, wfr));
		}
	}

	public void FireNetworkRemote(int[] targets, WeaponFireResult fireResult)
	{
		// Coroutines cannot start on an inactive object, so a remote fire received while the
		// object is disabled is dropped.
		if (!gameObject.activeSelf)
		{
			Debug.LogWarning("Remote weapon failed - object disabled");
			return;
		}
		// Needs at least one ID. Unknown view IDs give null cars, and FireLocal skips them when it
		// applies damage.
		if (Car.GetByViewID(targets[0]) != null)
		{
			m_turretTrack = Car.GetByViewID(targets[0]).gameObject;
		}
		// The wait is the time left until the stamped fire time. For example, 5000 against a
		// server time of 4400 gives 0.6 s. A past time gives a negative wait, and StartLocalFire
		// then leaves the animator speed unchanged.
		float waitTime = (float)(fireResult.m_time - PhotonNetwork.ServerTimestamp) / 1000f;
		StartCoroutine(FireLocal(System.Array.ConvertAll(targets, x => Car.GetByViewID(x)), waitTime, fireResult));
	}

	/// <summary>
	/// Starts the warm-up animation and the looping deploy audio. The animator speed is scaled so
	/// the warm-up clip fills the wait: a 1.5 s clip with a 0.5 s wait runs at speed 3. The loop
	/// handle is kept so DestroyMe can stop it.
	/// </summary>
	private void StartLocalFire(float waitTime)
	{
		if (m_weaponVisualDef == null || m_weaponVisualDef.m_animator == null)
		{
			return;
		}
		m_weaponVisualDef.m_animator.SetTrigger(m_definition.m_warmupTrigger);
		float animationTime  = m_definition.m_warmupAnimation.length;
		if (waitTime >= 0f)
		{
			m_weaponVisualDef.m_animator.speed = animationTime / waitTime;
		}
		m_definition.m_deployAudioLink.PlayLoop(m_weaponVisualDef.transform, ref m_weaponDeployAudioLink);
	}

	private IEnumerator FireLocal(Car[] targets, float waitTime, WeaponFireResult fireResult)
	{
		// Records the source and destination positions carried by the result on the firing car and
		// on each target.
		m_car.m_lastNetworkWeaponFirePos = new Vector3(fireResult.m_sourceX, fireResult.m_sourceY, fireResult.m_sourceZ);
		for (int i = 0; i < targets.Length; i++)
		{
			// When the local player is a target, it records this car as an attacker.
			if (targets[i] == Car.LocalPlayerCar)
			{
				Car.LocalPlayerCar.AddAttackerForPOI(m_car);
			}
			if (targets[i] != null)
			{
				targets[i].m_lastNetworkWeaponFirePos = new Vector3(fireResult.m_destX, fireResult.m_destY, fireResult.m_destZ);
			}
		}
		StartLocalFire(waitTime);

		if (SceneManagerHelper.ActiveSceneName == "tutorial" && m_car == Car.LocalPlayerCar)
		{
			Game.Instance.m_tutorialMessagesManager.RespondToShoot();
		}

		yield return new WaitForSeconds(waitTime);

		// The reload starts only after the warm-up, not at the tap.
		m_reloadTime = m_definition.m_reloadTime;
		if (m_weaponVisualDef != null && m_weaponVisualDef.m_cooldownSystem != null)
		{
			m_weaponVisualDef.m_cooldownSystem.Play();
		}
		if (m_weaponVisualDef != null)
		{
			m_weaponVisualDef.m_animator.speed = 1f;
			m_weaponVisualDef.m_animator.SetTrigger(m_definition.m_fireTrigger);
		}

		///Deal damage directly after shot
		for (int i = 0; i < targets.Length; i++)
		{
			// Damage goes only to targets that are neither networked nor locally invincible. It is
			// applied in two calls: 2 hits of 30 and 1 crit of 50 deal 60, then 50.
			if (targets[i] != null)
			{
				if (!targets[i].IsNetworked && !targets[i].IsLocalInvincible)
				{
					targets[i].DoLocalDamage(fireResult.m_hits * m_definition.m_damagePerImpact, m_car);
					targets[i].DoLocalDamage(fireResult.m_crits * m_definition.m_critDamage, m_car);
				}
			}
		}


		//Decrement ammo
		bool debugInfinite = false;
		// The on-screen counter drops one shot per fire for the local player, except in the
		// tutorial or with infinite ammo.
		if (m_car == Car.LocalPlayerCar && m_weaponVisualDef != null && m_weaponVisualDef.m_ammoUI != null && !debugInfinite && SceneManagerHelper.ActiveSceneName != "tutorial" && !m_infiniteAmmo)
		{
			Game.Instance.m_onscreenAmmo.SpendAmmo();
		}

		// Recoil is pushed away from the first target when there is one, and the local player's
		// camera also shakes. This reads targets[0], so the array must not be empty.
		if (m_definition.m_fireForceEffect != null)
		{
			if (targets[0] == null)
			{
				m_car.ApplyForceEffect(m_definition.m_fireForceEffect, 1);
			}
			else
			{
				m_car.ApplyForceEffect(m_definition.m_fireForceEffect, m_car.HitDirectionVectorFrom(targets[0]), 1);
			}
			if (m_car == Car.LocalPlayerCar)
			{
				Game.Instance.Camera.ApplyForceEffect(m_definition.m_fireForceEffect, 1);
			}
		}
		// Firing ends once the damage is applied, before the cosmetic visuals below spawn.
		m_firing = false;

		Tuple<HitType, int>[] hitTypes = ShuffledHitType(fireResult);

		// Projectile and hitscan spawn one visual per rolled entry at the first target. MultiHit
		// spawns one per slot up to m_targetLimit; empty slots and shielded targets show a miss,
		// and empty slots get 0 points.
		switch (m_definition.m_weaponType)
		{
			case WeaponProperties.WeaponType.Projectile:
				for (int i = 0; i < hitTypes.Length; i++)
				{
					FireProjectileVisual(targets[0], i, hitTypes[i].first, hitTypes[i].second);
				}
				break;

			case WeaponProperties.WeaponType.HitScan:
				for (int i = 0; i < hitTypes.Length; i++)
				{
					FireShotgunVisual(targets[0], m_car, hitTypes[i].first, hitTypes[i].second, i, m_car.transform.position + m_car.transform.forward * 10f);
				}

				if (m_definition.m_fireVisual != null && !m_definition.m_playShootEffectEveryTracer && m_weaponVisualDef != null)
				{
					Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_fireVisual, m_weaponVisualDef.m_instantiateFireVisualParent, m_weaponVisualDef.m_spawnTransforms[0].position, (m_definition.m_fireVisual.rotation * m_weaponVisualDef.m_spawnTransforms[0].rotation));
				}
				break;

			case WeaponProperties.WeaponType.MultiHit:
				if (m_definition.m_fireVisual != null)
				{
					for (int i = 0; i < m_definition.m_targetLimit; i++)
					{
						if (targets.Length > i)
						{
							FireMultiHitVisual(targets[i], i, (targets[i] == null || targets[i].HasShield) ?  HitType.Miss : HitType.Hit, fireResult.m_hitPnts);
						}
						else
						{
							FireMultiHitVisual(null, i, HitType.Miss, 0);
						}
					}
				}
				break;
		}
		// Advances the rotation offset, so the next shot starts from the next spawn point and ammo
		// mesh.
		m_currentAmmoFiring += m_definition.m_attacksPerShot;
	}

	/// <summary>
	/// Makes two rolls: the accuracy curve at the given distance decides hit or miss, then
	/// m_critChance decides crit among hits. Accuracy 0.8 and crit chance 0.25 give 20% miss, 20%
	/// crit and 60% hit.
	/// </summary>
	private HitType RollHitType(float distance)
	{
		if (Random.Range(0f, 1f) <= m_definition.m_projectileAccuracy.Evaluate(distance))
		{
			if (Random.Range(0f, 1f) <= m_definition.m_critChance)
			{
				return HitType.Critical;
			}
			return HitType.Hit;
		}
		return HitType.Miss;
	}

	public enum HitType
	{
		Miss = 0,
		Hit = 1,
		Critical = 2
	}

	public string WeaponName
	{
		get { return m_definition.name; }
	}

	public bool HasTarget
	{
		get { return m_targets.Count > 0; }
	}

	public Color WeaponColour
	{
		get { return m_definition.m_uiColour; }
	}

	public Car Target
	{
		get { return m_targets.Count > 0 ?  m_targets[0] : null; }
	}

	public bool Reloading
	{
		get { return m_reloadTime > 0f; }
	}

	public float ReloadAmount
	{
		// Runs from 0 just after a shot to 1 once reloaded. A 2 s reload with 0.5 s left gives
		// 0.75.
		get { return 1f - m_reloadTime / m_definition.m_reloadTime; }
	}

	public bool Firing
	{
		get { return m_firing; }
	}

	public bool ShowTargetUI
	{
		// Stays false for infinite weapons, because their m_ammo stays at zero.
		get { return Locked && m_ammo > 0; }
	}

	public bool Locked
	{
		get { return m_gotLock; }
	}

	/// <summary>
	/// With no target, every attack misses. In set-accuracy mode, the distance is scaled into the 0
	/// to 1 range (15 at a max of 30 gives 0.5) and each attack rolls the curve, then the crit
	/// chance. Otherwise it takes the angular span of the target's eight BoxCollider corners as
	/// seen from the first spawn point. Each attack picks a uniform angle within the raw spread and
	/// counts as a hit inside that span: a spread of 10 against a span of -3 to 3 hits about 30% of
	/// the time.
	/// </summary>
	private void GetHMCHitscan(Car target, int amountToFire, out byte misses, out byte hits, out byte crits)
	{
		misses = hits = crits = 0;
		if (target == null)
		{
			misses = (byte)amountToFire;
			return;
		}
		if (m_definition.m_setAccuracy)
		{
			float distClamped = Mathf.Clamp01(Vector3.Distance(target.transform.position, m_car.transform.position) / m_definition.m_setAccuracyToRangeMaxDist);
			for (int i = 0; i < amountToFire; i++)
			{
				if (Random.Range(0f, 1f) <= m_definition.m_setAccuracyToRange.Evaluate(distClamped))
				{
					if (Random.Range(0f, 1f) <= m_definition.m_critChance)
						crits++;
					else
						hits++;
				}
				else
				{
					misses++;
				}
			}
        }
		else
		{
			Vector3[] vertsList = MathExtensions.GetVertsFromBoxCollider(target.transform.GetComponent<BoxCollider>());
			float minAngle = float.MaxValue;
			float maxAngle = float.MinValue;
			for (int i = 0; i < 8; i++)
			{
				float angle = MathExtensions.AngleSigned((m_weaponVisualDef.m_spawnTransforms[0].position - target.transform.position).normalized, (m_weaponVisualDef.m_spawnTransforms[0].position - vertsList[i]).normalized, Vector3.up);
				minAngle = Mathf.Min(minAngle, angle);
				maxAngle = Mathf.Max(maxAngle, angle);
			}

			for (int i = 0; i < amountToFire; i++)
			{
				float random = Random.Range(-m_definition.m_attackSpreadMaxAngle, m_definition.m_attackSpreadMaxAngle);
				if (random > minAngle && random < maxAngle)
				{
					if (Random.Range(0f, 1f) <= m_definition.m_critChance)
						crits++;
					else
						hits++;
				}
				else
				{
					misses++;
				}
			}
		}
	}

	/// <summary>
	/// Chooses a shot angle that matches the rolled result, then finds where the tracer ends. Hits
	/// land inside the target's angular span, and misses land outside it but within the
	/// perk-adjusted spread. With no target, the span collapses to 0, so hits aim straight at
	/// nullTargetPosition.
	/// </summary>
	private void FireShotgunVisual(Car target, Car source, HitType hitType, int points, int index, Vector3 nullTargetPosition)
	{
		if (source == null)
		{
			return;
		}
		Vector3 targetTransformPosition;
		Vector3[] vertsList;

		float minAngle = float.MaxValue;
		float maxAngle = float.MinValue;

		if (m_car == Car.LocalPlayerCar && target != null)
		{
			target.TargetRing.GetComponent<TargetRingNewAnimations>().AddArrowObject();
		}

		Transform spawnTransform = source.transform;

		if (m_weaponVisualDef != null)
		{
			spawnTransform = m_weaponVisualDef.m_spawnTransforms[0];
		}

		if (target == null)
		{
			targetTransformPosition = nullTargetPosition;
			minAngle = maxAngle = 0f;
		}
		else
		{
			targetTransformPosition = target.transform.position;
			vertsList = MathExtensions.GetVertsFromBoxCollider(target.transform.GetComponent<BoxCollider>());
			for (int i = 0; i < 8; i++)
			{
				float angle = MathExtensions.AngleSigned((spawnTransform.position - target.transform.position).normalized, (spawnTransform.position - vertsList[i]).normalized, Vector3.up);
				minAngle = Mathf.Min(minAngle, angle);
				maxAngle = Mathf.Max(maxAngle, angle);
			}
		}

		float shotAngle = 0f;
		if (hitType == HitType.Critical || hitType == HitType.Hit)
		{
			shotAngle = UnityEngine.Random.Range(minAngle, maxAngle);
		}
		else
		{
			float attackSpreadMaxAngle = m_definition.m_attackSpreadMaxAngle;
			if(m_car != null)
			{
				attackSpreadMaxAngle = m_car.GetPerkFloatValue(m_definition.m_attackSpreadMaxAngle, PerkDefinition.PerkItem.ApplyTo.Weapon, "m_hitscanAngle", m_definition.name);
			}
			// lo_pos and hi_pos measure the room on each side of the target within the spread.
			// With a spread of 10 and a span of -3 to 3, both sides have 7, so ratio 0.5 gives an
			// even left or right choice. A span of 12 to 15 leaves no room on the right, so the
			// miss is drawn from -10 to 12. If the target is wider than the spread on both sides,
			// the angle stays 0.
			float lo_pos = -attackSpreadMaxAngle - minAngle;
			float hi_pos = attackSpreadMaxAngle - maxAngle;
			if (lo_pos > 0 && hi_pos > 0)
			{
				shotAngle = UnityEngine.Random.Range(maxAngle, attackSpreadMaxAngle);
			}
			else if (lo_pos < 0 && hi_pos < 0)
			{
				shotAngle = UnityEngine.Random.Range(-attackSpreadMaxAngle, minAngle);
			}
			else if (lo_pos < 0 && hi_pos > 0)
			{
				float ratio = (-lo_pos) / ((-lo_pos) + hi_pos);
				float r = UnityEngine.Random.Range(0f, 1f);
				if (r <= ratio)
				{
					shotAngle = UnityEngine.Random.Range(-attackSpreadMaxAngle, minAngle);
				}
				else
				{
					shotAngle = UnityEngine.Random.Range(maxAngle, attackSpreadMaxAngle);
				}
			}
		}

		Vector3 adjustedTargetPos = Vector3.zero;
		if (target != null)
		{
			Vector3 targetCenter = (target.BodyMeshCollider != null) ? target.BodyMeshCollider.bounds.center : target.transform.position;

			Ray ray = new Ray();
			ray.origin = spawnTransform.position;
			ray.direction = Quaternion.AngleAxis(shotAngle, Vector3.up) * (targetCenter - ray.origin).normalized;

			RaycastHit hit;
			// A ray along the shot angle that strikes the body ends the tracer on the body
			// surface. If both this ray and the fallback ray fail, adjustedTargetPos stays at the
			// world origin.
			if (target.BodyMeshCollider != null && target.BodyMeshCollider.Raycast(ray, out hit, float.MaxValue))
			{
				adjustedTargetPos = ray.origin + ray.direction * hit.distance;
			}
			else
			{
				ray.direction = Quaternion.AngleAxis(shotAngle, Vector3.up) * Quaternion.AngleAxis(m_definition.m_totalMissAngles.Random(), Vector3.right) * (targetCenter - ray.origin).normalized;
				// The fallback ray only hits the ground, higher ground and walls layers; the misses
				// land on whatever it hits.
				if (Physics.Raycast(ray, out hit, float.MaxValue, (1 << Layers.Ground) | (1 << Layers.HigherGround) | (1 << Layers.Walls)))
				{
					adjustedTargetPos = ray.origin + ray.direction * hit.distance;
				}
			}
		}
		else
		{
			Ray ray = new Ray();
			ray.origin = spawnTransform.position;
			ray.direction = Quaternion.AngleAxis(shotAngle, Vector3.up) * Quaternion.AngleAxis(m_definition.m_totalMissAngles.Random(), Vector3.right) * (nullTargetPosition - ray.origin).normalized;
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, float.MaxValue, (1 << Layers.Ground) | (1 << Layers.HigherGround) | (1 << Layers.Walls)))
			{
				adjustedTargetPos = ray.origin + ray.direction * hit.distance;
			}
		}

		// A WeaponTracer gets delay m_tracerDelay plus index times m_delayBetweenAttacks, so 0.1 +
		// 2 × 0.05 = 0.2 for the third tracer. It cycles through spawn points by index and keeps
		// its end point as an offset from the target. With m_playShootEffectEveryTracer set, the
		// muzzle effect is spawned here for index 0.
		if (m_definition.m_visualTracer != null && m_weaponVisualDef != null && m_weaponVisualDef.m_spawnTransforms != null)
		{
			Transform newTracer = Game.Instance.PooledInstantiate(m_definition.m_visualTracer.gameObject, null, adjustedTargetPos, Quaternion.LookRotation((adjustedTargetPos - m_weaponVisualDef.m_spawnTransforms[0].transform.position).normalized, Vector3.up)).transform;
			WeaponTracer tracer = newTracer.GetComponent<WeaponTracer>();
			if (tracer != null)
			{
				tracer.m_start = m_weaponVisualDef.m_spawnTransforms[0].transform.position;
				tracer.m_startNode = m_weaponVisualDef.m_spawnTransforms[0].transform;
				tracer.m_destination = adjustedTargetPos;
				tracer.m_definition = m_definition;
				tracer.m_target = target;
				tracer.m_hitType = hitType;
				tracer.m_points = points;
				tracer.m_source = source;
				tracer.m_delay = m_definition.m_tracerDelay.Random() + (index * m_definition.m_delayBetweenAttacks);
				tracer.m_weaponVisualDef = m_weaponVisualDef;
				tracer.m_index = index % m_weaponVisualDef.m_spawnTransforms.Length;
				tracer.m_offset = adjustedTargetPos - targetTransformPosition;
				if (m_definition.m_playShootEffectEveryTracer && index == 0)
				{
					Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_fireVisual, m_weaponVisualDef.m_instantiateFireVisualParent, m_weaponVisualDef.m_spawnTransforms[0].position, (m_definition.m_fireVisual.rotation * m_weaponVisualDef.m_spawnTransforms[0].rotation));
				}
			}
			else
			{
				// A held tracer ends 0.5 above the target and follows its transform. With no
				// target, it ends ten units ahead of the car. In this branch the visual hit is
				// reported immediately, with no delay.
				WeaponTracerHeld heldTracer = newTracer.GetComponent<WeaponTracerHeld>();
				if (heldTracer != null)
				{
					heldTracer.m_startNode = m_weaponVisualDef.m_spawnTransforms[0].transform;
					heldTracer.m_startOffset = Vector3.zero;
					heldTracer.m_destination = new Vector3(0f, 0.5f, 0f);
					heldTracer.m_definition = m_definition;
					heldTracer.m_source = m_car;
					heldTracer.m_target = target;
					if (target != null)
					{
						heldTracer.m_destinationObject = target.transform;
					}
					else if (m_car != null)
					{
						heldTracer.m_destination += m_car.transform.position + m_car.transform.forward * 10f;
					}
					else
					{
						heldTracer.m_destination = m_carShotgunPos;
					}

					heldTracer.m_doLight = (m_car == Car.LocalPlayerCar || target == Car.LocalPlayerCar);
					if (target != null && target.BodyMeshColliderHome != null)
					{
						adjustedTargetPos = target.BodyMeshColliderHome.position + heldTracer.m_destination;
					}
				}

				if (target != null)
				{
					target.DoWeaponVisualHit(m_definition, hitType, points, source, adjustedTargetPos, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Ignores the target and the attack count. FireLocal therefore deals m_damagePerImpact once
	/// per shot to each local target, and the MultiHit visuals decide hit or miss per target by
	/// themselves.
	/// </summary>
	private void GetHMCMultiHit(Car target, int amountToFire, out byte misses, out byte hits, out byte crits)
	{
		misses = hits = crits = 0;
		hits = 1;
	}

	/// <summary>
	/// Drops a held tracer from 20 units above onto the target, delayed by its index. The hit
	/// visual is reported with the same delay. For an empty slot, it instead picks a landing point
	/// on the ground around the car.
	/// </summary>
	private void FireMultiHitVisual(Car target, int index, HitType hitType, int points)
	{
		if (m_car == null)
		{
			return;
		}

		if (m_car == Car.LocalPlayerCar && target != null)
		{
			target.TargetRing.GetComponent<TargetRingNewAnimations>().AddArrowObject();
		}
		Vector3 adjustedTargetPos = Vector3.zero;
		if (m_definition.m_visualTracer != null && m_weaponVisualDef != null && m_weaponVisualDef.m_spawnTransforms != null)
		{
			Transform newHeldTracer = Game.Instance.PooledInstantiate(m_definition.m_visualTracer.gameObject, null, adjustedTargetPos, Quaternion.identity).transform;
			WeaponTracerHeld heldTracer = newHeldTracer.GetComponent<WeaponTracerHeld>();
			if (heldTracer != null)
			{
				heldTracer.m_startOffset = new Vector3(0f, 20f, 0f);
				heldTracer.m_destination = new Vector3(0f, 0.5f, 0f);
				heldTracer.m_definition = m_definition;
				heldTracer.m_source = m_car;
				heldTracer.m_target = target;
				heldTracer.m_spawnMiss = (hitType == HitType.Miss);
				heldTracer.SetDelay(m_definition.m_tracerDelay.Random() + (index * m_definition.m_delayBetweenAttacks));
				if (target != null)
				{
					heldTracer.m_destinationObject = target.transform;
					heldTracer.m_startNode = target.transform;
					if (target.BodyMeshColliderHome != null)
					{
						adjustedTargetPos = target.BodyMeshColliderHome.position + heldTracer.m_destination;
					}
					else
					{
						adjustedTargetPos = target.transform.position;
					}
					target.DoWeaponVisualHit(m_definition, hitType, points, m_car, adjustedTargetPos, heldTracer.m_delay);
				}
				else
				{
					heldTracer.m_destinationObject = null;
					heldTracer.m_startNode = heldTracer.transform;
					if (m_car != null)
					{
						RaycastHit hit;
						Vector3 shotOrigin = m_car.transform.position + Vector3.up;
						int tries = 0;
						Vector3 dir = RandomExtensions.OnUnitCircle;
						// Tries a random horizontal direction up to three times, turning 120
						// degrees whenever ground or wall is closer than m_missDistance.Min. On
						// the third near hit it uses Min anyway. Otherwise the distance is random
						// between Min and the hit distance, or anywhere in the range when nothing
						// is hit within Max. The point then snaps to the ground within 100 units
						// below, or to height 0.
						while (true)
						{
							tries++;
							float dist = m_definition.m_missDistance.Max;
							int mask = ((1 << Layers.Ground) | (1 << Layers.HigherGround) | (1 << Layers.Walls));
							if (Physics.Raycast(shotOrigin, dir, out hit, dist, mask))
							{
								if (hit.distance < m_definition.m_missDistance.Min)
								{
									if (tries < 3)
									{
										dir = Quaternion.Euler(0, 120, 0) * dir;
										continue;
									}
									else
									{
										dist = m_definition.m_missDistance.Min;
									}
								}
								else
								{
									dist = UnityEngine.Random.Range(m_definition.m_missDistance.Min, hit.distance);
								}
							}
							else
							{
								dist = m_definition.m_missDistance.Random();
							}
							shotOrigin += dist * dir;
							shotOrigin.y = Physics.Raycast(shotOrigin, Vector3.down, out hit, 100, mask) ? hit.point.y : 0;
							heldTracer.m_destination = shotOrigin;
							break;
						}
					}
					else
					{
						heldTracer.m_destination = m_carShotgunPos;
					}
					heldTracer.transform.position = heldTracer.m_destination;
				}

				heldTracer.m_doLight = (m_car == Car.LocalPlayerCar || target == Car.LocalPlayerCar);
			}
		}
	}

	private void GetHMCProjectiles(Car target, int amountToFire, out byte misses, out byte hits, out byte crits)
	{
		misses = hits = crits = 0;
		if (target == null)
		{
			misses = (byte)amountToFire;
			return;
		}
		// The ratio is not clamped, so a target beyond the max distance samples the accuracy curve
		// past 1: 45 at a max of 30 gives 1.5.
		float distRatio = Vector3.Distance(target.transform.position, m_car.transform.position) / m_definition.m_projectileAccuracyMaxDist;

		for (int i = 0; i < amountToFire; i++)
		{
			HitType type = RollHitType(distRatio);
			if (type == HitType.Miss)
				misses++;
			else if (type == HitType.Hit)
				hits++;
			else
				crits++;
		}
	}

	/// <summary>
	/// Spawns one pooled rocket. With no target it returns early, so no projectile appears. A miss
	/// aims at a random offset around the target within m_projectileMissDist, and a hit aims at the
	/// target's explosion offset.
	/// </summary>
	private void FireProjectileVisual(Car target, int index, HitType hitType, int points)
	{
		if (m_car == null ||target == null)
		{
			return;
		}
		Vector3 startPoint = transform.position;
		Vector3 missOffset;
		if(hitType == HitType.Miss)
		{
			if(target != null)
            {
				missOffset = target.RandomMissOffset(m_definition.m_projectileMissDist);
            }
            else
            {
				missOffset = m_car.transform.position + m_car.RandomMissOffset(m_definition.m_projectileMissDist) + m_car.transform.forward * 10f;
            }
		}
		else
        {
			missOffset = target.RandomExplosionOffset();
        }
		if (m_car == Car.LocalPlayerCar && target != null)
		{
			target.TargetRing.GetComponent<TargetRingNewAnimations>().AddArrowObject();
		}

		Quaternion startRotation = transform.rotation;

		Transform spawnTransform = transform;

		if (m_weaponVisualDef != null && m_weaponVisualDef.m_spawnTransforms != null)
		{
			// The spawn point rotates with index plus m_currentAmmoFiring. With 4 spawn points, 6
			// attacks already fired and index 1, the rocket uses point 3. The matching ammo mesh
			// is hidden here, and Update shows it again when the reload ends.
			spawnTransform = m_weaponVisualDef.m_spawnTransforms[(index + m_currentAmmoFiring) % m_weaponVisualDef.m_spawnTransforms.Length];

			startPoint = spawnTransform.position;
			startRotation = spawnTransform.rotation;

			if (m_weaponVisualDef.m_ammoVisualTransforms != null && m_weaponVisualDef.m_ammoVisualTransforms.Length != 0)
			{
				MeshRenderer mr = m_weaponVisualDef.m_ammoVisualTransforms[(index + m_currentAmmoFiring) % m_weaponVisualDef.m_ammoVisualTransforms.Length].GetComponent<MeshRenderer>();
				if (mr != null)
				{
					mr.enabled = false;
				}
			}
		}

		// Pooled rockets are reused, so each one is enabled and reset before Setup. Each is
		// delayed by index times m_delayBetweenAttacks, so a shot's rockets leave one after
		// another.
		WeaponRocket proj = Game.Instance.PooledInstantiate(m_definition.m_projectilePrefab.gameObject, spawnTransform, startPoint, startRotation).GetComponent<WeaponRocket>();
		proj.enabled = true;
		proj.Reset();
		Transform parent = m_car.transform;
		if (m_weaponVisualDef != null)
		{
			parent = m_weaponVisualDef.m_instantiateFireVisualParent;
		}
		if (hitType == HitType.Miss)
		{
			proj.Setup(m_definition, target, m_car, missOffset, hitType, points, parent);
		}
		else
		{
			proj.Setup(m_definition, target, m_car, missOffset, hitType, points, parent);
		}
		proj.SetDelay(index * m_definition.m_delayBetweenAttacks);

		//Send call to play visual effect jut once
		if (index == 0)
		{
			proj.DoFireVisual();
		}
	}
}
