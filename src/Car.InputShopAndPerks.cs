/*
 * Handles a car's local touch input, its trip into and out of the shop, camera points of interest
 * from recent attackers, and the perk slots and perk lookups that change its stats, along with
 * debug helpers that randomise the garage look. ReadLocalInput turns each frame's touch state into
 * a steering rate, tap-to-target shots or heals, and acceleration, and it hands releases to
 * TouchUp for swipe brake and boost. EnterShop locks the car in place, while StartKinematicTrack
 * and the per-frame UpdateKinematicTrack lift the car, carry it and drop it back. SetPerkSlots
 * must build the slot list before SetPerks fills it, and the perk value getters fold every
 * matching non-server perk item into a base value.
 */
using UnityEngine;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class Car : MonoBehaviour 
{

	/// <summary>
	/// Cycles the current car's windshield index through the colour list and wraps with the modulo.
	/// With 4 colours, index 3 goes to 0. The car is then rebuilt from its garage data.
	/// </summary>
	public void DebugNextWindshield()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_windshield = (Bootstrap.Instance.InventoryManager.CurrentCar.m_windshield + 1) %
				Bootstrap.Instance.InventoryManager.m_windshieldColors.Count;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}
	/// <summary>
	/// Raises the owner count by one and wraps it to 0 when it reaches the length of the dirtiness
	/// map, then rebuilds the car.
	/// </summary>
	public void DebugNextDirtiness()
	{
		if (m_bodyLoaded)
		{
			Bootstrap.Instance.InventoryManager.CurrentCar.m_owners = Bootstrap.Instance.InventoryManager.CurrentCar.m_owners + 1;
			if (Bootstrap.Instance.InventoryManager.CurrentCar.m_owners == Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap.Length)
				Bootstrap.Instance.InventoryManager.CurrentCar.m_owners = 0;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
	}
	public void DebugNextSliders()
	{
	}
	/// <summary>
	/// Randomises the look of the current car: windshield, dirt, suspension, body, paint and
	/// components. It then clears m_appliedPaint and rebuilds the car from its garage data.
	/// </summary>
	public void DebugRandomMuscat()
	{
		if (m_bodyLoaded)
		{
			CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.CurrentCar;
			
			car.m_windshield = UnityEngine.Random.Range(0, Bootstrap.Instance.InventoryManager.m_windshieldColors.Count);
			car.m_owners = UnityEngine.Random.Range(0, Bootstrap.Instance.InventoryManager.m_ownerDirtinessMap.Length);
			// If the model allows no suspension height at all, any of the three values is
			// accepted.
			if (!m_currentMakeAndModel.m_allowLowered && !m_currentMakeAndModel.m_allowNormal && !m_currentMakeAndModel.m_allowRaised)
				car.m_suspension = UnityEngine.Random.Range(0,3);
			else
			{
				// Rerolls until the value is allowed: the inner loop rejects a disallowed 0, the
				// middle loop a disallowed 1 and the outer loop a disallowed 2. This ends only if
				// at least one height is allowed, which the branch above guarantees.
				do
				{
					do
					{
						do
						{
							car.m_suspension = UnityEngine.Random.Range(0, 3);
						}
						while (car.m_suspension == 0 && !m_currentMakeAndModel.m_allowNormal);
					}
					while (car.m_suspension == 1 && !m_currentMakeAndModel.m_allowLowered);
				}
				while (car.m_suspension == 2 && !m_currentMakeAndModel.m_allowRaised);
			}
			Bootstrap.Instance.InventoryManager.CurrentCar.m_body = UnityEngine.Random.Range(0, m_currentMakeAndModel.m_bodyData.Count);
			Bootstrap.Instance.InventoryManager.CurrentCar.m_color = UnityEngine.Random.Range(0, LocalPlayerCar.PropVisual.m_BRDFCount);
			
			// Required component slots always get a random part. Optional slots get a part half
			// the time and otherwise -1, which leaves the slot empty.
			for (int x = 0; x < Bootstrap.Instance.InventoryManager.CurrentCar.m_components.Length; x++)
			{
				if (m_currentMakeAndModel.m_components[x].m_required)
					Bootstrap.Instance.InventoryManager.CurrentCar.m_components[x] = UnityEngine.Random.Range(0, m_currentMakeAndModel.m_components[x].m_components.Count);
				else
				{
					if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f)
						Bootstrap.Instance.InventoryManager.CurrentCar.m_components[x] = UnityEngine.Random.Range(0, m_currentMakeAndModel.m_components[x].m_components.Count);
					else
						Bootstrap.Instance.InventoryManager.CurrentCar.m_components[x] = -1;
				}
			}
			m_appliedPaint = false;
			UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
		}
		
	}
	/// <summary>
	/// Keeps each ally at most once, so repeated trigger entries don't add duplicates.
	/// </summary>
	public void AddAllyBound(Car car)
	{
		if (!m_alliesInBounds.Contains(car))
			m_alliesInBounds.Add(car);
	}
	public void RemoveAllyBound(Car car)
	{
		m_alliesInBounds.Remove(car);
	}

	/// <summary>
	/// Duplicates are allowed here, and each Remove call takes out one entry.
	/// </summary>
	public void RegisterHealerRocket(HealerRocket rocket)
	{
		m_healersHitting.Add(rocket);
	}
	
	public void RemoveHealerRocket(HealerRocket rocket)
	{
		m_healersHitting.Remove(rocket);
	}

	/// <summary>
	/// Unity cannot start a coroutine on an inactive object, so hits on inactive cars are dropped.
	/// </summary>
	public void DoHealerVisualHit(HealerProperties definition, bool isHealer,int unitsPerHeal, Car source, Vector3 worldDestination, float delay = 0.0f)
	{
		if (!gameObject.activeSelf)
			return;
		StartCoroutine(DoHealerVisualHitInternal(definition, isHealer, unitsPerHeal, source, worldDestination, delay));
	}

	IEnumerator DoHealerVisualHitInternal(HealerProperties definition, bool isHealer, int unitsPerHeal, Car source, Vector3 worldDestination, float delay)
	{
		yield return new WaitForSeconds(delay);
		FlashWhite(PropVisual.m_whiteFlashTime);
		// When isHealer is false, the local car shows unitsPerHeal as a hit number and adds it to
		// its score.
		if (this == LocalPlayerCar && !isHealer)
		{
			Game.Instance.UIHitDamageHandler.CreateMessage(unitsPerHeal, WeaponInstance.HitType.Hit, transform, Vector3.zero, false);
			SetScoreRemote(Score + unitsPerHeal);
		}

		UpdateDamageVisual();

		if (definition.m_hitExplosion != null)
		{
			// The pooled explosion is tagged with this car and registered as a hit effect, so it
			// can be tracked until it returns to the pool.
			GameObject go = Game.Instance.TryPooledInstantiateSelfReturn(definition.m_hitExplosion, transform, worldDestination, definition.m_hitExplosion.rotation).gameObject;
			go.GetComponent<SelfReturnToPool>().m_car = this;
			RegisterHitEffect(go.transform);
		}		

		definition.m_hitTargetAudioLink.Play(transform, false);
	}

	/// <summary>
	/// Disabling input zeroes the turn rate and flags the virtual touch to snap to the finger on
	/// the next ReadLocalInput, so steering does not jump when input comes back.
	/// </summary>
	public bool InputEnabled
	{
		get
		{
			return m_inputEnabled;
		}
		set
		{
			m_inputEnabled = value;
			if (!m_inputEnabled)
			{
				m_resetVirtualTouch = true;
				m_currentTurnRate = 0.0f;
			}
		}
	}
	/// <summary>
	/// Called each frame for the local car. m_virtualTouchPos is a lagging copy of the finger's x,
	/// and steering comes from the gap between the finger and that copy.
	/// </summary>
	void ReadLocalInput()
	{
		if (m_resetVirtualTouch)
		{
			m_virtualTouchPos = TouchInput.TouchPosition.x;
			m_resetVirtualTouch = false;
		}
		if (!m_inputEnabled)
			return;
		m_lastTouchLocation = TouchInput.TouchPosition.x;

		// Without a weapon, a press on the ground starts driving at once. With a weapon,
		// acceleration waits so a short tap can be read as a shot: it starts either on release or
		// once the hold passes the tap time.
		if (TouchInput.TouchDownThisFrame)
		{
			m_virtualTouchPos = TouchInput.TouchPosition.x;
			if (!HasWeapon && m_physicsOn)
				TouchDown();
			else
				m_touchIsMove = false;
		}

		bool highLatency = Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency;
		// Leaving the high-latency state restarts acceleration.
		if (m_isHighLatency && m_isHighLatency != highLatency)
			StartAccelerating();

		m_isHighLatency = highLatency;

		// fire weapons
		if (TouchInput.TouchUpThisFrame && TouchInput.TouchTime <= m_propWeapons.m_attackTapTime)
		{
			if (TouchInput.DistanceMoved.magnitude <= m_propWeapons.m_attackTapMaxDistance && NetworkShopState == Car.KinematicState.None && !m_isHighLatency)
			{
				// Touch points are in screen pixels. The search radius starts at a tenth of the
				// larger screen side, squared: on 1920x1080 that is 192 pixels. Only visible,
				// living, non-shop cars nearer than that count, and the nearest one wins.
				Plane[] frustum = GeometryUtility.CalculateFrustumPlanes(Game.Instance.Camera.Camera);
				Vector3 touchWorldSpace = new Vector3(TouchInput.TouchPosition.x, TouchInput.TouchPosition.y, 0);
				Car bestCar = null;
				float bestDistance = Mathf.Pow(Mathf.Max(Screen.width, Screen.height) / 10.0f, 2);

				for (int x = 0; x < m_allCarsList.Count; x++)
				{
					Car car = m_allCarsList[x];
					if (car == this || car.IsDead || car.IsDisabledForROI || car.NetworkShopState != Car.KinematicState.None)
						continue;
					// Without a weapon, opponents are skipped, so only cars the healer can target
					// remain.
					if (m_currentWeapon == null && IsOpponent(car))
						continue;

					if (car.m_bodyRenderer == null || !GeometryUtility.TestPlanesAABB(frustum, car.m_bodyRenderer.bounds))
						continue;
					
					Vector3 screenPoint = Game.Instance.Camera.Camera.WorldToScreenPoint(car.transform.position);
					float dist = ((screenPoint.x - touchWorldSpace.x) * (screenPoint.x - touchWorldSpace.x)) +
						((screenPoint.y - touchWorldSpace.y) * (screenPoint.y - touchWorldSpace.y));

					if (dist < bestDistance)
					{
						bestDistance = dist;
						bestCar = car;
					}
				}
				if (bestCar != null)
				{
					// Friends get health from the healer and everyone else is fired at. Setting
					// m_touchIsMove afterwards stops the release below from also starting
					// acceleration.
					if (IsFriend(bestCar))
					{
						m_currentHealer.SendHealthTo(bestCar);
					}
					else
					{
						m_currentWeapon.FireAt(bestCar);
					}
					m_touchIsMove = true;
				}
			}
		}

		// boost or brake swipes
		if (TouchInput.TouchUpThisFrame)
		{
			// A release that hasn't yet started driving starts it now. TouchUp then checks the
			// release for brake and boost swipes.
			if (!m_touchIsMove)
				TouchDown();
			TouchUp();
		}
		if (TouchInput.TouchIsDown && !m_touchIsMove && TouchInput.TouchTime >= m_propWeapons.m_attackTapTime && HasWeapon)
		{
			m_touchIsMove = true;
			TouchDown();
		}

		if (TouchInput.TouchIsDown || m_postTouchTurning)
		{
			if (!m_isBraking && !m_isWallTurning && !m_isHighLatency)
			{
				if (m_inputSwipeControl)
				{
					// Example: with a screen width of 1000 and the finger 100 pixels right of the
					// virtual point, the base rate is 0.1 times turn rate, sensitivity and
					// inversion. The speed blend then scales this by 1 - f + f*v/max. With f = 0.5
					// at half speed, that gives 0.75 of the rate before the clamp.
					float x = TouchInput.TouchPosition.x;
					float steerMult = Game.Instance.Camera.SwipeSensitivity * m_carInputSensitivity;
					m_currentTurnRate = ((x - m_virtualTouchPos) / Screen.width) * PropSteering.m_turnRate * steerMult * m_inputInversion;
					float factorVTurn = PropSteering.m_turnVsSpeedFactor.Evaluate(this.Velocity / MaxVelocity);
					m_currentTurnRate = m_currentTurnRate * (1 - factorVTurn) + (m_currentTurnRate * factorVTurn * (this.Velocity / MaxVelocity));
					m_currentTurnRate = Mathf.Clamp(m_currentTurnRate, -PropSteering.m_maxTurn, PropSteering.m_maxTurn);
					if (!m_physicsOn)
						m_currentTurnRate *= PropSteering.m_inAirFactor;
					// Moves the virtual point toward the finger by the gap minus FactorDown of
					// that gap. Turning continues after release until the point is within 0.05
					// pixels of the finger.
					m_virtualTouchPos = m_virtualTouchPos + ((x - m_virtualTouchPos) -
						MathExtensions.FactorDown(x - m_virtualTouchPos, PropSteering.m_steerVMoveRate));
					m_postTouchTurning = Mathf.Abs(m_virtualTouchPos - x) > 0.05f;
				}
				else
				{
					// In button mode, the side of the screen sets the direction. m_turnTime ramps
					// toward ±1 at m_buttonTurnScale per second: with a scale of 2, full lock
					// takes half a second. Switching sides or using a second finger restarts the
					// ramp from 0.
					bool right = TouchInput.TouchPosition.x - Screen.width / 2 > 0;
					bool oldRight = m_turnTime > 0;

					if (oldRight != right || TouchInput.NumOfTouches > 1)
						m_turnTime = 0;
					float delta = ((right ? 1 : -1) * Time.deltaTime * PropSteering.m_buttonTurnScale);
					m_turnTime = Mathf.Clamp(m_turnTime + delta, -1, 1);

					m_currentTurnRate = PropSteering.m_turnRate * m_turnTime;
					float factorVTurn = PropSteering.m_turnVsSpeedFactor.Evaluate(this.Velocity / MaxVelocity);
					m_currentTurnRate = m_currentTurnRate * (1 - factorVTurn) + (m_currentTurnRate * factorVTurn * (this.Velocity / MaxVelocity));
					m_currentTurnRate = Mathf.Clamp(m_currentTurnRate, -PropSteering.m_maxTurn, PropSteering.m_maxTurn);
					if (!m_physicsOn)
						m_currentTurnRate *= PropSteering.m_inAirFactor;
					m_postTouchTurning = TouchInput.TouchIsDown;
				}
			}
			else
			{
				m_currentTurnRate = 0;
				m_turnTime = 0;
			}
		}
		else
		{
			m_currentTurnRate = 0;
			m_turnTime = 0;
		}
	}

	/// <summary>
	/// The skid on the back wheels and the acceleration suspension are enabled only when starting
	/// from a standstill.
	/// </summary>
	public void StartAccelerating()
	{
		EnableEngine();
		if (m_velocity == 0.0f)
		{
			m_supressAccelSuspension = false;
			AddSkidReason(SkidReason.Accelerating, CarWheel.IndexFlags.Back);
		}
	}

	/// <summary>
	/// On the first touch ever, the car is given a velocity of 0.01, and m_everMoved stops this
	/// from happening again.
	/// </summary>
	void TouchDown()
	{
		StopBraking();
		if (HaveTraction())
			StartAccelerating();
		if (!m_everMoved)
		{
			m_velocity = 0.01f;
			m_everMoved = true;
		}
	}

	void TouchUp()
	{
		Vector2 swipe = TouchInput.DistanceMoved;
		// Adding 90 degrees makes a straight-down swipe 0, because screen y points up. The brake
		// check accepts swipes within m_swipeMaxAngle of downward.
		float angle = Mathf.Atan2(swipe.y, swipe.x) * Mathf.Rad2Deg + 90;
				
		if (m_inputSwipeBrake && angle >= -m_propBraking.m_swipeMaxAngle &&
			angle <= m_propBraking.m_swipeMaxAngle &&
			m_propBraking.m_swipeDistance.Within(swipe.magnitude) &&
			m_propBraking.m_swipeTime.Within(TouchInput.TouchTime))
		{
			Brake();
		}
		// Turns the angle by 180 degrees and wraps it into the -180 to 180 range, so an upward
		// swipe becomes 0 for the boost check. For example, up gives 90+90=180, then 360, then 0.
		angle += 180;
		if (angle > 360)
			angle -= 360;
		if (angle < -360)
			angle += 360;
		if (angle > 180)
			angle -= 360;

		if (m_inputSwipeBoost && angle >= -m_propWeapons.m_boostSwipeMaxAngle &&
			angle <= m_propWeapons.m_boostSwipeMaxAngle &&
			m_propWeapons.m_boostSwipeDistance.Within(swipe.magnitude) &&
			m_propWeapons.m_boostSwipeTime.Within(TouchInput.TouchTime))
		{
			// A boost swipe with no ammo while not boosting shakes the boost button as feedback.
			if (!HasBoostAmmo && !IsBoosting)
				Game.Instance.BoostButton.transform.parent.GetComponent<UIBoost>().Shake();
			if (LocalPlayerCar.CanBoost)
				StartBoostTest(false);
		}

		// On release, the virtual point is pulled toward the finger by the let-go factor: 0 snaps
		// it to the finger and 1 leaves it where it was.
		m_virtualTouchPos = TouchInput.TouchPosition.x + ((m_virtualTouchPos - TouchInput.TouchPosition.x) * PropSteering.m_letGoFollowFactor);

		m_physicsOffTouch = m_physicsOffTouch + ((m_virtualTouchPos - m_physicsOffTouch) * PropSteering.m_letGoFollowFactor);
	}

	/// <summary>
	/// Starts the shop launch: input is disabled and the rigidbody is made kinematic so
	/// UpdateKinematicTrack can drive the transform directly. The camera's Y is pinned to startY
	/// and later eased toward the destination's height.
	/// </summary>
	public void StartKinematicTrack(GameObject dest, PropKinematicTrack track, float startY)
	{
		InputEnabled = false;
		m_kinematicTracking = true;
		m_hackCurrentFireUp = 0;
		m_hackFireUpDest = dest;
		m_hackFireUpStart = transform.position;
		m_rigidBody.isKinematic = true;
		m_networkShopAction = KinematicState.Launching;

		if (m_propEffects.m_shopFireEffect != null)
		{
			Game.Instance.TryPooledInstantiateSelfReturn(m_propEffects.m_shopFireEffect, transform, transform.position,
			m_propEffects.m_shopFireEffect.rotation);
		}

		m_startY = startY;
		m_endY = dest.transform.position.y;

		Game.Instance.Camera.SetOverrideY(startY);
	}

	/// <summary>
	/// Works in two phases. First the car rises to m_fireUpDistance over m_fireUpTime while its
	/// scale follows the height curve. Then it moves over exactly one second to above the
	/// destination, after which physics is restored and the car falls.
	/// </summary>
	void UpdateKinematicTrack()
	{
		if (m_hackCurrentFireUp < m_propVisual.m_fireUpTime)
		{
			transform.position = Vector3.Lerp(m_hackFireUpStart, new Vector3(m_hackFireUpStart.x, m_propVisual.m_fireUpDistance, m_hackFireUpStart.z),
				m_hackCurrentFireUp / m_propVisual.m_fireUpTime);
			SetScale(Vector3.one * m_propVisual.m_heightToShadowCurve.Evaluate(m_hackCurrentFireUp / m_propVisual.m_fireUpTime));
			m_hackCurrentFireUp += Time.deltaTime;
			// At the top of the rise, the car faces the destination's yaw and the move phase
			// starts from the current position. If a migration is queued, a network event is
			// raised instead of entering the Moving state.
			if (m_hackCurrentFireUp >= m_propVisual.m_fireUpTime)
			{
				transform.rotation = Quaternion.AngleAxis(m_hackFireUpDest.transform.rotation.eulerAngles.y, Vector3.up);
				m_hackCurrentFireMove = 0;
				m_hackFireUpStart = transform.position;

				StartCoroutine(ReattachCamera());

				ResetPhysics();
				if (Game.Instance.MigrateQueued)
					PhotonNetwork.RaiseEvent(61, null, true, RaiseEventOptions.Default);
				else
					m_networkShopAction = KinematicState.Moving;
			}
		}
		else
		{
			transform.position = Vector3.Lerp(m_hackFireUpStart, new Vector3(m_hackFireUpDest.transform.position.x, m_propVisual.m_fireUpDistance, m_hackFireUpDest.transform.position.z),
				m_propVisual.m_fireMovementCurve.Evaluate(m_hackCurrentFireMove / 1.0f));
			m_hackCurrentFireMove += Time.deltaTime;
			Game.Instance.Camera.SetOverrideY(Mathf.Lerp(m_startY, m_endY, m_hackCurrentFireMove / 1.0f));
			// After one second, the car is handed back to physics and given a downward velocity
			// change. The landing effect is queued, and the car scales back to size as it drops.
			if (m_hackCurrentFireMove >= 1.0f)
			{
				m_rigidBody.isKinematic = false;
				m_kinematicTracking = false;
				m_rigidBody.AddRelativeForce(Vector3.down * m_propVisual.m_shopFallForce, ForceMode.VelocityChange);
				m_networkShopAction = KinematicState.Falling;
				
				SetPlayEffectOnLand(m_propEffects.m_shopLandEffect);

				StartCoroutine(ScaleCarBackUp());
			}
		}
	}

	IEnumerator ReattachCamera()
	{
		yield return new WaitForSeconds(Car.LocalPlayerCar.PropVisual.m_shopFireReattachCameraTime);
		Game.Instance.Camera.SetOverrideTarget(Game.Instance.Camera.gameObject);
	}

	/// <summary>
	/// Scales the car by its height for at most one second, stopping early once m_playEffectOnLand
	/// becomes null.
	/// </summary>
	IEnumerator ScaleCarBackUp()
	{
		float totalTime = 0.0f;
		while (totalTime < 1.0f && m_playEffectOnLand != null)
		{
			SetScale(Vector3.one * m_propVisual.m_heightToShadowCurve.Evaluate(transform.position.y / m_propVisual.m_fireUpDistance));
			totalTime += Time.deltaTime;
			yield return null;
		}
	}


	public void KeepDrivingIntoShop()
	{
		InputEnabled = false;
		if (IsBraking)
			StopBraking();
		EnableEngine();
	}

	/// <summary>
	/// Input stops at once, but the car is snapped into the shop pose only after 0.4 seconds. The
	/// tutorial scene reports to the tutorial messages instead of raising the network event.
	/// </summary>
	public void EnterShop(Vector3 position, Quaternion rotation)
	{
		m_isInShop = true;
		InputEnabled = false;
		m_postTouchTurning = false;
		m_networkShopAction = KinematicState.Waiting;		
		StopBoosting();
		StartCoroutine(LockToShop(0.4f, position, rotation));
		if (SceneManagerHelper.ActiveSceneName != "tutorial")
			PhotonNetwork.RaiseEvent(66, true, true, RaiseEventOptions.Default);
		else
			Game.Instance.m_tutorialMessagesManager.RespondToShopEnter();
	}

	public IEnumerator LockToShop(float time, Vector3 position, Quaternion rotation)
	{
		yield return new WaitForSeconds(time);
		m_rigidBody.isKinematic = true;
		transform.position = position;
		transform.rotation = rotation;
		// Hides the local player car's chassis and shrinks its weapon to zero scale, whichever car
		// this is.
		LocalPlayerCar.GetChassis().gameObject.SetActive(false);
		if (LocalPlayerCar.m_currentWeapon != null)
			LocalPlayerCar.m_currentWeapon.transform.localScale = Vector3.zero;
		ResetPhysics();
	}

	/// <summary>
	/// In the tutorial, only the local car reports the exit to the tutorial messages.
	/// </summary>
	public void ExitShop()
	{
		m_isInShop = false;
		if (SceneManagerHelper.ActiveSceneName != "tutorial")
			PhotonNetwork.RaiseEvent(66, false, true, RaiseEventOptions.Default);
		else if (this == Car.LocalPlayerCar)
			Game.Instance.m_tutorialMessagesManager.RespondToShopExit();
	}

	/// <summary>
	/// Records the time an attacker last hit this car. The dictionary gives lookups by view ID, and
	/// the list is re-sorted so the most recent attacker comes first and the oldest last.
	/// </summary>
	public void AddAttackerForPOI(Car c)
	{
		if (m_POIItemsHash.ContainsKey(c.NetworkViewID))
		{
			m_POIItemsHash[c.NetworkViewID].timeLastShot = Time.realtimeSinceStartup;
		}
		else
		{
			POIItem item = new POIItem();
			item.timeLastShot = Time.realtimeSinceStartup;
			item.viewID = c.NetworkViewID;
			m_POIItems.Add(item);
			m_POIItemsHash.Add(c.NetworkViewID, item);
		}
		m_POIItems = m_POIItems.OrderByDescending(x => x.timeLastShot).ToList();
	}

	void UpdatePOI()
	{
		if (Game.Instance == null || Game.Instance.Camera == null)
			return;
		

		// Only leading entries are checked for missing cars, so the loop stops at the first
		// attacker still present.
		while (m_POIItems.Count > 0 && GetByViewID(m_POIItems[0].viewID) == null)
		{
			m_POIItemsHash.Remove(m_POIItems[0].viewID);
			m_POIItems.RemoveAt(0);
		}

		// Trims attackers whose last hit was more than 4 seconds ago. Because the list is newest
		// first, stale entries collect at the end.
		while (m_POIItems.Count > 0 && Mathf.Abs(Time.realtimeSinceStartup - m_POIItems[m_POIItems.Count - 1].timeLastShot) > 4f)
		{
			m_POIItemsHash.Remove(m_POIItems[m_POIItems.Count - 1].viewID);
			m_POIItems.RemoveAt(m_POIItems.Count - 1);
		}

		// When the live point of interest has been trimmed, its CameraPOI is removed from the
		// camera and destroyed, if that car still exists.
		if (m_livePOIItem != null && !m_POIItemsHash.ContainsKey(m_livePOIItem.viewID))
		{
			if (GetByViewID(m_livePOIItem.viewID) != null)
			{
				Game.Instance.Camera.RemovePOI(GetByViewID(m_livePOIItem.viewID).GetComponent<CameraPOI>());
				Destroy(GetByViewID(m_livePOIItem.viewID).GetComponent<CameraPOI>());
			}
			m_livePOIItem = null;
		}

		// A new point of interest is attached to the most recent attacker only when the camera has
		// none enabled.
		if (m_livePOIItem == null && m_POIItems.Count > 0 && !Game.Instance.Camera.POIEnabled)
		{
			CameraPOI poi = GetByViewID(m_POIItems[0].viewID).gameObject.AddComponent<CameraPOI>();
			Game.Instance.Camera.AddPOI(poi);
			m_livePOIItem = m_POIItems[0];
		}
	}

	/// <summary>
	/// Rebuilds the perk list from IDs and relies on m_perkSlots already built by SetPerkSlots.
	/// Unknown IDs are skipped. Where several perks set steering or speed, the last one in the list
	/// wins.
	/// </summary>
	void SetPerks(List<string> perks)
	{
		m_perks = new List<PerkDefinition>();
		if (Bootstrap.Instance != null)
		{
			if (this == Car.LocalPlayerCar && Game.Instance != null && SceneManagerHelper.ActiveSceneName == "game")
				Game.Instance.BoostButtonEnabled = true;
			foreach (string id in perks)
			{
				PerkDefinition perk = Bootstrap.Instance.InventoryManager.GetPerk(id);
				if (perk != null)
				{
					m_perks.Add(perk);
					int slot = FindFirstFreePerkSlot(perk.m_category);
					if (slot == -1)
					{
						Debug.LogError("You somehow have a perk mismatch - probably old data.  Tell Dana.");
					}
					else
					{
						m_perkSlots[slot].m_perk = perk;
					}
  					if (perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.DrivingStyle)
						m_propSteering = perk.m_perkItems[0].m_propSteering;
					// Every perk item that carries speed properties replaces m_propSpeed, so the
					// last such item wins.
					for (int x = 0; x < perk.m_perkItems.Count; x++)
					{
						if (perk.m_perkItems[x].m_propSpeed != null)
							m_propSpeed = perk.m_perkItems[x].m_propSpeed;
					}

					if (this == Car.LocalPlayerCar && perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.StartWith)
					{
						if (perk.m_perkItems[0].m_field == "ShopCompass" && Game.Instance != null)
							Game.Instance.EnableShopCompass();
						if (perk.m_perkItems[0].m_field == "ShowGems" && SmashableMaster.Instance != null)
							SmashableMaster.Instance.SetGemBeacon(true);
					}
					if (this == Car.LocalPlayerCar && perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.BoostAmmo)
						RefillBoostAmmo(false);

					// The auto-deploy shield fires here only if the spawn message has already
					// arrived.
					if (this == Car.LocalPlayerCar && perk.m_perkItems.Count > 0 && perk.m_perkItems[0].m_applyTo == PerkDefinition.PerkItem.ApplyTo.Shield && perk.m_perkItems[0].m_field == "AutoDeploy")
					{
						if (Game.Instance != null && Game.Instance.GotSpawnMessage)
							LocalPlayerCar.DeployShield(30f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Needs an item with exactly this field and target. The default empty field matches only items
	/// whose field is empty, and the item's weapon check is ignored.
	/// </summary>
	public bool HasPerk(PerkDefinition.PerkItem.ApplyTo applyTo, string field = "")
	{
		foreach (PerkDefinition perk in m_perks)
		{
			// Perks marked ServerOnly are the server's alone; all the perk queries skip them.
			if (perk.m_serverClient == PerkDefinition.ServerClient.ServerOnly)
				continue;
			foreach (PerkDefinition.PerkItem item in perk.m_perkItems)
			{
				if (item.m_field == field && item.m_applyTo == applyTo)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Like the other overload, but the item's weapon check must also match exactly.
	/// </summary>
	public bool HasPerk(PerkDefinition.PerkItem.ApplyTo applyTo, string field, string weaponCheck)
	{
		foreach (PerkDefinition perk in m_perks)
		{
			if (perk.m_serverClient == PerkDefinition.ServerClient.ServerOnly)
				continue;
			foreach (PerkDefinition.PerkItem item in perk.m_perkItems)
			{
				if (item.m_field == field && item.m_applyTo == applyTo && item.m_weaponCheck == weaponCheck)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Each matching item adds and then multiplies, in list order. Example: base 10 with add 2 and
	/// multiply 1.5 gives 18. With no match, the input comes back unchanged.
	/// </summary>
	public float GetPerkFloatValue(float val, PerkDefinition.PerkItem.ApplyTo applyTo, string field = "", string weaponID = "")
	{
		foreach (PerkDefinition perk in m_perks)
		{
			if (perk.m_serverClient == PerkDefinition.ServerClient.ServerOnly)
				continue;
			foreach (PerkDefinition.PerkItem item in perk.m_perkItems)
			{
				if (item.m_field == field && weaponID == item.m_weaponCheck && item.m_applyTo == applyTo)
				{
					val += item.m_addValue;
					val *= item.m_multiplyValue;
				}
			}
		}
		return val;
	}

	/// <summary>
	/// Same folding as the float version, but truncated to an int at each step. For example, 10
	/// multiplied by 1.25 gives 12.
	/// </summary>
	public int GetPerkIntValue(int val, PerkDefinition.PerkItem.ApplyTo applyTo, string field, string weaponID = "")
	{
		foreach (PerkDefinition perk in m_perks)
		{
			if (perk.m_serverClient == PerkDefinition.ServerClient.ServerOnly)
				continue;
			foreach (PerkDefinition.PerkItem item in perk.m_perkItems)
			{
				if (item.m_field == field && weaponID == item.m_weaponCheck && item.m_applyTo == applyTo)
				{
					val += (int)item.m_addValue;
					val = (int)(val * item.m_multiplyValue);
				}
			}
		}
		return val;
	}

	/// <summary>
	/// Creates one slot per character: B, A, G and S set the category. Any other character still
	/// adds a slot but leaves its category at the default.
	/// </summary>
	public void SetPerkSlots(string perkSlots)
	{
		m_perkSlots = new List<PerkSlot>();
		int cur = 0;
		foreach (char c in perkSlots)
		{
			m_perkSlots.Add(new PerkSlot());
			switch (c)
			{
				case 'B':
					m_perkSlots[cur].m_category = PerkDefinition.Category.Bonus;
					break;
				case 'A':
					m_perkSlots[cur].m_category = PerkDefinition.Category.Attack;
					break;
				case 'G':
					m_perkSlots[cur].m_category = PerkDefinition.Category.General;
					break;
				case 'S':
					m_perkSlots[cur].m_category = PerkDefinition.Category.Style;
					break;
			}
			cur++;
		}
	}

	/// <summary>
	/// Returns the index of the first empty slot of this category, or -1 when every such slot is
	/// taken or none exists.
	/// </summary>
	public int FindFirstFreePerkSlot(PerkDefinition.Category category)
	{
		for (int x = 0; x < m_perkSlots.Count; x++)
		{
			if (m_perkSlots[x].m_category == category && m_perkSlots[x].m_perk == null)
				return x;
		}
		return -1;
	}

	/// <summary>
	/// Counts slots from the car definition's slot string rather than from m_perkSlots. A missing
	/// definition gives 0.
	/// </summary>
	public int PerkSlotOfType(PerkDefinition.Category category)
	{
		if (m_carDefinition == null)
			return 0;
		switch (category)
		{
			case PerkDefinition.Category.Bonus:
				return m_carDefinition.m_perkSlots.Count(x => x == 'B');
			case PerkDefinition.Category.Attack:
				return m_carDefinition.m_perkSlots.Count(x => x == 'A');
			case PerkDefinition.Category.General:
				return m_carDefinition.m_perkSlots.Count(x => x == 'G');
			case PerkDefinition.Category.Style:
				return m_carDefinition.m_perkSlots.Count(x => x == 'S');
		}
		return 0;
	}

	public List<PerkDefinition> Perks
	{
		get
		{
			return m_perks;
		}
	}

	public List<PerkSlot> PerkSlots
	{
		get
		{
			return m_perkSlots;
		}
	}

	/// <summary>
	/// True when either rear wheel touches the ground, and false if either rear wheel is missing.
	/// </summary>
	public bool RearWheelsOnGround
	{
		get
		{
			if (GetWheel(CarWheel.Index.BackLeft) == null || GetWheel(CarWheel.Index.BackRight) == null)
				return false;
			return GetWheel(CarWheel.Index.BackLeft).IsOnGround || GetWheel(CarWheel.Index.BackRight).IsOnGround;
		}
	}

	public float TimeInAir
	{
		get { return m_timeInAir; }
	}
}
