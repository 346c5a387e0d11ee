/*
 * Drives a car's per-frame audio (engine gears and pitch, skids, fire, crown cues, horn), its
 * boost lifecycle, its wall and car collision handling, and its score and token bookkeeping.
 * UpdateAudio picks a sound key from health and leaderboard position and steps a simulated gear
 * timer that sets engine pitch; StopAudio silences every loop when the car is dead, UI-only or
 * disabled. Boosting starts locally through StartBoostTest and StartBoostActual, or from a network
 * event with visuals only, and UpdateBoostTimer ends it and starts a short reload.
 * OnCollisionEnter only records a wall contact, and DoWallKickInternal later turns it into a
 * WallKick. ROI pulse snapshots let a later validation subtract score that was counted but not
 * confirmed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;


public partial class Car : MonoBehaviour
{

	// Only call this function once every screen update.
	public void UpdateAudio()
	{
		// Dead, UI-only or disabled cars are silenced every frame; StopAudio returns early when
		// nothing is flagged as playing, so repeated calls cost little.
		if (IsDead || ForUI || m_disabledForROI) {
			StopAudio();
			return;
		}

		bool doEngineSound = true;

		// Once the car has been in the shop, the engine stays silent while m_firstGroundHit is
		// true, and the flag clears on the first frame it is false.
		if (m_isInShop)
		{
			m_wasInShop = true;
		}

		if (m_wasInShop)
		{
			if (m_firstGroundHit)
			{
				m_engineAudioLoopLink.Stop();
				doEngineSound = false;
			}
			else
			{
				m_wasInShop = false;
			}
		}

		if (doEngineSound)
		{
			m_audioPlaying = true;

			string carAudioKey = m_carDefinition.m_carMakeAndModel.m_audioKey;

			// Later assignments win: a damaged car that is also first place uses "firstPlace".
			if (m_networkCurrentHealth <= m_propAudio.m_damagedIndex)
			{
				carAudioKey = "damaged";
			}

			if (LeaderboardPosition == 1)
			{
				carAudioKey = "firstPlace";
			}


			if (SpeedFactor > 0.0f)
			{
				// The "indy" key adds deltaTime twice, so its gears change at double speed.
				m_gearSwitchTimer += Time.deltaTime;

				if( carAudioKey == "indy" )
                {
					m_gearSwitchTimer += Time.deltaTime;
				}

				// Each gear lasts longer than the one before: with m_timeInFirstGear 1 and
				// m_gearTimeAmplifier 1.5, gear 2 lasts 1 × 1.5² = 2.25 seconds.
				float timeInGear = m_propAudio.m_timeInFirstGear * Mathf.Pow(m_propAudio.m_gearTimeAmplifier, m_currentGear);

				// No gear change happens while skidding, so the timer keeps running until traction
				// returns.
				if (m_gearSwitchTimer >= timeInGear && !IsSkidding)
				{
					if (m_currentGear <= m_propAudio.m_maxGears)
					{
						m_currentGear++;
						m_gearSwitchTimer = 0;

						m_propAudio.m_gearChange.Play(this.transform);
					}
				}


				m_propAudio.m_engineAccelerate.PlayLoop(carAudioKey, this.transform, ref m_engineAudioLoopLink);

				if (carAudioKey != "indy" )
				{
					// Pitch comes from the curve at the fraction of the current gear used, 0 at a
					// gear change rising toward 1.
					m_engineAudioLoopLink.SetPitch(m_propAudio.m_engineVelocityPitch.Evaluate(m_gearSwitchTimer / timeInGear));
				}
				else
				{
					// For "indy" the pitch is moved 40% of the way toward the curve's end value,
					// which keeps it higher and flatter across each gear.
					m_engineAudioLoopLink.SetPitch(Mathf.Lerp(m_propAudio.m_engineVelocityPitch.Evaluate(m_gearSwitchTimer / timeInGear), m_propAudio.m_engineVelocityPitch.Evaluate(1), 0.4f));
				}
			}
			else
			{
				// At a standstill the idle loop plays and the gear state resets, so the next
				// acceleration starts again from gear 1.
				m_propAudio.m_engineIdle.PlayLoop(carAudioKey, this.transform, ref m_engineAudioLoopLink);

				m_playTractionRegain = true;
				m_currentGear = 1;
				m_gearSwitchTimer = 0;
			}

			// The fire loop runs only at exactly zero health and is stopped otherwise.
			if (m_networkCurrentHealth == 0)
			{
				m_propAudio.m_onFire.PlayLoop(this.transform, ref m_fireAudioLoopLink);
			}
			else
			{
				m_fireAudioLoopLink.Stop();
			}
		}

		// Skid sounds play only for the local car.
		if (IsSkidding && IsLocal)
		{
			m_audioPlaying = true;

			string groundType = GetWheel(CarWheel.Index.BackRight).OnGroundType;
			string groundTypeL = GetWheel(CarWheel.Index.BackLeft).OnGroundType;

			// The back-right wheel's surface is used, unless the back-left wheel is on a different
			// surface that is not plain ground; then the left one wins.
			if (groundType != groundTypeL && groundTypeL != Tags.Ground)
			{
				groundType = groundTypeL;
			}

			// Braking takes priority. m_playTractionRegain is true when the skid began from a
			// standstill; otherwise the traction-broken loop plays and the gear is set from speed,
			// e.g. SpeedFactor 0.6 with 5 max gears gives gear 3, never below 1.
			if (m_isBraking )
			{
				m_propAudio.m_brake.PlayLoop(groundType, this.transform, ref m_skidAudioLoopLink);
			}
			else if (m_playTractionRegain)
			{
				m_propAudio.m_tractionRegain.PlayLoop(groundType, this.transform, ref m_skidAudioLoopLink);
			}
			else
			{
				m_propAudio.m_tractionBroken.PlayLoop(groundType, this.transform, ref m_skidAudioLoopLink);
				m_currentGear = (int)Mathf.Max(1, SpeedFactor * m_propAudio.m_maxGears);
				m_gearSwitchTimer = 0;
			}
		}
		else
		{
			// Outside a skid the regain flag follows whether the car is stopped, which decides
			// which sound the next skid starts with.
			m_playTractionRegain = (SpeedFactor == 0.0f);
			m_skidAudioLoopLink.Stop();
		}


		if (this == LocalPlayerCar)
		{
			// A stored position of 0 is never compared, so no crown sound plays before the first
			// position is recorded; after that, a sound plays only on gaining or losing first
			// place.
			if (m_lastLeaderboardPos > 0 && m_lastLeaderboardPos != LeaderboardPosition)
			{
				m_audioPlaying = true;
				if (LeaderboardPosition == 1)
				{
					m_propAudio.m_crownEquip.Play();
				}
				else if (m_lastLeaderboardPos == 1)
				{
					m_propAudio.m_crownUnequip.Play();
				}
			}
			m_lastLeaderboardPos = LeaderboardPosition;
		}
	}

	/// <summary>
	/// Exposes m_isHonking, which StartHonk sets and InternalEndHonk clears.
	/// </summary>
	public bool IsHonking { get { return m_isHonking;  } }

	public void StartHonk()
	{
		// The fast emergency material is applied even when horns are not allowed, before that
		// check returns.
		SwitchEmergencyMaterialTo(Bootstrap.Instance.InventoryManager.m_emergencyMaterialFast);

		if (!m_allowHorns)
		{
			return;
		}

		if (IsLocal)
		{
			// A new press cancels a pending delayed end, so a quick re-press keeps the horn going.
			CancelInvoke("InternalEndHonk");
		}

		// Only the first start of a honk records its start time and begins the loop; repeated
		// calls while honking do nothing more.
		if (!m_isHonking)
		{
			m_isHonking = true;
			m_startHonk = Time.realtimeSinceStartup;

			// The horn sound and emoji come from the inventory item chosen by m_horn; if no item
			// is found, only the honking flag and start time are set.
			EquipItemProperties itemProp = Bootstrap.Instance.InventoryManager.ItemAtIndex(InventoryManager.ItemGroup.Horns, m_carDefinition.m_horn);

			if (itemProp != null)
			{
				itemProp.m_audio.PlayLoop(this.transform, ref m_hornAudioLoopLink);
				if (Game.Instance != null)
				{
					Game.Instance.m_emojiPopups.ShowEmoji(itemProp.m_sprite, this.transform);
				}
			}
		}
	}

	public void EndHonk()
	{
		if (!m_isHonking)
		{
			return;
		}


		// The normal emergency material is restored only when not boosting, because the boost
		// keeps the fast material until it ends.
		if(!IsBoosting)
        {
			SwitchEmergencyMaterialTo(Bootstrap.Instance.InventoryManager.m_emergencyMaterial);
		}

		// A local honk shorter than m_minHornTime is held until that minimum: with a minimum of
		// 0.5 s and 0.2 s held, the end is invoked 0.3 s later. Remote cars end at once.
		if (IsLocal && Time.realtimeSinceStartup - m_startHonk < m_propAudio.m_minHornTime)
		{
			Invoke("InternalEndHonk", m_propAudio.m_minHornTime - (Time.realtimeSinceStartup - m_startHonk));
			return;
		}

		InternalEndHonk();
	}

	/// <summary>
	/// Final honk teardown, called directly or through Invoke by name, so renaming it breaks the
	/// delayed end.
	/// </summary>
	void InternalEndHonk()
	{
		m_isHonking = false;
		m_hornAudioLoopLink.Stop();

		if (Game.Instance != null)
		{
			Game.Instance.m_emojiPopups.HideEmoji(this.transform);
		}
	}

	// Only call this function once every screen update.
	public void StopAudio()
	{
		// UpdateAudio sets m_audioPlaying whenever it plays a sound, so this guard skips repeated
		// stops of loops that are already stopped.
		if (!m_audioPlaying)
		{
			return;
		}

		m_audioPlaying = false;
		m_engineAudioLoopLink.Stop();
		m_fireAudioLoopLink.Stop();
		m_skidAudioLoopLink.Stop();
		m_sirenAudioLoopLink.Stop();
		m_boostAudioLoopLink.Stop();

		m_hornAudioLoopLink.Stop();
		if (Game.Instance != null && Game.Instance.m_emojiPopups != null)
		{
			Game.Instance.m_emojiPopups.HideEmoji(this.transform);
		}
	}


	/// <summary>
	/// The local path starts the real boost, tells other clients, spends one ammo and updates the
	/// UI; the network path only shows the visuals.
	/// </summary>
	public void StartBoostTest(bool fromNetwork = false)
	{
		// The button checks apply only while the boost button's root object is active.
		if (Game.Instance.BoostButton.transform.root.gameObject.activeSelf)
		{
			if (!Game.Instance.BoostButton.gameObject.activeInHierarchy || InShop)
			{
				return; // Ignore input presses when the button is transitioning.
			}
		}

		if (!fromNetwork)
		{
			StartBoostActual();

			// If we are starting the boost locally, we need to sync it with the other cars in case they are on our viewport
			if (this == LocalPlayerCar)
			{
				PhotonNetwork.RaiseEvent((int)PhotonEventID.NETWORKEVT_BOOST_CALL, null, true, new RaiseEventOptions());

				// Tutorial messages manager
				if (Game.Instance.m_tutorialMessagesManager != null)
				{
					Game.Instance.m_tutorialMessagesManager.RespondToBoost();
				}
			}


			// Only take away boost ammo if it was started locally, because other cars will receive it after its taken away on the network
			--m_boostAmmo;

			// Take us away from the boost's position in the ammo
			(Game.Instance.BoostButton.transform.parent).GetComponent<UIBoost>().TakeBoostAmmoVisual();
		}
		else
		{
			// Let's just kickstart the boost visuals. Setting the timer to anything should work
			m_boostTimer = 1.0f;
			// For the make names listed here, the race particle variant is forced on remote
			// boosts.
			string makeName = m_carDefinition.m_carMakeAndModel.name;
			bool endTrails = (makeName == "Car31" || makeName == "Car32" || makeName == "Car33" || makeName == "Car34" || makeName == "Car35");
			DoBoostVisual(endTrails);
		}
	}

	/// <summary>
	/// An overrideTime of 0 means "use the computed time", so 0 cannot be passed as a real
	/// override.
	/// </summary>
	public void StartBoostActual(float overrideTime = 0)
	{
		StopBraking();
		StartAccelerating();
		// The speed is read before the boost setup and restored afterward with ChangeVelocity, so
		// starting a boost does not change the current speed.
		float pastVelo = Velocity;
		if (overrideTime == 0)
		{
			// The boost time is first taken from perks and then multiplied by upgrades, in that
			// order.
			m_boostTimer = GetPerkFloatValue(PropWeapons.m_boostTime, PerkDefinition.PerkItem.ApplyTo.BoostTime);
			m_boostTimer = GetUpgradeMultiplied(m_boostTimer, Upgrade.UpgradeFunction.Slot.BoostTime);
		}
		else
		{
			m_boostTimer = overrideTime;
		}
		ChangeVelocity(pastVelo);



		if (PropWeapons.m_boostForceEffect != null)
		{
			Game.Instance.Camera.ApplyForceEffect(PropWeapons.m_boostForceEffect, 1.0f);
			// The camera effect runs for the base boost time plus any extra from perks and
			// upgrades, e.g. base 3 s and computed 4 s add 1 s.
			Game.Instance.Camera.AddForceEffectTime(m_boostTimer - PropWeapons.m_boostTime);
		}

		DoBoostVisual();


		UIBoost.SetButtonDown(true);
	}

	public void DoBoostVisual(bool forceRaceParticles = false)
	{
		// Both back wheels are needed because the particles attach to their skid nodes; without
		// them no particles, siren, boost sound or material change happens.
		if (GetWheel(CarWheel.Index.BackLeft) == null || GetWheel(CarWheel.Index.BackRight) == null)
		{
			return;
		}

		Transform boostParticles = PropWeapons.m_boostParticles;
		if(HasPerk(PerkDefinition.PerkItem.ApplyTo.BoostTime) || forceRaceParticles )
        {
			boostParticles = PropWeapons.m_boostParticlesRace;
        }

		if (boostParticles != null)
		{
			// Each particle instance is parented to its wheel's skid node and offset by the
			// prefab's own position and rotation, so it follows the wheel.
			m_leftBoostParticles = Instantiate(boostParticles, GetWheel(CarWheel.Index.BackLeft).SkidNode.position + boostParticles.transform.position, boostParticles.transform.rotation * GetWheel(CarWheel.Index.BackLeft).SkidNode.rotation, GetWheel(CarWheel.Index.BackLeft).SkidNode);
			SetTrailColor(m_leftBoostParticles);
			m_rightBoostParticles = Instantiate(boostParticles, GetWheel(CarWheel.Index.BackRight).SkidNode.position + boostParticles.transform.position, boostParticles.transform.rotation * GetWheel(CarWheel.Index.BackRight).SkidNode.rotation, GetWheel(CarWheel.Index.BackRight).SkidNode);
			SetTrailColor(m_rightBoostParticles);
		}

		m_propAudio.m_sirenLoop.PlayLoop(m_carDefinition.m_carMakeAndModel.m_sirenAudioKey, this.transform, ref m_sirenAudioLoopLink);
		m_propAudio.m_boostLoop.PlayLoop(this.transform, ref m_boostAudioLoopLink);

		SwitchEmergencyMaterialTo(Bootstrap.Instance.InventoryManager.m_emergencyMaterialFast);
	}

	/// <summary>
	/// Called each frame. The boost timer counts down first; the reload counts down only in frames
	/// where that call does not report the boost ending.
	/// </summary>
	public void UpdateBoostTimer()
	{
		if (MathExtensions.TimerTowardsZeroLazy(ref m_boostTimer))
		{
			StopBoostingVisual();
		}
		else
		{
			MathExtensions.TimerTowardsZero(ref m_boostReload);
		}
	}

	/// <summary>
	/// Removes the boost particles, stops the siren and boost loops, plays the end sound and starts
	/// a half-second reload that CanBoost checks.
	/// </summary>
	void StopBoostingVisual()
	{

		RemoveBoostParticles(m_leftBoostParticles);
		RemoveBoostParticles(m_rightBoostParticles);

		if (this == LocalPlayerCar)
		{
			UIBoost.SetButtonDown(false);
		}
		m_boostReload = 0.5f; // Boost can't be used until the reload is fully finished.

		m_sirenAudioLoopLink.Stop();
		m_boostAudioLoopLink.Stop();

		m_propAudio.m_boostEnd.Play(this.transform, true);

		// The fast emergency material stays while honking, mirroring the check in EndHonk.
		if (!IsHonking)
		{
			SwitchEmergencyMaterialTo(Bootstrap.Instance.InventoryManager.m_emergencyMaterial);
		}
	}

	public void StopBoosting()
	{
		// The check makes a second call harmless, since the visuals are already gone.
		if (m_boostTimer > 0.0f)
		{
			m_boostTimer = 0.0f;
			StopBoostingVisual();
		}
	}

	public bool IsBoosting { get { return m_boostTimer > 0.0f; } }
	public bool IsBoostReloading { get { return m_boostReload > 0.0f; } }


	/// <summary>
	/// A fraction of the base boost time, which can be above 1 when perks or upgrades lengthen the
	/// boost.
	/// </summary>
	public float BoostTime { get { return m_boostTimer / PropWeapons.m_boostTime; } }
	public int BoostAmmo { get { return m_boostAmmo; } }

	public void RefillBoostAmmo(bool network = true)
	{
		if (network)
		{
			// Passing network as false is how the event handler avoids sending the event again.
			PhotonNetwork.RaiseEvent((int)PhotonEventID.NETWORKEVT_BOOST_RELOAD, null, true, new RaiseEventOptions()); // The event will call this function
		}

		// The refill amount is always read from the local player's car perks, not from this car's.
		m_boostAmmo = LocalPlayerCar.GetPerkIntValue(3, PerkDefinition.PerkItem.ApplyTo.BoostAmmo, "m_startingAmmo");

		// Update UI with new boost ammo count
		if (Game.Instance != null && Game.Instance.BoostButton != null)
		{
			(Game.Instance.BoostButton.transform.parent).GetComponent<UIBoost>().RefillAmmo( LocalPlayerCar.GetPerkIntValue(3, PerkDefinition.PerkItem.ApplyTo.BoostAmmo, "m_startingAmmo") );
		}
	}
	public bool HasBoostAmmo { get { return m_boostAmmo > 0; } }

	/// <summary>
	/// No boost can start under high latency, while one is running or reloading, or without ammo.
	/// </summary>
	public bool CanBoost { get {
			if (Bootstrap.Instance != null)
			{
				if (Bootstrap.Instance.PhotonManager.IsHighLatency)
				{
					return false;
				}
			}
			
			return !IsBoosting && !IsBoostReloading && m_boostAmmo > 0;
		} }



	/// <summary>
	/// The second argument for each wheel is the same work applied to the other side; only the
	/// passed Transform is affected.
	/// </summary>
	void RemoveBoostParticles(Transform t)
	{
		// Particles with a SelfDestroy component are stopped and left to fade out, and any other
		// particles are destroyed at once. A null or destroyed Transform is skipped.
		if (t == null)
		{
			return;
		}

		// Stopping the system and its direct children, then enabling SelfDestroy, lets running
		// particles fade out instead of vanishing.
		if (t.gameObject.GetComponent<SelfDestroy>() != null)
		{
			if (t.GetComponent<ParticleSystem>() != null)
			{
				t.GetComponent<ParticleSystem>().Stop();
			}

			foreach (Transform child in t)
			{
				if (child.GetComponent<ParticleSystem>() != null)
				{
					child.GetComponent<ParticleSystem>().Stop();
				}
			}

			t.gameObject.GetComponent<SelfDestroy>().enabled = true;
		}
		else
		{
			Destroy(t.gameObject);
		}
	}

	public void OnCollisionExit(Collision collision)
	{
		// The ground counter is kept only for the local car and must stay paired with the
		// increment in OnCollisionEnter.
		if (!m_isLocal)
		{
			return; // Don't run for any non-local car.
		}

		// A prefix match, so any tag that starts with the ground tag counts as ground.
		if (collision.gameObject.tag.StartsWith(Tags.Ground))
		{
			m_groundCollisions--;
		}
	}

	public void OnCollisionStay(Collision collision)
	{
		// Counts every physics step spent touching a wall, on top of the count added on entry.
		if (collision.gameObject.CompareTag(Tags.Walls) || collision.gameObject.CompareTag( Tags.AIWalls))
		{
			m_wallCollisions++;
		}
	}

	/// <summary>
	/// Plays a contact effect on both cars, but only the local player's car is kicked away.
	/// </summary>
	public void CollidedOtherCar(Car other, float angle)
	{
		if (BodyMeshColliderHome == null)
		{
			return;
		}

		// The effect is placed halfway from this car toward the other car, measured from the body
		// collider, plus the effect prefab's own offset.
		Game.Instance.TryPooledInstantiateSelfReturn(m_propEffects.m_otherCarCollisionEffect, null, BodyMeshColliderHome.position  + (other.transform.position - this.transform.position) / 2f + m_propEffects.m_otherCarCollisionEffect.position, m_propEffects.m_otherCarCollisionEffect.rotation);

		if (this == LocalPlayerCar)
		{
			// Car contacts always use the full turn factor, and the turn time is not reduced.
			m_wallTurnFactor = 1.0f;
			m_wallDoReduceTime = false;
			WallKick(other.gameObject, angle);
		}
	}

	public void OnTriggerEnter(Collider other)
	{
		// An AI car older than five seconds decides once per helper while inside it; the list
		// stops repeated decisions until OnTriggerExit removes the helper.
		if (m_isAI && m_timeAlive > 5.0f && other.gameObject.GetComponent<AIRoadHelper>() != null && !m_AIHelpers.Contains(other.gameObject))
		{
			MakeRoadHelperDecision(other.gameObject.GetComponent<AIRoadHelper>());
			m_AIHelpers.Add(other.gameObject);
		}

		if(other.gameObject.tag == Tags.Smashable && other.gameObject.GetComponent<Smashable>() != null)
        {
			other.gameObject.GetComponent<Smashable>().ThrowObjects(transform.forward, SpeedFactor, this);
		}
	}
	public void OnTriggerExit(Collider other)
	{
		if (m_isAI && other.gameObject.GetComponent<AIRoadHelper>() != null && m_AIHelpers.Contains(other.gameObject))
		{
			m_AIHelpers.Remove(other.gameObject);
			// After leaving the last helper, road correction is reset to float.MaxValue.
			if (m_AIHelpers.Count == 0)
			{
				m_roadCorrection = float.MaxValue;
			}
		}
	}


	/// <summary>
	/// Starts a timed turn from the current yaw toward that yaw rotated by the angle; the turn time
	/// scales with m_wallTurnFactor.
	/// </summary>
	public void WallKick(GameObject wallObject, float angle)
	{
		m_wallDesiredDirection = Quaternion.AngleAxis(m_rigidBody.rotation.eulerAngles.y, Vector3.up) * Quaternion.AngleAxis(angle, Vector3.up);
		AddSkidReason(SkidReason.WallGrind, CarWheel.IndexFlags.All);

		m_wallDesiredStart = Quaternion.AngleAxis(m_rigidBody.rotation.eulerAngles.y, Vector3.up);

		m_isWallTurning = true;
		m_wallDesiredTime = 0;
		// A factor near 0, from a glancing hit, and a factor near 1, from a head-on or car hit,
		// pick opposite ends of the configured range.
		m_wallTurnTime = m_propCollision.m_wallTurnTime.Range(m_wallTurnFactor);

		m_wallObjectTurningFrom = wallObject;

		// The flag is set here and is meant to reset the virtual touch every frame during the
		// kick.
		m_resetVirtualTouch = true; // This will reset the touch every frame while we're in a wall kick.

		if (m_propEffects.m_wallHitEffect != null && !m_isAI && !m_isInShop)
		{
			m_propEffects.m_wallHitEffect.Apply(this, m_wallTurnFactor);
		}

		// The engine is shut down and full traction restored so the turn starts from a clean
		// driving state.
		ShutdownEngine();
		RegainFullTraction();

		// The collision sound depends on the tag: walls use this car's key and other cars use that
		// car's key. Objects with other tags play no sound.
		if (wallObject.tag == Tags.Walls)
		{
			m_propAudio.m_wallCollide.Play(m_carDefinition.m_carMakeAndModel.m_audioKey, this.transform);
		}
		else if (wallObject.tag == Tags.Player)
		{
			Car otherCar = wallObject.GetComponent<Car>();

			if (otherCar != null)
			{
				m_propAudio.m_carCollide.Play(otherCar.m_carDefinition.m_carMakeAndModel.m_audioKey, this.transform);
			}
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		if (!m_isLocal)
		{
			return; // Don't run for any non-local car.
		}

		if (collision.gameObject.tag.StartsWith(Tags.Ground))
		{
			m_groundCollisions++;
		}

		// Make sure we're not horizontal.
		bool obeyHorizontal = (transform.rotation.eulerAngles.x < m_propCollision.m_maxXZAngleForKick || transform.rotation.eulerAngles.x > 360f - m_propCollision.m_maxXZAngleForKick) &&
								(transform.rotation.eulerAngles.z < m_propCollision.m_maxXZAngleForKick || transform.rotation.eulerAngles.z > 360f - m_propCollision.m_maxXZAngleForKick);

		if (collision.gameObject.CompareTag(Tags.Walls) || collision.gameObject.CompareTag(Tags.AIWalls))
		{
			m_wallCollisions++;
		}

		if (collision.gameObject.tag == Tags.Walls || collision.gameObject.tag == Tags.AIWalls)
		{
			// Touching a second wall during a kick ends the kick instead of starting a new one.
			if (m_isWallTurning && m_wallObjectTurningFrom != collision.gameObject)
			{
				StopWallTurning();

				if (!IsBraking)
					StartAccelerating();

				// Don't wallkick twice.
				return;
			}

			// A kick needs no turn in progress, a finished turn timer, enough speed and a
			// near-level car.
			if ((collision.gameObject.tag == Tags.Walls || collision.gameObject.tag == Tags.AIWalls) && !m_isWallTurning && m_wallDesiredTime == 0 && m_velocity >= m_propCollision.m_minVelocityForWallKick && obeyHorizontal)
			{
				// Only wallkick the first wall we encounter.
				if (m_isInShop)
				{
					// In the shop the car simply stops dead instead of kicking.
					m_isAccelerating = false;
					m_velocity = 0;
					m_accelerationProgress = 0;
				}
				else
				{
					// Only the contact is stored here; DoWallKickInternal turns it into a kick.
					m_collisionEnterThisFrame = true;
					m_collisionEnterNormal = collision.contacts[0].normal;
					m_collisionEnterObject = collision.collider.gameObject;
				}
			}
		}
	}

	/// <summary>
	/// Kicks only when the wall normal points against the facing direction, so the signed angle is
	/// beyond ±90.
	/// </summary>
	void DoWallKickInternal()
	{
		Vector3 normal = m_collisionEnterNormal;
		Vector3 facingDir = (Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward);

		float angle = MathExtensions.AngleSigned(facingDir, normal, Vector3.up);

		if (angle < -90f || angle > 90f)
		{
			// Facing straight into the wall gives a factor of 1. For example, an angle of 150
			// gives oAngle 60, a factor of about 0.67 and a turn angle of 60. An angle of -120
			// gives a factor of about 0.33 and a turn angle of -30.
			float oAngle = Mathf.Abs(angle);
			oAngle -= 90;
			m_wallTurnFactor = Mathf.Abs(Mathf.Clamp(oAngle, 0, 90)) / 90;

			angle -= 90 * Mathf.Sign(angle);

			// The turn angle is stretched by a random overshoot, e.g. 0.2 turns 60 into 72.
			angle *= (1 + m_propCollision.m_grindOvershoot.Random());

			m_wallDoReduceTime = true;

			WallKick(m_collisionEnterObject, angle);

		}
	}

	/// <summary>
	/// Saves the current smashable and pulse totals under a new ID and returns that ID. IDs only
	/// grow, so the list stays in ascending order, which ValidateROIPulseScore relies on.
	/// </summary>
	public int GetAndSaveROIPulseTracking()
    {
		ROIPulseTrack track = new ROIPulseTrack();
		track.m_scoreFromSmashables = m_scoreFromSmashables;
		track.m_scoreFromPulse = m_scoreFromPulse;
		track.m_ROIID = m_currentROIPulseIndex;
		
		m_roiPulseTrack.Add(track);

		return m_currentROIPulseIndex++;
	}

	/// <summary>
	/// Compares the confirmed scores for one saved ID with what was counted, removes the
	/// difference, and then drops that entry and every older one.
	/// </summary>
	public void ValidateROIPulseScore(int ID, int score, int scoreFromPulse)
    {
		// Find the ID in our list of saved green patches.
		int i = 0;
		for(; i < m_roiPulseTrack.Count; i++)
        {
			// The list is ascending, so reaching a larger ID means this ID was already removed.
			if(m_roiPulseTrack[i].m_ROIID > ID )
            {
				// We've passed the index, current ROI is older
				return; // give up.
            }

			if(m_roiPulseTrack[i].m_ROIID == ID)
            {
				break;
            }
        }

		if (i == m_roiPulseTrack.Count)
        {
			return; // ID not found. The ROI must be older then what we have.
        }

		// First recalculate the score from smashables.
		if(m_roiPulseTrack[i].m_scoreFromSmashables != score)
        {
			// For example, 120 saved and 100 confirmed gives diff 20: the score drops by 20, and
			// so does each tracked entry from this one onward, so their later checks compare
			// against corrected totals.
			int diff = m_roiPulseTrack[i].m_scoreFromSmashables - score;
			Debug.Log("Reducing by " + diff + " points");



			m_score -= diff;
			m_scoreFromSmashables -= diff;

			// Modify all following ROIs, as we've removed their green values that they've eaten.
			for (int x = i; x < m_roiPulseTrack.Count; x++)
			{
				m_roiPulseTrack[x].m_scoreFromSmashables -= diff;
			}

			if (diff != 0)
            {
				Game.Instance.UILeaderboardManager.RebuildScoreList();
			}
		}
		
		// Now recalculate from pulse perk.
		if(m_roiPulseTrack[i].m_scoreFromPulse != scoreFromPulse)
        {
			// The pulse total is corrected the same way as the smashable total, independently.
			int diff = m_roiPulseTrack[i].m_scoreFromPulse - scoreFromPulse;
			Debug.Log("Reducing by " + diff + " pulse points");

			m_score -= diff;
			m_scoreFromPulse -= diff;

			// Modify all following ROIs, as we've removed their green values that they've eaten.
			for (int x = i; x < m_roiPulseTrack.Count; x++)
			{
				m_roiPulseTrack[x].m_scoreFromPulse -= diff;
			}

			if(diff != 0)
            {
				Game.Instance.UILeaderboardManager.RebuildScoreList();
			}
		}

		// Remove all tracked ROI up to this point, as they are old and no longer needed.
		for (int x = 0; x < i + 1; x++)
		{
			// Entries are sorted, so removing the first i + 1 removes the matched entry and
			// everything older.
			m_roiPulseTrack.RemoveAt(0);
		}
    }

	/// <summary>
	/// Adds to the total and to the matching source's running total, which later ROI snapshots
	/// capture. Other sources change only the total.
	/// </summary>
	public void AddScore(int amount, ScoreSource source)
	{
		m_score += amount;

		// Tutorial score manager
		if (SceneManagerHelper.ActiveSceneName == "tutorial" && this == LocalPlayerCar)
		{
			Game.Instance.m_tutorialMessagesManager.RespondToPoints(amount);
		}
		if(source == ScoreSource.Smashable)
        {
			m_scoreFromSmashables += amount;
		}
		else if(source == ScoreSource.PulsePerk)
        {
			m_scoreFromPulse += amount;
		}


		// Only the owning player's car rebuilds the leaderboard for each score change.
		if (IsMyCar)
		{
			Game.Instance.UILeaderboardManager.RebuildScoreList();
		}
	}

	public void SetScoreRemote(int amount)
	{
	}

	/// <summary>
	/// Sets the score directly, replacing it instead of adding.
	/// </summary>
	public void SetScoreRemoteTutorial(int amount)
	{
		m_score = amount;
	}

	public bool NextTokenReady
	{
		get { return m_tokenOnNextSmashable; }
		set { m_tokenOnNextSmashable = value; }
	}
	/// <summary>
	/// Local gains outside the tutorial send this car's view ID to other clients before the amount
	/// is added; remote calls only add.
	/// </summary>
	public void AddTokens(int amount, bool isRemote = false)
	{
		if (!isRemote && SceneManagerHelper.ActiveSceneName != "tutorial")
			PhotonNetwork.RaiseEvent((int)PhotonEventID.NETWORKEVT_CURRENCY_COUNT, m_networkViewID, true, RaiseEventOptions.Default);

		m_tokens += amount;
	}

	public bool TokenChance(int collectibles, float multiplier = 1)
	{
		// Success chance is multiplier / m_tokenChanceIn, e.g. 1/10 is 10%. Each success raises
		// the divisor, e.g. start 10 plus 1 spawned × 5 gives 15, so the next chance is 1 in 15.
		bool success = UnityEngine.Random.Range(0f, 1f) <= multiplier / m_tokenChanceIn;
		if (success)
		{
			m_totalTokensSpawned += 1;
			m_tokenChanceIn = m_propCurrency.m_startTokenChance + (m_totalTokensSpawned * m_propCurrency.m_tokenChanceMultiplierPerCollected);
		}

		return success;
	}

	public int Tokens
	{
		get
		{
			return m_tokens;
		}
	}
	public void UseTokens(int amount)
	{
		// Clamped so the count never goes below zero.
		m_tokens = Mathf.Max(0, m_tokens - amount);
	}

	public int Score
	{
		get { return m_score; }
	}

	/// <summary>
	/// Records the daily gem count and tells other clients the gem index.
	/// </summary>
	public void TriggerGemCollect(int index)
	{
		Bootstrap.Instance.PlayfabManager.AddDailyGemCollected();
		PhotonNetwork.RaiseEvent((int)PhotonEventID.NETWORKEVT_GEM_COLLECT, index, true, RaiseEventOptions.Default);
	}

	/// <summary>
	/// Milliseconds collected toward the next points tick, as an int.
	/// </summary>
	int m_lastScoreTickTime = 0;
	public void UpdatePointsTick()
	{
		if(this != LocalPlayerCar)
        {
			return;
        }

		// We don't want this to run in testing.
		if (!PhotonNetwork.inRoom || Game.Instance == null)
		{
			return;
		}

		// The frame time is cut to whole milliseconds, e.g. 0.0166 s adds 16.
		m_lastScoreTickTime += (int)(Time.deltaTime * 1000);

		// A long frame can award several ticks in one call, because the loop runs until the stored
		// time no longer exceeds flashTime.
		while(m_lastScoreTickTime > flashTime)
        {
			int score = GetPerkIntValue(0, PerkDefinition.PerkItem.ApplyTo.Update, "PointsTick");

			// Only give additonal points during first position
			if (LeaderboardPosition == 1)
			{
				// The first-place perk multiplies the tick before upgrades are applied.
				score *= GetPerkIntValue(2, PerkDefinition.PerkItem.ApplyTo.Score, "FirstPlace");
			}
			
			score = (int)LocalPlayerCar.GetUpgradeMultiplied(score, Upgrade.UpgradeFunction.Slot.Score);

			if ( score > 0)
			{
				AddScore(score, ScoreSource.PulsePerk);
				// We have a recognized score. Show the HUD message
				if (this == LocalPlayerCar && Game.Instance != null)
				{
					Game.Instance.m_hitMessage.CreateMessage(score, WeaponInstance.HitType.Hit, LocalPlayerCar.transform, Vector3.zero, false);
				}
			}

			m_lastScoreTickTime -= 434;
		}
	}

	// These are all for debugging
	public void DebugNextHeadlight()
	{
		if (m_bodyLoaded)
		{
			// Headlights wrap around to 0 with modulo; they have no "none" value.
			Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Headlights] = (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Headlights] + 1) % m_currentMakeAndModel.m_components[(int)ShopParts.Headlights].m_components.Count;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextSpoiler()
	{
		if (m_bodyLoaded)
		{
			// Spoilers, body kits, exhausts and comps go to -1 after the last part, and the next
			// increment returns them to 0.
			Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Spoilers]++;
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Spoilers] == m_currentMakeAndModel.m_components[(int)ShopParts.Spoilers].m_components.Count)
			{
				Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Spoilers] = -1;
			}
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextBodyKit()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.BodyKits]++;
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.BodyKits] == m_currentMakeAndModel.m_components[(int)ShopParts.BodyKits].m_components.Count)
			{
				Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.BodyKits] = -1;
			}
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextExhaust()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Exhausts]++;
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Exhausts] == m_currentMakeAndModel.m_components[(int)ShopParts.Exhausts].m_components.Count)
			{
				Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Exhausts] = -1;
			}
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextComp()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Comps]++;
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Comps] == m_currentMakeAndModel.m_components[(int)ShopParts.Comps].m_components.Count)
			{
				Bootstrap.Instance.InventoryManager.CurrentCar.m_components[(int)ShopParts.Comps] = -1;
			}
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextDecal()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_decal = (Bootstrap.Instance.InventoryManager.CurrentCar.m_decal + 1);
			// Decals cycle through the inventory's decal list and go to -1 after the last one.
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_decal == Bootstrap.Instance.InventoryManager.GetItemList(InventoryManager.ItemGroup.Decals).Count)
				Bootstrap.Instance.InventoryManager.CurrentCar.m_decal = -1;

			SetDecal(Bootstrap.Instance.InventoryManager.CurrentCar.m_decal);
		}
	}

	public void DebugNextSuspension()
	{
		if (m_bodyLoaded)
		{
			// Suspension cycles through the values 0 to 2.
			Bootstrap.Instance.InventoryManager.CurrentCar.m_suspension = (Bootstrap.Instance.InventoryManager.CurrentCar.m_suspension + 1) % 3;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextBody()
	{
		if (m_bodyLoaded)
		{
			// The body and wheels wrap with modulo over the counts for this make and model.
			Bootstrap.Instance.InventoryManager.CurrentCar.m_body = (Bootstrap.Instance.InventoryManager.CurrentCar.m_body + 1) % m_currentMakeAndModel.m_bodyData.Count;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}

	public void DebugNextWheel()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_wheels = (Bootstrap.Instance.InventoryManager.CurrentCar.m_wheels + 1) % m_wheelParts.Length;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}
}
