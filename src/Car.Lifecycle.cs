/*
 * Runs a car's lifecycle from spawn to removal: Start registers it in the shared static car lists
 * and reads input settings, and OnDestroy removes it from every registry it may have joined.
 * Update does nothing more until the synced definition and meshes are ready. It then applies
 * paint, creates pending network upgrades and sends local cars through input or AI into physics.
 * FixedUpdate handles wheel collision, jumps and points for local cars, network smoothing for
 * remote ones, and damage wobble with suspension. The death path runs KillWhenHit, which records
 * the killer, then SafetyKill, then the DelayedKill coroutine, which calls Kill and awards score.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using UnityEngine;
using Constant = CrashyTownConstants;
using System.Collections.Generic;
using CrashyTownServerData;

public partial class Car : MonoBehaviour
{
    /// <summary>
    /// Tries the live car for this view ID first. If that car is missing or has no definition yet,
    /// it falls back to the view-to-actor mapping and that actor's synced definition. Returns null
    /// when neither source knows the view ID.
    /// </summary>
    public static CarInstanceDefinition GetDefinition(int viewID)
    {
        Car car = GetByViewID(viewID);

        if (car != null && car.m_carDefinition != null)
        {
            return car.m_carDefinition;
        }

        if (m_carViewToActorMapping.ContainsKey(viewID))
        {
            return GetDefinitionSync(m_carViewToActorMapping[viewID]);
        }

        return null;
    }

    public bool IsLive
    {
        // False until a definition has been assigned, which Update does once loading is done.
        get { return m_carDefinition != null && m_carDefinition.m_live; }
    }

    public int Team
    {
        get
        {
            if (m_carDefinition != null)
            {
                return m_carDefinition.m_team;
            }
            // Fallback team used while m_carDefinition is still unset, for example before Update
            // has picked a definition.
            return 3;
        }
            
    }
    
    public int ShopExitIndex
    {
        get { return m_shopExitIndex; }
        set { m_shopExitIndex = value; }
    }
    
    /// <summary>
    /// Index layout of spawnParams: 1 to 3 are the position, 4 is yaw in degrees about world up,
    /// and 6 is the score. Indices 0 and 5 are not read here. The casts unbox, so each element must
    /// be a boxed float or int of exactly that type, or an InvalidCastException is thrown.
    /// </summary>
    public void FinishedSpawn(object[] spawnParams)
    {
        Bootstrap.Instance.AdManager.GameTimeStart();

        Game.Instance.Camera.enabled = true;
        gameObject.transform.position = new Vector3((float)spawnParams[1], (float)spawnParams[2], (float)spawnParams[3]);
        gameObject.transform.rotation = Quaternion.AngleAxis((float)spawnParams[4], Vector3.up);
        SetScoreRemote((int)spawnParams[6]);

        Game.Instance.HideMigrateSpinner();
        // The camera snaps only after the new position and rotation are set, so it jumps straight
        // to the spawn point.
        Game.Instance.Camera.SnapCameraImmediate();
    }

    /// <summary>
    /// Picks a uniformly random local AI car in two passes. The first pass counts the candidates.
    /// The second walks the same list, counting chosenAI down to zero. Example: three local AI cars
    /// give Range(0, 3), which yields 0, 1 or 2 because the integer maximum is exclusive, and 2
    /// returns the third match. With no AI, Range(0, 0) returns 0, the second loop matches nothing,
    /// and the result is null.
    /// </summary>
    public static Car RandomAI()
    {
        int totalAI = 0;
        foreach (Car car in m_allCarsList)
        {
            if (car.IsAI && car.IsLocal)
            {
                totalAI++;
            }
        }

        int chosenAI = UnityEngine.Random.Range(0, totalAI);
        foreach (Car car in m_allCarsList)
        {
            if (car.IsAI && car.IsLocal)
            {
                if (chosenAI == 0)
                {
                    return car;
                }

                chosenAI--;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Every car except this one counts as an opponent.
    /// </summary>
    public bool IsOpponent(Car other)
    {
        if (this == other)
        {
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Returns false for every car, so the IsFriend checks in FindClosestOtherTeam never skip a
    /// car.
    /// </summary>
    public bool IsFriend(Car other)
    {
        return false;
    }

    /// <summary>
    /// Scans the networked cars by view ID, then the local cars list. Both scans skip null, self,
    /// inactive and dead cars. Only the networked scan also skips cars in a shop state and
    /// ROI-disabled cars. Returns the nearest car within maxDistance, inclusive, or null if none
    /// qualifies.
    /// </summary>
    public Car FindClosestOtherTeam(float maxDistance)
    {
        float closestDist = float.MaxValue;

        Car closestCar = null;

        foreach (KeyValuePair<int, Car> pair in m_networkViewCars)
        {
            if (pair.Value == null)
            {
                continue;
            }

            if (pair.Value == this)
            {
                continue;
            }

            if (pair.Value.gameObject.activeSelf == false)
            {
                continue;
            }

            if (IsFriend(pair.Value))
            {
                continue;
            }

            if (pair.Value.NetworkShopState != KinematicState.None)
            {
                continue;
            }

            if (pair.Value.IsDead)
            {
                continue;
            }
            
            // ROI check. ROI'd cars will be the maximum distance away, so instead of doing the distance check, we can just
            // skip the car
            if (pair.Value.IsDisabledForROI)
            {
                continue;
            }

            float distance = Vector3.Distance(pair.Value.transform.position, transform.position);

            // The strict less-than keeps the first car found at a tied distance, so a car present
            // in both collections cannot replace itself. Example: cars at 8 and 12 with
            // maxDistance 10 return the car at 8.
            if ((distance <= maxDistance) && (distance < closestDist))
            {
                closestDist = distance;
                closestCar = pair.Value;
            }
        }

        foreach (Car car in m_localCars)
        {
            if (car == null)
            {
                continue;
            }

            if (IsFriend(car))
            {
                continue;
            }

            if (car == this)
            {
                continue;
            }

            if (car.gameObject.activeSelf == false)
            {
                continue;
            }
            
            if (car.IsDead)
            {
                continue;
            }

            float distance = Vector3.Distance(car.transform.position, transform.position);

            if ((distance <= maxDistance) && (distance < closestDist))
            {
                closestDist = distance;
                closestCar = car;
            }
        }

        return closestCar;
    }

    public void SetHealing(bool val)
    {
        m_healing = val;
    }

    /// <summary>
    /// A car spinning with angular velocity magnitude above 5 is not idle, however slow its linear
    /// speed. Otherwise it needs physics on and m_velocity below 0.1.
    /// </summary>
    public bool IsIdling
    {
        get
        {
            if (AngularVelocity.magnitude > 5.0f)
            {
                return false;
            }

            return m_physicsOn && m_velocity < 0.1f;
        }
    }
    
    /// <summary>
    /// One-time setup when the component first runs. The standard parts load starts only when there
    /// is neither a result nor a pending request, so no second request is issued while one is in
    /// flight.
    /// </summary>
    void Start()
    {
        if ( transform.FindChild("(design helper)") != null )
        {
            Destroy(transform.FindChild("(design helper)").gameObject);
        }

        if (m_carStandardParts == null && m_carStandardPartsRequest == null)
        {
            LoadStandardParts();
        }

        // Pairs with the Remove in OnDestroy. RandomAI, Kill and AllCars all read this shared
        // list.
        m_allCarsList.Add(this);

        // Current and desired health both start full, so no health change is pending and
        // UpdateDamageVisual shows an undamaged car.
        m_networkCurrentHealth = m_networkDesiredHealth = (int)HealthValue.Full;

        UpdateDamageVisual();

        m_tokenChanceIn = m_propCurrency.m_startTokenChance;

        // Mathf.Sign returns 1 for zero, so each sign is exactly plus or minus 1. The roll and
        // pitch wobble directions are chosen independently.
        m_wobbleRollSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
        m_wobblePitchSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));

        // Creates one CarWheel for each index from First up to, but not including, Max. GetWheel
        // and the per-frame wheel loops depend on these entries.
        for (CarWheel.Index iter = CarWheel.Index.First; iter < CarWheel.Index.Max; ++iter)
        {
            m_wheels[(int)iter] = new CarWheel(iter, this);
        }

        // This only logs the error. Start continues, and a missing property fails later where it
        // is used.
        if (m_propBraking == null || m_propSteering == null || m_propSpeed == null || m_propSuspensionLowered == null || m_propSuspensionNormal == null || m_propSuspensionRaised == null || m_propCollision == null
           || m_propEffects == null || m_propVisual == null || m_propAI == null || m_propCurrency == null || m_propWeapons == null || m_bullbar == null)
        {
            Debug.LogError("Car has a missing property! Something's gone wrong with the prefab!");
        }

        m_boostAmmo = PropWeapons.m_boostStartingAmmo;

        m_rigidBody = GetComponent<Rigidbody>();

        if ( m_rigidBody == null )
        {
            Debug.LogError("Cannot find RigidBody on this car!");
        }

        m_rollSpring.Reset();
        m_pitchSpring.Reset();
        m_bobSpring.Reset();

        // Defaults when no preference is stored: swipe control on, no inversion (0 maps to 1.0 and
        // any other value to -1.0), and sensitivity 1.0.
        m_inputSwipeControl = (PlayerPrefs.GetInt("InputControlType", 1) == 1);
        m_inputInversion = PlayerPrefs.GetInt("InputInversion", 0) == 0 ? 1.0f : -1.0f;
        m_carInputSensitivity = PlayerPrefs.GetFloat("InputSensitivity", 1.0f);

        // Swipe brake and swipe boost are only ever enabled when swipe control itself is enabled.
        m_inputSwipeBrake = (PlayerPrefs.GetInt("InputSwipeBrake", 1) == 1) && m_inputSwipeControl;
        m_inputSwipeBoost = (PlayerPrefs.GetInt("InputSwipeBoost", 1) == 1) && m_inputSwipeControl;
        
        m_allowHorns = (PlayerPrefs.GetInt("AllowHorns", 1) == 1);
    }
    
    /// <summary>
    /// Restores full health and clears the pending killer. The value -1 means no explode source,
    /// which KillWhenHit and SafetyKill check.
    /// </summary>
    public void ResetHealth()
    {
        m_networkDesiredHealth = m_networkCurrentHealth = (int)HealthValue.Full;
        m_explodeSource = -1;

        Debug.Log("Reset health");

        if (m_wheelSparks != null)
        {
            Destroy(m_wheelSparks.gameObject);
            m_wheelSparks = null;
        }
    }
    
    /// <summary>
    /// Kill and JustExplodeLocal deactivate the game object, so audio also stops on death through
    /// this callback.
    /// </summary>
    void OnDisable()
    {
        StopAudio();
    }

    /// <summary>
    /// Removes the car from every static registry, guarded by ContainsKey or Contains so a car that
    /// never joined one is skipped. Actor-keyed maps are cleared only for non-AI cars.
    /// </summary>
    void OnDestroy()
    {
        m_allCarsList.Remove(this);

        if (Game.Instance != null && Game.Instance.UINearbyPlayers != null)
        {
            Game.Instance.UINearbyPlayers.RemoveCar(this);
        }

        if (m_isAI == false)
        {
            if (m_networkActorID != -1 && m_networkActorCars.ContainsKey(m_networkActorID))
            {
                m_networkActorCars.Remove(m_networkActorID);
            }

            if (m_networkActorDefinitions.ContainsKey(m_networkActorID))
            {
                m_networkActorDefinitions.Remove(m_networkActorID);
            }
        }
        
        if (IsNetworked && m_carViewToActorMapping.ContainsKey(NetworkViewID))
        {
            m_carViewToActorMapping.Remove(NetworkViewID);
        }

        if (m_networkViewID != -1 && m_networkViewCars.ContainsKey(m_networkViewID))
        {
            m_networkViewCars.Remove(m_networkViewID);
        }
        
        if (LocalPlayerCar != null)
        {
            // Each car drops this car as an enemy bound in Kill. Here only the local player's car
            // needs updating.
            LocalPlayerCar.RemoveEnemyBound(this);
        }
        
        DestroyShield();

        if (Game.Instance != null && Game.Instance.m_miniMap != null)
        {
            Game.Instance.m_miniMap.FireExplosion(this);
        }
        
        if (m_currentWeapon != null)
        {
            Destroy(m_currentWeapon.gameObject);
        }
        
        if (m_networkDebugTR != null)
        {
            m_networkDebugTR.Close();
            m_networkDebugTR.Dispose();
        }
        
        if (m_localCars.Contains(this))
        {
            m_localCars.Remove(this);
        }

        if (this == m_localPlayerCar)
        {
            m_localPlayerCar = null;
        }

        // SetParent(null, true) keeps each effect's world position while moving it out of the
        // car's hierarchy, so the effects are not destroyed with the car.
        foreach (Transform effect in m_registeredHitEffects)
        {
            if (effect != null)
            {
                effect.SetParent(null, true);
            }
        }

        if (m_meshColliderConcave != null)
        {
            Destroy(m_meshColliderConcave);
        }

        StopAudio();
    }
    
    public bool ForDeathScene
    {
        get { return m_forDeathScene; }
        set { m_forDeathScene = value; }
    }

    /// <summary>
    /// Returns the shared registry itself, not a copy, so changes made by callers alter the live
    /// list.
    /// </summary>
    public List<Car> AllCars
    {
        get { return m_allCarsList; }
    }
    
    public bool ForUI 
    {
        get { return m_forUI; }
        set { m_forUI = value; }
    }

    public bool ForMaskedUIList
    {
        get { return m_forMaskedUIList; }
        set { m_forMaskedUIList = value; }
    }


    // Getters

    /// <summary>
    /// Returns the transform that is the parent of the visual components of the car.
    /// </summary>
    public Transform GetChassis()
    {
        return m_chassisNode;
    }

	/// <summary>
	/// Returns the transform of a wheel from a list of standard wheel identifiers.
	/// </summary>
	public CarWheel GetWheel(CarWheel.Index index)
    {
        return m_wheels[(int)index];
    }

    public bool IsLocal
    {
        get { return m_isLocal; }
    }

    public bool HaveLineOfSight(Car other)
    {
        return true;
    }
    
    /// <summary>
    /// Gives the unit direction from this car to the source in the car's local space, with x
    /// negated. Example: a source directly on the car's local +x side gives (-1, 0, 0). If the
    /// positions coincide, Unity's normalized returns the zero vector.
    /// </summary>
    public Vector3 HitDirectionVectorFrom(Car source)
    {
        Vector3 direction = transform.InverseTransformDirection((source.transform.position - transform.position).normalized);

        direction.x = -direction.x;

        return direction;
    }
    
    /// <summary>
    /// Uses the opposite direction to the From variant. Example: a target on the car's local +x
    /// side gives (1, 0, 0).
    /// </summary>
    public Vector3 HitDirectionVectorTo(Car target)
    {
        Vector3 direction = transform.InverseTransformDirection((transform.position - target.transform.position).normalized);

        direction.x = -direction.x;

        return direction;
    }
    
    public Vector3 HitDirectionVectorFrom(Vector3 source)
    {
        Vector3 direction = transform.InverseTransformDirection((source - transform.position).normalized);

        direction.x = -direction.x;

        return direction;
    }
    
    public Vector3 HitDirectionVectorTo(Vector3 target)
    {
        Vector3 direction = transform.InverseTransformDirection((transform.position - target).normalized);

        direction.x = -direction.x;

        return direction;
    }
    
    /// <summary>
    /// Each registered transform must carry SelfReturnToPool, or GetComponent returns null and the
    /// call throws. The car reference is cleared before the return to the pool, and the list is
    /// emptied afterwards.
    /// </summary>
    public void ResetHitEffects()
    {
        foreach (Transform registeredHitEffect in m_registeredHitEffects)
        {
            registeredHitEffect.GetComponent<SelfReturnToPool>().m_car = null;
            registeredHitEffect.GetComponent<SelfReturnToPool>().ReturnToPool();
        }

        m_registeredHitEffects.Clear();
    }
    
    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;

        // Scale the weapon as well
        if (m_currentWeapon != null)
        {
            m_currentWeapon.transform.localScale = scale;
        }
    }
    
    /// <summary>
    /// Freezes the car for a cinematic. Particles pause and animators stop. The trail lifetime
    /// becomes huge so the existing trail stays visible. The rigidbody turns kinematic, networking
    /// switches off, any boost ends by zeroing its timer, and all motion values are zeroed. None of
    /// this is undone here.
    /// </summary>
    public void PauseForCinematic()
    {
        m_inputEnabled = false;

        // Pause any particles
        foreach (ParticleSystem particleSystem in transform.GetComponentsInChildren<ParticleSystem>()) 
        {
            particleSystem.Pause();
        }
        
        // Pause any animations
        foreach (Animator animator in transform.GetComponentsInChildren<Animator>()) 
        {
            animator.enabled = false;
        }

        // prevent trail from fading
        foreach (TrailRenderer trail in transform.GetComponentsInChildren<TrailRenderer>())
        {
            trail.time = 1000000.0f;
        }
        
        m_rigidBody.isKinematic = true;

        m_isNetworked = false;

        if (IsBoosting)
        {
            m_boostTimer = 0.0f;
        }

        m_isAccelerating = false;

        m_velocity = m_currentTurnRate = m_velocityOverrideFactor = 0.0f;

        m_cinematic = true;
    }

    void Update()
    {
        // m_timeAlive counts seconds since the component began updating.
        m_timeAlive += Time.deltaTime;

        if (this == LocalPlayerCar)
        {
            UpdatePOI();
        }

        if (m_currentWeapon != null)
        {
            if (IsDisabledForROI)
            {
                // An ROI-disabled car's weapon is parked far away at 10000 on each axis instead of
                // following the weapon node.
                m_currentWeapon.transform.position = new Vector3(10000, 10000, 10000);
            }
            else if (m_weaponNode != null)
            {
                m_currentWeapon.transform.position = m_weaponNode.transform.position;
                m_currentWeapon.transform.rotation = m_weaponNode.transform.rotation;
            }
        }
        
        // Visual updates
        if (m_bodyLoaded)
        {
            if(m_crownInstance == null)
            {
                // The crown is created once, after the body has loaded, under the weapon node. It
                // is shown only while the car is first on the leaderboard.
                m_crownInstance = UnityEngine.Object.Instantiate(m_crown, m_weaponNode, false);
            }
            m_crownInstance.gameObject.SetActive(LeaderboardPosition == 1);
    
            UpdateMaterials();
            UpdateMonsterStatus();
        }

        if (m_bodyLoaded && m_shieldInstance != null)
        {
            m_shieldInstance.transform.position = m_weaponNode.transform.position + m_shieldPrefab.transform.position;
            m_shieldInstance.transform.rotation = m_weaponNode.transform.rotation;

            if(IsMyCar)
            {
                // The owner's shield is shrunk to zero scale whenever the car is in any shop
                // state.
                m_shieldInstance.transform.localScale = (NetworkShopState == KinematicState.None ? Vector3.one : Vector3.zero);
            }
        }

        // Expire the shield
        if (MathExtensions.TimerTowardsZeroLazy (ref m_shieldTimer))
        {
            DestroyShield();
        }

        // check for sink
        if (transform.position.y < -2.8f && !m_hasSunk && !ForUI)
        {
            m_hasSunk = true;
            CreateSinkObject();
        }
        
        if (!m_isInShop && Tokens < m_propCurrency.m_maxTokens)
        {
            // The token chance decays by m_tokenTimeDown per second and never drops below
            // m_tokenMinChance. Example: chance 0.5, time-down 0.1 and deltaTime 0.02 give 0.498.
            m_tokenChanceIn = Mathf.Max(m_propCurrency.m_tokenMinChance, m_tokenChanceIn - m_propCurrency.m_tokenTimeDown * Time.deltaTime);
        }

        // Remote networked player car
        if (m_isAI == false && m_isLocal == false && m_isNetworked)
        {
            if (HaveDefinitionSync(m_networkActorID))
            {
                if(m_bodyLoadRequest == null && m_bodyLoaded == false)
                {
                    UpdateFromGarageInfo(GetDefinitionSync(m_networkActorID));
                    return;
                }
            }
            else
            {
                // Keep out of this function until the definition is loaded
                return;
            }
        }
        
        // Everything below waits for the meshes to finish loading.
        if (CheckMeshesLoading() == false)
        {
            return;
        }

        UpdateCachedUpgrades();

        if (Weapon != null && !Weapon.IsSetup) {
            Weapon.SetupPostLoad();
        }

        // Check our active upgrade component list only to see if any of them are loading stuff
        CheckComponentLoading();
        
        // Runs every frame while m_appliedPaint is false. Definition priority is the AI definition
        // first, then the inventory's current car for a local car without one, then the actor's
        // synced definition. Paint is applied only once a definition is found.
        if (m_appliedPaint == false)
        {
            if (m_AIInstanceDefinition != null)
            {
                m_carDefinition = m_AIInstanceDefinition;
            }
            else if(m_isLocal && m_carDefinition == null)
            {
                m_carDefinition = Bootstrap.Instance.InventoryManager.CurrentCar;
            }
            else if (HaveDefinitionSync(m_networkActorID))
            {
                m_carDefinition = GetDefinitionSync(m_networkActorID);
            }

            if (m_carDefinition != null)
            {
                ApplyPaintAndDecal();
            }
        }

        if (!IsDisabledForROI)
        {
            foreach (CarWheel wheel in m_wheels)
            {
                wheel.UpdateCollisionVisual(SuspensionSettings.m_gutterHeight);
            }
        }

        // Update upgrades to create
        if(m_upgradeWaitInstatiateNetwork > 0)
        {
            --m_upgradeWaitInstatiateNetwork;
        }
        else if ( m_upgradesToCreate != 0)
        {
            for (int i = 0; i < (int)CarUpgrade.Category.NUM_CATEGORIES; ++i)
            {
                if ((m_upgradesToCreate & (3 << i * 2)) != 0)
                {
                    AddNetworkUpgrade(i, ((m_upgradesToCreate >> i * 2) & 3), false);
                }
            }

            for (int i = 0; i < (int)CarUpgrade.Category.NUM_CATEGORIES - 1; ++i)
            {
                if ((m_upgradesToCreate & (3 << (i * 2 + 16))) != 0)
                {
                    AddNetworkUpgrade(i, ((m_upgradesToCreate >> (i * 2 + 16)) & 3), true);
                }
            }

            m_upgradesToCreate = 0;
        }

        UpdateAudio();
        
        // Dead cars still update audio but skip upgrades, input, AI and physics.
        if (m_dead)
        {
            return;
        }

        UpdateUpgradePFX();
        
        TickDownUpgrades();
        // Live updates
        if (m_isLocal && !m_isInShop)
        {

            UpdateBoostTimer();
            
            if (m_kinematicTracking)
            {
                UpdateKinematicTrack();
            }
            else
            {
                if (m_isAI == false)
                {
                    if (m_inputEnabled)
                    {
                        ReadLocalInput();
                        if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
                        {
                            Brake();
                        }
                    }
                }
                else
                {
                    DoAI();
                }
                
                // can sometimes be null when directly starting scene
                if (Game.Instance != null)
                {
                    // Only check/update the internal road correction angle if ((not AI) or (AI but without nearby objects))
                    if (m_isAI == false || (AIDetectedSomething == false && m_AIHelpers.Count == 0))
                    {
                        // Compute amount to correct car yaw towards road
                        m_roadCorrection = Game.Instance.RoadManager.GetCorrectionAngle(transform.position, transform.rotation.eulerAngles.y,
                                                                                        PropSteering.m_correctionMaxDistance, PropSteering.m_correctionMaxAngle);
                    }
                }

                // Now compute the physics
                UpdatePhysics();
            }
        }
        // Remote cars in the death scene still get their vertical velocity updated. Local cars in
        // a shop run physics without input or AI.
        if (m_isLocal == false && ForDeathScene)
        {
            UpdateYChangeVelocity();
        }
        if (m_isLocal && m_isInShop)
        {
            UpdatePhysics();
        }
        
        // Writes one CSV row per frame with position x, y, z, Euler angles x, y, z and Time.time,
        // each to four decimals. It flushes after every row.
        if (m_debugNetworkInfo)
        {
            EnsureNetworkTR();
            m_networkDebugTR.WriteLine(String.Format("{0},{1},{2},{3},{4},{5},{6}", transform.position.x.ToString("F4"), transform.position.y.ToString("F4"), transform.position.z.ToString("F4"), transform.rotation.eulerAngles.x.ToString("F4"), transform.rotation.eulerAngles.y.ToString("F4"), transform.rotation.eulerAngles.z.ToString("F4"), Time.time.ToString("F4")));
            m_networkDebugTR.Flush();
        }

        if (IsDisabledForROI == false)
        {
            UpdateSkids();
            UpdateBrakeLights();
            UpdateAxles();
        }
    }

    /// <summary>
    /// FixedUpdate does nothing until both the chassis and the body have loaded.
    /// </summary>
    void FixedUpdate()
    {
        if (!m_chassisLoaded || !m_bodyLoaded)
        {
            return;
        }

        if (!m_dead)
        {
            if (!IsDisabledForROI)
            {
                // Only local cars run wheel collision. Remote cars get their pose from
                // UpdateNetworkVisual instead.
                if (IsLocal)
                {
                    foreach (CarWheel wheel in m_wheels)
                    {
                        wheel.UpdateCollision(SuspensionSettings.m_gutterHeight);
                    }
                }
            }

            // Apply post-collision modifiers
            if (m_isLocal)
            {
                UpdateJumpPhysics();

                if(IsDead == false)
                {
                    UpdatePointsTick();
                }
            }
            // Remote cars get their physics independently
            else
            {
                UpdateNetworkVisual();
            }

            // update the visual noodlybody
            if (!IsDisabledForROI || ForDeathScene)
            {
                // At zero health, roll and pitch follow sign * sqrt(1 - (d - 1)^2) * amount, where
                // d is m_wobbleDistance. This is a half-circle profile that is meaningful for d
                // from 0 to 2 and peaks at d = 1. Example: d = 0.5 gives sqrt(0.75), about 0.87
                // times the amount.
                if (m_networkCurrentHealth == 0)
                {
                    const float effectPoint = 1.0f;

                    float scale = m_wobbleDistance - effectPoint;

                    m_damageRoll = m_wobbleRollSign * Mathf.Sqrt(1.0f - (scale*scale)) * m_propVisual.m_damageWobbleAmount;
                    m_damagePitch = m_wobblePitchSign * Mathf.Sqrt(1.0f - (scale * scale)) * m_propVisual.m_damageWobbleAmount;
                }
                else
                {
                    m_damageRoll = 0.0f;
                    m_damagePitch = 0.0f;
                }

                // Update suspension after all other collision-related logic
                UpdateSuspension();

                UpdateWheelTurning();
            }
            
            // The wall kick fires only when a collision began in this step and exactly one wall
            // collision was counted. Both values are reset below, so they hold for a single
            // physics step.
            if (m_collisionEnterThisFrame && m_wallCollisions == 1)
            {
                DoWallKickInternal();
            }

            m_collisionEnterThisFrame = false;
            m_wallCollisions = 0;
        }
    }

    public int Health
    {
        get { return m_networkCurrentHealth; }
    }

    public void RepickWobbleSign()
    {
        m_wobbleRollSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
        m_wobblePitchSign = Mathf.Sign(UnityEngine.Random.Range(-1.0f, 1.0f));
    }

	/// <summary>
	/// Kills the car locally without a killer. It marks the car dead, deactivates it, which stops
	/// audio through OnDisable, removes the weapon and can spawn an explosion. For player cars the
	/// definition must already be set, because it receives the nickname before the death camera and
	/// menu start.
	/// </summary>
	public void JustExplodeLocal(bool withExplosion = true)
	{
		IsDead = true;
		gameObject.SetActive(false);
        
	
		if (m_currentWeapon != null)
		{
            m_currentWeapon.DestroyMe();
        }
        
        if (withExplosion)
		{
			Transform explosionTransform = Instantiate(m_propVisual.m_carExplosion, transform.position, transform.rotation, null);

			// Set up the explosion particles
			explosionTransform.GetComponent<CarExplosion>().Explode(VelocityVector, (int)m_propWeapons.m_deathCollectibleLimit.Clamp(m_propWeapons.m_scoreToCollectibleDeath * 0), null, this);

		}
		
		if (!m_isAI)
		{
			// show end scene
			
			m_carDefinition.m_playerName = Bootstrap.Instance.PlayfabManager.Nickname;
			
			Game.Instance.GoToMenuAfterDeath();

			Game.Instance.GoToDeathCam();
		}
	}

    /// <summary>
    /// The splash spawns at a fixed height of -2.54 under the car's x and z, just above the -2.8
    /// threshold that Update checks. The sink object reuses the car's ghost mesh.
    /// </summary>
    public void CreateSinkObject()
    {
        Vector3 splashPos = transform.position;
        splashPos.y = -2.54f;
        
        UnityEngine.Object.Instantiate(m_propVisual.m_carSplash, splashPos, m_propVisual.m_carSplash.rotation, null);

        Transform sinkTransform = Instantiate(m_propVisual.m_carSink, transform.position, transform.rotation, null);
        
        sinkTransform.GetComponent<MeshFilter>().sharedMesh = m_ghostMesh;

        m_propAudio.m_splashDeath.Play (transform);
    }
    
    /// <summary>
    /// Explode receives m_scoreToCollectibleDeath times score, clamped by m_deathCollectibleLimit
    /// and truncated to int. The label is removed only when the explode source is -2, which
    /// DelayedKill sets when the local player is blamed.
    /// </summary>
    public void Kill(int score, Car source)
    {
        IsDead = true;
        
        gameObject.SetActive(false);
        
        // Remove the UI
        if (m_explodeSource == -2)
        {
            Game.Instance.UICarLabels.RemoveLabel(this);
        }

        // Remove the minimap icon
        if (Game.Instance.m_miniMap != null)
        {
            Game.Instance.m_miniMap.FireExplosion(this);
        }

        Transform explosionTransform = Instantiate(m_propVisual.m_carExplosion, transform.position, transform.rotation, null);

        // Set up the explosion particles
        explosionTransform.GetComponent<CarExplosion>().Explode(VelocityVector, (int)m_propWeapons.m_deathCollectibleLimit.Clamp(m_propWeapons.m_scoreToCollectibleDeath * score), source, this);

        if (m_currentWeapon != null)
        {
            m_currentWeapon.DestroyMe();
        }

        foreach (GameObject effectObject in m_damageVisualEffects)
        {
            effectObject.SetActive(false);
        }
        
        // The local player's tokens are lost on death, and the leaderboard token display is
        // cleared to match.
        if (this == LocalPlayerCar)
        {
            m_tokens = 0;
            
            Game.Instance.UILeaderboardManager.ClearTokens();
        }
        
        // Every registered car drops this car as an enemy bound.
        for (int i=0; i<m_allCarsList.Count; ++i)
        {
            m_allCarsList[i].RemoveEnemyBound(this);
        }
    }

    /// <summary>
    /// A killer entry equal to the local player's view ID always becomes the explode source. Any
    /// other entry is taken only while the source is still -1. Example: killers [7, 12] with local
    /// ID 12 end at 12. Killers [12, 7] also end at 12, because 7 neither matches nor finds -1. The
    /// local player's own car schedules SafetyKill four seconds later by name.
    /// </summary>
    public void KillWhenHit(int[] killer, int score, int lbPosition)
    {
        m_markedForDeath = true;
        for (int i = 0; i < killer.Length; ++i)
        {
            if (killer[i] == LocalPlayerCar.NetworkViewID || m_explodeSource == -1)
            {
                m_explodeSource = killer[i];
            }
        }
        m_explodeScore = score;
        m_explodeFirstPlace = (lbPosition == 1);

        if (LocalPlayerCar == this)
            base.Invoke("SafetyKill", 4f);
    }

    /// <summary>
    /// Does nothing if the car is already inactive, that is already killed. Otherwise it starts
    /// DelayedKill at once with the current source, moves that source into m_explodedSource for
    /// GetKillerCar, and resets it to -1 so a second call does nothing.
    /// </summary>
    public void SafetyKill()
    {
        if (!this.gameObject.activeSelf)
            return;
        if (m_explodeSource != -1)
        {
            StartCoroutine(DelayedKill(0.0f, m_explodeSource, m_explodeScore));

            m_explodedSource = m_explodeSource;
            m_explodeSource = -1;

            if (this == LocalPlayerCar)
            {
                Game.Instance.GoToDeathCam();
                Game.Instance.GoToMenuAfterDeath();
            }
        }
    }

    public void SetAssistKill(int killer)
    {
        m_assistSource = killer;
    }

    /// <summary>
    /// Negative sources, -1 for none and -2 for local blame, return null here.
    /// </summary>
    public Car GetKillerCar()
    {
        if (m_explodedSource >= 0 && GetByViewID(m_explodedSource) != null)
        {
            return GetByViewID(m_explodedSource);
        }
        return null;
    }

    /// <summary>
    /// A killer of -2 blames the local player and sets m_explodeSource to -2, so Kill removes the
    /// car's label. The killer's score is the victim's score times the first-place multiplier or
    /// the wrecked multiplier, truncated to int.
    /// </summary>
    public IEnumerator DelayedKill(float waitTime, int killer, int score)
    {
        yield return new WaitForSeconds(waitTime);
        
        RemoveWeaponNetwork();
        
        Car sourceCar = null;

        if (killer == -2)
        {
            // Blame local player
            sourceCar = LocalPlayerCar;

            m_explodeSource = -2;
        }
        else
        {
            sourceCar = GetByViewID(killer);
        }
        
        Kill(score, sourceCar);

        int killerScore = (int)(score * (m_explodeFirstPlace ? Constant.FirstPlacePointsMultiplier : Constant.WreckedPointsMultiplier));

        if (killer == -2)
        {
            // All tutorial kills should move the tutorial state onto the next stage
            Game.Instance.CheckTutorialAIDead();
        }

        // Credits the local player for a kill, or for a tutorial kill with -2. It shows a message,
        // records the car and a combo keyed by the instance ID, and adds the score. The
        // first-place victim's definition is flagged as a monster before it is recorded.
        if (killer == -2 || killer == LocalPlayerCar.NetworkViewID)
        {
            Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "You Killed", Nickname);

            m_carDefinition.m_playerName = Nickname;

            if (m_explodeFirstPlace)
            {
                m_carDefinition.m_isMonster = true;
            }

            Bootstrap.Instance.RewardManager.AddCarKilled (m_carDefinition);

            m_propAudio.m_youWrecked.Play (null);

			Bootstrap.Instance.ComboManager.AddCombo ("kill", gameObject.GetInstanceID (), 1);

            LocalPlayerCar.AddScore(killerScore, Car.ScoreSource.Other);

            Game.Instance.UIWreckedPointHandler.CreateMessage(killerScore, WeaponInstance.HitType.Hit, transform, Vector3.zero, true);
        }
        else if (m_assistSource == LocalPlayerCar.NetworkViewID)
        {
            Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "Assist", Nickname);
            killerScore = (int)(killerScore * Constant.AssistPointsMultiplier);
            LocalPlayerCar.AddScore(killerScore, Car.ScoreSource.Other);

            Game.Instance.UIWreckedPointHandler.CreateMessage(killerScore, WeaponInstance.HitType.Hit, transform, Vector3.zero, true);
        }

        // When the local player's car dies to a known car, that car's definition is stored for the
        // death screen, unless the car killed itself. The HUD then fades and a "Killed By" message
        // appears.
        if (this == LocalPlayerCar && GetByViewID(killer) != null)
        {
            GetByViewID(killer).m_carDefinition.m_playerName = GetByViewID(killer).Nickname;

            if (this != GetByViewID(killer))
            {
                Bootstrap.Instance.m_killerDefinition = GetByViewID(killer).m_carDefinition;
                
                if(GetByViewID(killer).IsMonster)
                {
                    Bootstrap.Instance.m_killerDefinition.m_isMonster = true;
                }
            }

            Game.Instance.StartHUDFade(1.5f, 0.5f);
            Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.DEATH, Color.red, "Killed By", GetByViewID(killer).Nickname);
        }
    }

    public bool IsDead
    {
        get { return m_dead; }
        set { m_dead = value; }
    }

    public bool IsMarkedForDeath
    {
        get { return m_markedForDeath; }
    }

    public int LeaderboardPosition
    {
        get { return m_lbPosition; }
        set { m_lbPosition = value; }
    }
    
    public bool InShop
    {
        get { return m_isInShop; }
    }
}
