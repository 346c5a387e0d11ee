/*
 * Runs the car's per-frame movement: a scalar speed along a move direction is advanced by
 * acceleration, braking, traction loss and wall contact, then applied by moving the rigidbody
 * kinematically about a rotation node, with tilt clamped afterwards. While the car is airborne
 * (m_physicsOn false) the scalar speed is handed to the rigidbody's own velocity;
 * UpdateJumpPhysics switches between the two modes using several timers and blends the speeds back
 * on landing. Angular and vertical velocity are smoothed over ring buffers of recent frames. Skid
 * marks are driven by per-axle sets of reason flags, which attach effects when the first reason
 * arrives and detach them into a world-space holder when the last one leaves. The file also groups
 * upgrade particle systems by slot and applies queued upgrades.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Constant = CrashyTownConstants;

public partial class Car : MonoBehaviour
{
	/// <summary>
	/// Order matters: speed is updated before braking overrides it, traction is checked only on the
	/// ground and outside braking and wall turns, and the move direction is settled before
	/// MovePhysics uses it. A cinematic car skips everything, including the velocity samples.
	/// </summary>
	private void UpdatePhysics()
	{
		if (m_cinematic)
			return;

		// Taken before any change so m_changeInVelocity covers every adjustment made this frame.
		float oldvelocity = m_velocity;
		UpdateVelocity();

		if (m_isBraking)
			UpdatePhysicsBraking();

		if (!m_isBraking && !m_isWallTurning && m_physicsOn)
			UpdateTractionBreaking();

		UpdateMoveDirection();

		if (MathExtensions.TimerTowardsZeroLazy(ref m_engineWaitAfterWall))
			EnableEngine();

		// float.MaxValue marks "no road correction". The car is only steered toward the road
		// heading while grounded, moving, untouched, not braking and not wall turning.
		if (m_roadCorrection != float.MaxValue && m_physicsOn && !TouchInput.TouchIsDownFixed && !m_isBraking && m_velocity != 0 && !m_isWallTurning)
		{
			float fSpeed = PropSteering.m_correctionRate;
			// AI cars use a fixed 100 degrees per second; at a 0.02 s frame that is 2 degrees per
			// frame.
			if (m_isAI)
				fSpeed = 100f;
			
			Quaternion rTargetDelta = Quaternion.RotateTowards(
				m_rigidBody.rotation,
				Quaternion.AngleAxis(m_roadCorrection, Vector3.up),
				fSpeed*Time.deltaTime
				);
			// Turns the absolute target heading into a delta relative to the current rotation, so
			// it can be applied like a steering turn.
			rTargetDelta = rTargetDelta*Quaternion.Inverse(m_rigidBody.rotation);

			// The position is rotated around m_rotationNode so the car pivots about that node
			// instead of its own origin.
			m_rigidBody.MovePosition((rTargetDelta*(m_rigidBody.position - m_rotationNode.position)) + m_rotationNode.position); 
			m_rigidBody.MoveRotation(m_rigidBody.rotation*rTargetDelta);
		}
		
		MovePhysics();
		ClampRotations();

		// A zero frame time falls back to one sixtieth of a second to avoid dividing by zero; the
		// same fallback is used by the samplers below.
		if (Time.deltaTime == 0)
			m_changeInVelocity = (m_velocity - oldvelocity)/0.016666668f;
		else
			m_changeInVelocity = (m_velocity - oldvelocity)/Time.deltaTime;

		UpdateAngularVelocity();
		UpdateYChangeVelocity();

		// Air time accumulates only while the rigidbody is in control.
		if (!m_physicsOn)
			m_timeInAir += Time.deltaTime;
	}

	public void ApplyForceEffect(ForceEffect effect, float intensity)
	{
		ApplyForceEffect(effect, effect.m_direction, intensity);
	}

	public void ApplyForceEffect(ForceEffect effect, Vector3 direction, float intensity = 1.0f)
	{
		// Effects without suspension are ignored. The direction is normalized so only the
		// suspension distance and intensity set the size: direction (1,0,0), distance 0.2,
		// intensity 2 gives roll 0.4, pitch 0 and bob 0.
		if (effect.m_hasSuspension)
		{
			m_hitEffectTimer = effect.m_time;
			direction = direction.normalized;
			m_hitEffectRoll = direction.x * effect.m_suspensionDistance * intensity;
			m_hitEffectPitch = direction.z * effect.m_suspensionDistance * intensity;
			m_hitEffectBob = direction.y * effect.m_suspensionDistance * intensity;
			
			m_hitEffectStiffnessMultiplier = effect.m_stiffnessFactor;
			m_hitEffectDampingMultiplier = effect.m_dampingFactor;
		}
	}

	/// <summary>
	/// Keeps a moving average of Euler-angle rates: each sample is divided by the sample count
	/// before storage, so the running sum m_angularVelocity equals the mean once the oldest sample
	/// is subtracted and the newest added.
	/// </summary>
	private void UpdateAngularVelocity()
	{
		Vector3 newDelta = m_rigidBody.rotation.eulerAngles - m_previousAngles;
		
		for (int i = 0; i < 3; i++)
		{
			// Wraps each axis delta into -180..180 so crossing 0/360 does not spike: previous 359,
			// now 1 gives -358, corrected to +2.
			if (newDelta[i] > 180f)
				newDelta[i] = newDelta[i] - 360f;
			else if (newDelta[i] < -180f)
				newDelta[i] = 360f + newDelta[i];
		}

		if (Time.deltaTime == 0)
			newDelta = newDelta / 0.016666668f / m_angularSampleCount;
		else
			newDelta = newDelta / Time.deltaTime / m_angularSampleCount;

		m_angularVelocity -= m_angularSamples[m_currentAngularSample];
		m_angularVelocity += newDelta;
		m_angularSamples[m_currentAngularSample] = newDelta;
		m_currentAngularSample = (m_currentAngularSample+1) % m_angularSampleCount;

		m_previousAngles = m_rigidBody.rotation.eulerAngles;
	}

	/// <summary>
	/// On the ground the scalar speed is used, in the air the rigidbody's speed; both are clamped
	/// to 0..1, so speeds above MaxVelocity report 1.
	/// </summary>
	public float SpeedFactor
	{
		get
		{
			if (m_physicsOn)
				return Mathf.Clamp01(m_velocity / MaxVelocity);
			
			if (m_rigidBody == null)
				return 0f;
			
			return Mathf.Clamp01(m_rigidBody.velocity.magnitude / MaxVelocity);
		}
	}
	
	public float Velocity
	{
		get
		{
			// Rebuilding speed from the clamped factor caps it at MaxVelocity.
			return SpeedFactor * MaxVelocity; //Necessary to return zero on introscene
		}
	}

	public Vector3 VelocityVector
	{
		get
		{
			// Uses m_moveDirection, which lags behind the car's facing while traction is lost.
			return Velocity * m_moveDirection;
		}
	}

	public Vector3 AngularVelocity
	{
		get
		{
			return m_angularVelocity;
		}
	}

	public bool Jumping
	{
		get
		{
			return !m_physicsOn;
		}
	}

	public bool JumpingVisual
	{
		get
		{
			// Physics-off is treated as airborne, but the visual flag is held off during the
			// landing safety window and kinematic tracking.
			if (m_physicsOn)
				return false;
			
			if (m_landingSafetyTimer != 0f) //dont flicker on
				return false;

			if (m_kinematicTracking)
				return false;

			return true;
		}
	}

	public void ResetPhysics() 
	{
		// Called before the override factor is restored; a zero speed is unaffected by the factor
		// either way.
		ChangeVelocity(0);
		
		m_isAccelerating = false;

		m_physicsOn = false;
		// With physics off and the first-hit flag set, the next landing on two wheels takes the
		// first-ground-hit branch of UpdateJumpPhysics.
		m_firstGroundHit = true;

		m_wallCollisions = 0;
		m_groundCollisions = 0;
		m_currentTurnRate = 0;

		m_rigidBody.velocity = Vector3.zero;
		m_settleLandTimer = 0f;
		m_enablePhysicsTimer = 0f;
		m_rigidBody.angularVelocity = Vector3.zero;

		m_bobSpring.Reset();
		m_rollSpring.Reset();
		m_pitchSpring.Reset();

		RegainFullTraction();

		m_velocityOverrideFactor = 1f;
	}

	public void ResetSprings()
	{
		m_bobSpring.Reset();
		m_rollSpring.Reset();
		m_pitchSpring.Reset();
	}

	/// <summary>
	/// Stores the vertical speed of this frame in a ring buffer, then estimates how that speed is
	/// changing.
	/// </summary>
	private void UpdateYChangeVelocity()
	{
		float newDelta = m_rigidBody.position.y - m_previousY;
		
		if (Time.deltaTime == 0)
			newDelta /= 0.016666668f;
		else
			newDelta /= Time.deltaTime;
		
		m_yChangeSamples[m_currentYChangeSample] = newDelta;
		m_yChangeVelocity = 0;

		// The four differences telescope to (sample[cur+5] - sample[cur+1]) / 4, indices taken
		// modulo m_yChangeSampleCount; with a count of 5 this is the newest sample minus the
		// oldest, divided by 4.
		for (int i = 0; i < 4; i++)
		{
			int next = (m_currentYChangeSample+i+2) % m_yChangeSampleCount;
			int prev = (m_currentYChangeSample+i+1) % m_yChangeSampleCount;
			float diff = m_yChangeSamples[next] - m_yChangeSamples[prev];
			m_yChangeVelocity += diff / 4f;
		}

		m_currentYChangeSample = (m_currentYChangeSample+1) % m_yChangeSampleCount;
		m_previousY = m_rigidBody.position.y;
	}

	/// <summary>
	/// Euler angles arrive in 0..360, so values above 180 are negative tilts. Beyond the max angle
	/// the tilt snaps to it (flag 1); between the push angle and the max it is rotated back at
	/// m_pushSpeed degrees per second (flag 2). With max 30 and push 15: x = 40 snaps to 30, x = 20
	/// eases toward 15, and x = 350 (-10) is left alone.
	/// </summary>
	private void ClampRotations()	
	{
		m_fixedAngleThisFrame = Vector3.zero;
		
		Vector3 angles = (transform.rotation).eulerAngles;
		
		if (angles.x > 180f && angles.x < 360f - m_propCollision.m_maxAngleX)
		{
			m_fixedAngleThisFrame.x = 1;
			angles.x = 360f - m_propCollision.m_maxAngleX;
		}
		else if (angles.x < 180f && angles.x > m_propCollision.m_maxAngleX)
		{
			m_fixedAngleThisFrame.x = 1; //max angle, hit up
			angles.x = m_propCollision.m_maxAngleX;
		}
		else if (angles.x > 180f && angles.x < 360f - m_propCollision.m_pushAngleX)
		{
			m_fixedAngleThisFrame.x = 2;
			Quaternion rStart = Quaternion.Euler(angles);
			Vector3 target = new Vector3(360f - m_propCollision.m_pushAngleX, angles.y, angles.z);
			Quaternion rEnd = Quaternion.Euler(target);
			rStart = Quaternion.RotateTowards(rStart, rEnd, m_propCollision.m_pushSpeed*Time.deltaTime);
			angles = (rStart).eulerAngles;
		}
		else if (angles.x < 180f && angles.x > m_propCollision.m_pushAngleX)
		{
			m_fixedAngleThisFrame.x = 2;
			Quaternion rStart = Quaternion.Euler(angles);
			Vector3 target = new Vector3(m_propCollision.m_pushAngleX, angles.y, angles.z);
			Quaternion rEnd = Quaternion.Euler(target);
			rStart = Quaternion.RotateTowards(rStart, rEnd, m_propCollision.m_pushSpeed*Time.deltaTime);
			angles = (rStart).eulerAngles;
		}
		
		if (angles.z > 180f && angles.z < 360f - m_propCollision.m_maxAngleZ)
		{
			m_fixedAngleThisFrame.z = 1;
			angles.z = 360f - m_propCollision.m_maxAngleZ;
		}
		else if (angles.z < 180f && angles.z > m_propCollision.m_maxAngleZ)
		{
			m_fixedAngleThisFrame.z = 1;
			angles.z = m_propCollision.m_maxAngleZ;
		}
		else if (angles.z > 180f && angles.z < 360f - m_propCollision.m_pushAngleZ)
		{
			m_fixedAngleThisFrame.z = 2;
			Quaternion rStart = Quaternion.Euler(angles);
			Vector3 target = new Vector3(angles.x, angles.y, 360f - m_propCollision.m_pushAngleZ);
			Quaternion rEnd = Quaternion.Euler(target);
			rStart = Quaternion.RotateTowards(rStart, rEnd, m_propCollision.m_pushSpeed*Time.deltaTime);
			angles = (rStart).eulerAngles;
		}
		else if (angles.z < 180f && angles.z > m_propCollision.m_pushAngleZ)
		{
			m_fixedAngleThisFrame.z = 2;
			Quaternion rStart = Quaternion.Euler(angles);
			Vector3 target = new Vector3(angles.x, angles.y, m_propCollision.m_pushAngleZ);
			Quaternion rEnd = Quaternion.Euler(target);
			rStart = Quaternion.RotateTowards(rStart, rEnd, m_propCollision.m_pushSpeed*Time.deltaTime);
			angles = (rStart).eulerAngles;
		}

		// Flags are recorded either way, but the rotation is only written when something changed
		// and LocalPlayerCar.ForUI is not set.
		if (m_fixedAngleThisFrame != Vector3.zero && !LocalPlayerCar.ForUI)
			transform.rotation = Quaternion.Euler(angles);
	}

	/// <summary>
	/// The stored speed includes the override factor, so callers that start from m_velocity divide
	/// the factor out first. Acceleration progress is re-derived from the speed curve so
	/// accelerating resumes from the matching point: max 20, factor 0.5 and a new value of 10 give
	/// a stored 5 and a lookup at 5/10 = 0.5.
	/// </summary>
	public void ChangeVelocity(float newValue)
	{
		m_velocity = newValue*m_velocityOverrideFactor;
		m_accelerationProgress = MathExtensions.AnimCurveBinSearch(PropSpeed.m_speedCurve, false, m_velocity/(MaxVelocity*m_velocityOverrideFactor), 0.05f);
	}

	public float MaxVelocity
	{
		get
		{
			// Recomputed on each access from the base speed, the max-speed upgrade and, while
			// boosting, the boost-speed perk.
			float value = GetUpgradeMultiplied(PropSpeed.m_maxVelocity, Upgrade.UpgradeFunction.Slot.MaxSpeed);
			
			if (IsBoosting)
				value = GetPerkFloatValue(value, PerkDefinition.PerkItem.ApplyTo.BoostSpeed, string.Empty, string.Empty);
			
			return value;
		}
	}
	
	private void UpdatePhysicsBraking()
	{
		// Crunched braking starts at progress 0 and scales both rate and speed by the starting
		// speed fraction: brake time 1 s from half speed advances at 2 per second and stops in 0.5
		// s.
		if (m_propBraking.m_crunched)
		{
			m_brakeProgress = Mathf.MoveTowards(m_brakeProgress, 1f, Time.deltaTime / m_propBraking.m_brakeTime * (1f/m_startBrakingSpeedFactor));
			ChangeVelocity(m_startBrakingSpeedFactor*MaxVelocity*m_propBraking.m_brakeCurve.Evaluate(m_brakeProgress));
		}
		else
		{
			// Otherwise progress began at the curve point matching the speed when braking started,
			// and speed follows the curve times MaxVelocity.
			m_brakeProgress = Mathf.MoveTowards(m_brakeProgress, 1f, Time.deltaTime / m_propBraking.m_brakeTime); 
			ChangeVelocity(m_propBraking.m_brakeCurve.Evaluate(m_brakeProgress)*MaxVelocity);
		}

		// On completion the car stops, lost traction is restored and the braking skid reason is
		// cleared.
		if (m_brakeProgress >= 1f)
		{
			ChangeVelocity(0);

			if (!HaveTraction())
			{
				RegainFullTraction();
				m_supressAccelSuspension = false;
			}

			StopBraking();
		}
	}

	private void UpdateMoveDirection()
	{
		// With traction the direction follows the car's facing; without it, it turns toward the
		// facing at m_breakTractionSteerFix radians per second, scaled by the recovery factor once
		// recovering.
		if (!m_tractionBroken && !m_recoveringFromTractionLoss)
		{
			m_moveDirection = transform.forward;
		}
		else
		{
			float ifactor = 1f;
			
			if (m_recoveringFromTractionLoss)
				ifactor *= PropSteering.m_breakTractionRecover;

			m_moveDirection = Vector3.RotateTowards(m_moveDirection, transform.forward, Time.deltaTime * PropSteering.m_breakTractionSteerFix*ifactor, 0);
			if (m_recoveringFromTractionLoss)
			{
				// Recovery finishes when the direction is within 0.01 of the facing and the car is
				// not braking; the engine is then restarted.
				if ((m_moveDirection - transform.forward).magnitude < 0.01f && !m_isBraking)
				{
					RegainFullTraction();
					EnableEngine();
				}
			}
		}
	}

	public void SetVelocityOverride(float value)
	{
		// Only the factor is stored; the current speed is rescaled at the next ChangeVelocity or
		// acceleration step.
		m_velocityOverrideFactor = value;
	}

	public float GetVelocityOverride()
	{
		return m_velocityOverrideFactor;
	}

	private void UpdateVelocity()
	{
		// Progress advances by frame time over the upgraded acceleration time, so from 0 it
		// reaches 1 after that time; wall contact pauses it.
		if (m_isAccelerating && m_wallCollisions == 0) //If its enabled, accelerate
		{
			m_accelerationProgress = Mathf.MoveTowards(m_accelerationProgress, 1f, Time.deltaTime / GetUpgradeMultiplied(PropSpeed.m_accelerationTime, Upgrade.UpgradeFunction.Slot.AccelTime));
			m_velocity = PropSpeed.m_speedCurve.Evaluate(m_accelerationProgress)*MaxVelocity*m_velocityOverrideFactor;

			if (PropSpeed.m_speedCurve.Evaluate(m_accelerationProgress) >= PropSpeed.m_skidCutoff)
				RemoveSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
		}

		if (!HaveTraction())
		{
			// Losing traction shuts the engine down in UpdateTractionBreaking, so accelerating
			// here is logged unless boosting.
			if (m_isAccelerating && !IsBoosting)
				Debug.LogError("We've broken traction, but the engine is still on!");
			
			// Each slowdown passes the unscaled speed through FactorDown and back through
			// ChangeVelocity; traction loss, wall turning and bullbar contact can all apply in one
			// frame.
			ChangeVelocity(MathExtensions.FactorDown(m_velocity/m_velocityOverrideFactor, PropSteering.m_breakTractionVelFactor));
		}

		if (m_isWallTurning && m_wallDoReduceTime)
			ChangeVelocity(MathExtensions.FactorDown(m_velocity/m_velocityOverrideFactor, 1f-(m_wallTurnFactor*m_propCollision.m_maxVelocityReduce)));

		if (m_bullbar.CollisionsActive > 0)
			ChangeVelocity(MathExtensions.FactorDown(m_velocity/m_velocityOverrideFactor, m_propCollision.m_wallRubSlowdown));
	}

    /// <summary>
    /// Takeoff needs physics on, no ground collisions and the 0.5 s post-landing grace timer
    /// expired.
    /// </summary>
    private void UpdateJumpPhysics()
	{
		if (m_physicsOn && m_groundCollisions == 0 && m_disablePhysicsTimer == 0f)
		{
			m_timeInAir = 0;
			m_isAccelerating = false;
			// The scalar speed is handed to the rigidbody and zeroed, so MovePhysics adds no
			// kinematic motion while airborne.
			m_rigidBody.velocity = m_moveDirection * m_velocity;
			m_leaveGroundVelocity = m_velocity;
			m_velocity = 0f;
			m_physicsOn = false;
			m_physicsOffTouch = m_lastTouchLocation;
			
			RegainFullTraction();
			// Blocks the landing branch for 0.1 s so the takeoff frame cannot count as a landing.
			m_enablePhysicsTimer = 0.1f;
		}
		else if (!m_physicsOn && m_settleLandTimer == 0f && WheelsOnGround >= 2 && m_enablePhysicsTimer == 0f)
		{
			// Landing needs two wheels down and no pending settle or enable timer. The first
			// landing turns physics on at once.
			if (m_firstGroundHit)
			{
				m_firstGroundHit = false;
				m_disablePhysicsTimer = 0.5f;
				m_physicsOn = true;
				
				// An effect queued for landing is spawned once and cleared, and the car is
				// restored to normal scale, input, camera and upgrades.
				if (m_playEffectOnLand != null)
				{
					Game.Instance.TryPooledInstantiateSelfReturn(m_playEffectOnLand, null, transform.position, m_playEffectOnLand.rotation);
					m_playEffectOnLand = null;
					m_networkShopAction = KinematicState.None;
					
					SetScale(Vector3.one);
					InputEnabled = true;
					Game.Instance.Camera.ApplyForceEffect(m_propVisual.m_shopLandForceEffect, 1f);
					ApplyForceEffect(m_propVisual.m_shopLandForceEffect, 1f);
					// Twice the maximum, e.g. 40 for a max of 20; SpeedFactor still reports at
					// most 1.
					m_velocity = MaxVelocity/0.5f;
					
					EnableEngine();
					AddSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
					Game.Instance.Camera.DisableOverrideY();
					InputEnabled = true;
					m_lastTouchLocation = 0f;
					m_virtualTouchPos = 0f;

					StartUpgrades();

					if (m_pendingShield)
					{
						m_pendingShield = false;
						DeployShield(30f);
					}
					
					m_propAudio.m_hardLanding.Play(transform, true);
				}
				else if (this == LocalPlayerCar && SceneManagerHelper.ActiveSceneName != "tutorial")
				{
					EnableEngine();
					AddSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);

					if (SceneManagerHelper.ActiveSceneName == "game")
					{
						// Only the first item of each perk is checked; a StartWith item whose
						// field is "Boost" starts a boost when the race scene begins.
						foreach (PerkDefinition perk in m_perks) //The getBoostOnStart perk
						{
							if (perk.m_perkItems.Count > 0)
							{
								if (perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.StartWith)
								{
									if (perk.m_perkItems[0].m_field == "Boost")
										StartBoostActual(Constant.BoostRunTimePerk);
								}
							}
						}
					}
				}
			}
			else
			{
				// Later landings wait 0.1 s to settle before physics is re-enabled, and the local
				// landing effect scales with air time relative to m_maxTimeInAir, capped at 1.
				m_settleLandTimer = 0.1f;

				if (m_propEffects.m_jumpLandEffect != null && !m_isAI)
				{
					m_propEffects.m_jumpLandEffect.Apply(this, Mathf.Min(TimeInAir / m_propEffects.m_maxTimeInAir, 1f));
					m_propAudio.m_softLanding.Play(transform, true);
				}
			}
		}

		// Once wheels touch, a 3 s safety timer runs so physics is re-enabled even if the
		// two-wheel landing check never passes.
		if (!m_firstGroundHit && m_groundCollisions > 0 && !m_physicsOn && m_landingSafetyTimer == 0f)
			m_landingSafetyTimer = 3f; //When the wheels make contact

		MathExtensions.TimerTowardsZero(ref m_disablePhysicsTimer);
		MathExtensions.TimerTowardsZero(ref m_enablePhysicsTimer);

		// When either timer call returns true, both timers are cleared and grounded motion
		// resumes: speed is blended between takeoff and current rigidbody speed, the rigidbody
		// velocity is zeroed and takeoff is blocked for 0.5 s.
		if (MathExtensions.TimerTowardsZeroLazy(ref m_settleLandTimer) || MathExtensions.TimerTowardsZeroLazy(ref m_landingSafetyTimer))
		{
			m_settleLandTimer = 0;
			m_landingSafetyTimer = 0;
			m_isAccelerating = true;
			ChangeVelocity(MathExtensions.Average(m_leaveGroundVelocity, m_rigidBody.velocity.magnitude, 0.8f)); //Conserve energy, factor towards our velocity
			m_rigidBody.velocity = Vector3.zero;
			m_disablePhysicsTimer = 0.5f;
			m_physicsOn = true;
		}
	}

	public void StartTutorialEngine()
	{
		EnableEngine();
		AddSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
	}
	
	/// <summary>
	/// Wobble distance wraps modulo 2 and wheel spin accumulates travelled distance; rear wheels
	/// spin faster while skidding. In the air m_velocity is zero, so the rigidbody speed drives the
	/// wheels instead.
	/// </summary>
	private void MovePhysics()
	{
   		Vector3 move = m_moveDirection * m_velocity * Time.deltaTime;

		if (m_physicsOn)
		{
			m_wobbleDistance = (m_wobbleDistance + move.magnitude * m_propVisual.m_damageWobbleSpeed) % 2f;
			m_wheelRotationFront += move.magnitude * PropSpeed.m_wheelTurnRate;
			m_wheelRotationBack += move.magnitude * (IsSkidding ? PropSpeed.m_wheelTurnRate*PropSpeed.m_wheelSpinMultiplier : PropSpeed.m_wheelTurnRate);
		}
		else
		{
			Vector3 dummyMove = m_moveDirection * m_rigidBody.velocity.magnitude * Time.deltaTime;
			m_wobbleDistance = (m_wobbleDistance + dummyMove.magnitude * m_propVisual.m_damageWobbleSpeed) % 2f;
			m_wheelRotationFront += dummyMove.magnitude * PropSpeed.m_wheelTurnRate;
			m_wheelRotationBack += dummyMove.magnitude * (IsSkidding ? PropSpeed.m_wheelTurnRate*PropSpeed.m_wheelSpinMultiplier : PropSpeed.m_wheelTurnRate);
		}

   		Quaternion turn;
		
		if (!m_isWallTurning)
		{
			turn = Quaternion.AngleAxis(m_currentTurnRate * Time.deltaTime, Vector3.up);
		}
		else
		{
			// A wall turn eases between the stored start and desired headings along a curve;
			// removing the current yaw turns the result into a delta like normal steering.
			turn = Quaternion.Slerp(m_wallDesiredStart, m_wallDesiredDirection, m_propCollision.m_wallTurnCurve.Evaluate(m_wallDesiredTime));
			turn = turn*Quaternion.Inverse(Quaternion.AngleAxis(m_rigidBody.rotation.eulerAngles.y, Vector3.up));
			m_wallDesiredTime += Time.deltaTime / m_wallTurnTime;
			
			// When the wall turn completes, the engine restart is delayed by the wait time scaled
			// by the wall turn factor.
			if (m_wallDesiredTime >= 1f)
			{
				m_wallDesiredTime = 0;
				RemoveSkidReason(Car.SkidReason.WallGrind, CarWheel.IndexFlags.All);
				m_isWallTurning = false;

				if (!m_isBraking && m_wallDoReduceTime)
					m_engineWaitAfterWall = m_propCollision.m_waitToTurnOnEngine*m_wallTurnFactor;
			}
		}

		// Rotates around m_rotationNode, then adds the forward step.
		m_rigidBody.MovePosition((turn * (m_rigidBody.position - m_rotationNode.position))
			+ m_rotationNode.position + move);
		
		m_rigidBody.MoveRotation(m_rigidBody.rotation * turn);
	}

	private void RegainFullTraction()
	{
		RemoveSkidReason(Car.SkidReason.Traction, CarWheel.IndexFlags.All);
		m_recoveringFromTractionLoss = false;
		m_tractionBroken = false;
		// Snaps the lagging move direction back to the car's facing.
		m_moveDirection = transform.forward;
	}

	private bool HaveTraction()
	{
		return !m_tractionBroken && !m_recoveringFromTractionLoss;
	}

	private void UpdateTractionBreaking()
	{
		// Compares the fraction of maximum turn in use with a curve over the speed fraction: with
		// max turn 200 and a current turn of 150 the fraction is 0.75, which breaks traction if
		// the curve gives 0.6 at this speed.
		bool nowBroken = Mathf.Abs(m_currentTurnRate)/PropSteering.m_maxTurn >= PropSteering.m_breakTraction.Evaluate(m_velocity/(MaxVelocity*m_velocityOverrideFactor));
		
		if (nowBroken) //Is traction being broken after this frame
		{
			// Breaking traction cancels any post-wall engine wait, adds traction skids to all
			// wheels and shuts the engine off.
			if (!m_tractionBroken) //Just now broke the traction
			{
				m_engineWaitAfterWall = 0f;
				m_tractionBroken = true;
				m_recoveringFromTractionLoss = false;
				
				AddSkidReason(Car.SkidReason.Traction, CarWheel.IndexFlags.All);
				m_supressAccelSuspension = true;
				
				ShutdownEngine();
			}
		}
		else
		{
			if (m_tractionBroken) //Just now recovered
			{
				m_tractionBroken = false;
				
				// Recovery only starts if not braking; while braking both flags end false and
				// traction counts as regained.
				if (!m_isBraking)
					m_recoveringFromTractionLoss = true;
			}
		}
	}

	private bool IsBraking
	{
		get
		{
			return m_isBraking;
		}
	}

	public void Brake()
	{
		if (m_isBraking)
			return;

		// Boosting blocks braking unless the connection is flagged as high latency.
		if (IsBoosting && !Bootstrap.Instance.PhotonManager.IsHighLatency)
			return;

		ShutdownEngine();
		m_accelerationProgress = 0;

		if (m_isWallTurning || m_wallDesiredTime > 0f)
			StopWallTurning();

		// Braking starts only when moving forward; otherwise the engine is just shut off.
		if (m_velocity > 0f)
		{
			m_isBraking = true;
			m_startBrakingSpeedFactor = m_velocity/MaxVelocity;
			
			if (!m_propBraking.m_crunched)
				m_brakeProgress = MathExtensions.AnimCurveBinSearch(m_propBraking.m_brakeCurve, true, m_velocity/MaxVelocity, 0.05f);
			else
				m_brakeProgress = 0;

			m_supressAccelSuspension = false;
			AddSkidReason(Car.SkidReason.Braking, CarWheel.IndexFlags.All);
		}
	}

	private void StopWallTurning()
	{
		m_engineWaitAfterWall = 0f;
		m_isWallTurning = false;
		m_wallDesiredTime = 0f;
		RemoveSkidReason(Car.SkidReason.WallGrind, CarWheel.IndexFlags.All);
	}

	private void StopBraking()
	{
		if (m_isBraking)
		{
			RemoveSkidReason(Car.SkidReason.Braking, CarWheel.IndexFlags.All);
			// The virtual touch reset is requested only when braking was actually active.
			m_resetVirtualTouch = true;
		}

		m_isBraking = false;
	}

	private void ShutdownEngine()
	{
		RemoveSkidReason(Car.SkidReason.Accelerating, CarWheel.IndexFlags.Back);
		m_accelerationProgress = 0;
		m_isAccelerating = false;
	}
	
	private void EnableEngine()
	{
		// The local player's engine stays off on a high-latency connection.
		if (this == LocalPlayerCar && Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
			return;

		m_isAccelerating = true;
		// Progress is matched to the current speed so switching the engine on causes no speed
		// jump.
		m_accelerationProgress = MathExtensions.AnimCurveBinSearch(PropSpeed.m_speedCurve, false, m_velocity/MaxVelocity, 0.05f);
	}

	private int WheelsOnGround
	{
		get
		{
			int count = 0;
			
			foreach (CarWheel wheel in m_wheels)
			{
				if (wheel.IsOnGround)
					++count;
			}
			
			return count;
		}
	}

	public bool IsSkidding
	{
		get
		{
			// Only the rear wheels are checked.
			return GetWheel(CarWheel.Index.BackLeft).IsSkidding || GetWheel(CarWheel.Index.BackRight).IsSkidding;
		}
	}

	/// <summary>
	/// For the local car, skid marks being laid are detached when the rear wheels leave the ground
	/// so they stay behind, and re-attached once the wheels are down while rear reasons remain.
	/// </summary>
	private void UpdateSkids()
	{
		//Disconnect, start the timer
		if (GetWheel(CarWheel.Index.First).IsSkidding && !RearWheelsOnGround && IsLocal)
			DisconnectFrontSkids();
		if (GetWheel(CarWheel.Index.BackLeft).IsSkidding && !RearWheelsOnGround && IsLocal)
			DisconnectRearSkids();
		
		//Connect if possible and if necessary
		if (GetWheel(CarWheel.Index.First).IsSkidding && RearWheelsOnGround && m_currentBackReasons != Car.SkidReason.None)
			AddFrontSkids();
		if (GetWheel(CarWheel.Index.BackLeft).IsSkidding && RearWheelsOnGround && m_currentBackReasons != Car.SkidReason.None)
			AddRearSkids();
	}

	/// <summary>
	/// Reasons are flags per axle; effects are attached only when an axle's set goes from empty to
	/// non-empty, so adding Braking and then Traction attaches rear skids once.
	/// </summary>
	public void AddSkidReason(Car.SkidReason reason, CarWheel.IndexFlags wheels)
	{
		if ((wheels & CarWheel.IndexFlags.Front) != 0)
		{
			bool tryAdd = m_currentFrontReasons == Car.SkidReason.None;
			m_currentFrontReasons |= reason;
			
			if (tryAdd && m_currentFrontReasons != Car.SkidReason.None)
				AddFrontSkids();
		}
		
		if ((wheels & CarWheel.IndexFlags.Back) != 0)
		{
			bool tryAdd = m_currentBackReasons == Car.SkidReason.None;
			m_currentBackReasons |= reason;
			
			if (tryAdd && m_currentBackReasons != Car.SkidReason.None)
				AddRearSkids();
		}
	}

	/// <summary>
	/// Effects are detached only when an axle's last reason is cleared. Front reasons are only
	/// tracked when front skids are used, and an airborne local car keeps its rear skids here
	/// because UpdateSkids handles that case.
	/// </summary>
	public void RemoveSkidReason(Car.SkidReason reason, CarWheel.IndexFlags wheels = CarWheel.IndexFlags.All)
	{
		if (m_useFrontSkids && (wheels & CarWheel.IndexFlags.Front) != 0)
		{
			bool tryRemove = m_currentFrontReasons != Car.SkidReason.None;
			m_currentFrontReasons &= ~reason;
			
			if (tryRemove && m_currentFrontReasons == Car.SkidReason.None)
				DisconnectFrontSkids();
		}

		if ((wheels & CarWheel.IndexFlags.Back) != 0)
		{
			bool tryRemove = m_currentBackReasons != Car.SkidReason.None;
			m_currentBackReasons &= ~reason;
			
			if (tryRemove && m_currentBackReasons == Car.SkidReason.None)
			{
				if (RearWheelsOnGround || !IsLocal)
					DisconnectRearSkids();
			}
		}
	}
	
	private void AddFrontSkids()
	{
		if (m_useFrontSkids && RearWheelsOnGround)
		{
			GetWheel(CarWheel.Index.First).EnsureSkid(m_propEffects.m_skidEffect);
			GetWheel(CarWheel.Index.FrontRight).EnsureSkid(m_propEffects.m_skidEffect);
		}
	}
	
	private void AddRearSkids()
	{
		// Remote cars get rear skids without the ground check.
		if (RearWheelsOnGround || !IsLocal)
		{
			GetWheel(CarWheel.Index.BackLeft).EnsureSkid(m_propEffects.m_skidEffect);
			GetWheel(CarWheel.Index.BackRight).EnsureSkid(m_propEffects.m_skidEffect);
		}
	}

	/// <summary>
	/// Creates an unparented object at the car's position with a SelfDestroy whose time is copied
	/// from the skid effect; if the effect has none, a message is logged and the default time is
	/// kept.
	/// </summary>
	private GameObject CreateSkidHolder()
	{
		GameObject skidHolder = new GameObject();
		skidHolder.transform.parent = null;
		skidHolder.transform.position = transform.position;
		SelfDestroy skidDestroy = skidHolder.AddComponent<SelfDestroy>();
		
		SelfDestroy skidEffectSelfDestroy = m_propEffects.m_skidEffect.GetComponent<SelfDestroy>();
		
		if (skidEffectSelfDestroy == null)
		{
			Debug.Log("Skid needs SelfDestroy");
		}
		else
		{
			skidDestroy.m_time = skidEffectSelfDestroy.m_time;
		}
		
		return skidHolder;
	}
	
	private void DisconnectFrontSkids()
	{
		// Only the first wheel's skid state is checked before both front skids are moved to the
		// holder.
		if (GetWheel(CarWheel.Index.First).IsSkidding)
		{
			GameObject skidHolder = CreateSkidHolder();
			skidHolder.name = "Front skids";
			
			GetWheel(CarWheel.Index.First).ReparentSkid(skidHolder.transform);
			GetWheel(CarWheel.Index.FrontRight).ReparentSkid(skidHolder.transform);
		}
	}
	
	private void DisconnectRearSkids()
	{
		if (GetWheel(CarWheel.Index.BackLeft).IsSkidding)
		{
			GameObject skidHolder = CreateSkidHolder();
			skidHolder.name = "Rear skids";
			
			GetWheel(CarWheel.Index.BackLeft).ReparentSkid(skidHolder.transform);
			GetWheel(CarWheel.Index.BackRight).ReparentSkid(skidHolder.transform);
		}
	}

	/// <summary>
	/// Particle systems are grouped by the slot of the upgrade's first function; t and its direct
	/// children are registered only if t has a particle system itself, and upgrades without
	/// functions are ignored.
	/// </summary>
	private void AddParticleLookupUpgrade(Upgrade upgrade, Transform t)
	{
		if (upgrade.m_functions.Count > 0 && !m_upgradeParticlesSlot.ContainsKey(upgrade.m_functions[0].m_slot))
			m_upgradeParticlesSlot.Add(upgrade.m_functions[0].m_slot, new List<ParticleSystem>());

		if (upgrade.m_functions.Count > 0)
		{
			Upgrade.UpgradeFunction.Slot slot = upgrade.m_functions[0].m_slot;

			if (t.GetComponent<ParticleSystem>() != null)
			{
				m_upgradeParticlesSlot[slot].Add(t.GetComponent<ParticleSystem>());

				foreach (Transform v in t)
				{
					if (v.GetComponent<ParticleSystem>() != null)
						m_upgradeParticlesSlot[slot].Add(v.GetComponent<ParticleSystem>());
				}
			}
		}
	}

	private void SetTrailColor(Transform t)
	{
		TrailRenderer trailRenderer = t.GetComponent<TrailRenderer>();
		
		if (trailRenderer != null)
			trailRenderer.material.SetColor("_TintColor", m_trailColorBRDF);
	}

	public void UpdateCachedUpgrades()
	{
		// Queued upgrades wait until the body node exists and paint is applied, then each is
		// applied once and the queue is cleared.
		if (m_bodyNode == null || m_cachedUpgrades.Count == 0 || !m_appliedPaint)
			return;
		
		foreach(Upgrade upgrade in m_cachedUpgrades)
		{
			AddUpgrade(upgrade, false, this == LocalPlayerCar);
		}

		m_cachedUpgrades.Clear();
	}
}
