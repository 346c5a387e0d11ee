/*
 * Keeps a car's upgrades and its one weapon in sync with play and the network. An added upgrade is
 * cached until the body and paint exist. Once applied, its functions are indexed per slot and read
 * back by GetUpgradeMultiplied, and its particles are spawned on the body, brake lights or rear
 * wheels. A timed upgrade either waits in a halted list until StartUpgrades or gets a timeout at
 * once, and TickDownUpgrades removes it when that expires. On the weapon side, the in-range enemy
 * list is sorted by distance to pick targets, and GiveWeapon builds a WeaponInstance.
 * DoWeaponVisualHit plays hit effects after a delay and carries out a pending explosion, which
 * DoLocalDamage and DoLocalHeal arm from a 0–100 local health value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Car : MonoBehaviour
{
    /// <summary>
    /// The network event is raised before any other check, so it goes out even when the upgrade is
    /// then only cached or rejected here. forNetwork and force both skip the availability rules,
    /// and force also starts a timed upgrade's timer immediately instead of halting it.
    /// </summary>
    public void AddUpgrade(Upgrade upgrade, bool forNetwork = false, bool force = false)
    {
        if (IsLocal && forNetwork)
        {
            // The payload is the car's view ID followed by the upgrade CRC cast to int; a CRC
            // above int.MaxValue wraps to a negative number in this unchecked cast.
            int[] content = new int[] { NetworkViewID, (int)upgrade.CRC };
            PhotonNetwork.RaiseEvent(52, content, true, RaiseEventOptions.Default);
        }

        // Only a local, unforced add is checked, so the prerequisite, next-level and already-owned
        // rules in IsUpgradeAvailable are not applied to network or forced adds.
        if (!forNetwork && !IsUpgradeAvailable(upgrade) && !force)
            return;

        // Until the body node exists and paint is applied, the upgrade is only parked in the
        // cache: it is not in m_upgrades, so HaveUpgrade and UpgradeCount do not count it yet.
        if (m_bodyNode == null || !m_appliedPaint)
        {
            m_cachedUpgrades.Add(upgrade);
            return;
        }

        // A higher level replaces its prerequisite, so the lower level's slot functions, timeout,
        // audio and particles are torn down before the new level's are added.
        if (upgrade.m_prerequisite != null)
        {
            RemoveUpgrade(upgrade.m_prerequisite);
        }

        // Functions are appended per slot, so several upgrades can stack in one slot, while
        // m_upgradeMap keeps only the most recently added upgrade per slot, which SetPFXEnabled
        // later uses to choose the looping sound.
        foreach (Upgrade.UpgradeFunction function in upgrade.m_functions)
        {
            if (!m_upgradeFunctions.ContainsKey(function.m_slot))
                m_upgradeFunctions.Add(function.m_slot, new List<Upgrade.UpgradeFunction>());

            m_upgradeFunctions[function.m_slot].Add(function);
            m_upgradeMap[function.m_slot] = upgrade;
        }

        // The entry is created even when the upgrade has no particles, because RemoveUpgrade only
        // does its particle and slot-lookup cleanup when this key exists.
        if (!m_upgradeParticles.ContainsKey(upgrade))
            m_upgradeParticles.Add(upgrade, new List<Transform>());

        // A nonzero m_time marks a timed upgrade. A normal add halts it until StartUpgrades runs,
        // while a forced add, which includes the local player's own network echo through
        // AddNetworkUpgrade, starts counting down right away.
        if (upgrade.m_time != 0.0f)
        {
            if (!force)
                m_haltedUpgrades.Add(upgrade);
            else
            {
                m_upgradeTimeouts.Add(new UpgradeTimeout(upgrade, transform));
            }
        }

        if (upgrade.m_particles != null)
        {
            switch (upgrade.m_attachPoint)
            {
                case Upgrade.ParticleAttachPoint.Body:
                    // The prefab's own position is treated as an offset in body space, rotated by
                    // the body's rotation and added to the body position; the instance is parented
                    // to the body node so it moves with the car.
                    Transform particleBody = Instantiate(upgrade.m_particles, m_bodyNode.position + (m_bodyNode.transform.rotation * upgrade.m_particles.transform.position), upgrade.m_particles.transform.rotation * m_bodyNode.transform.rotation, m_bodyNode.transform);
                    m_upgradeParticles[upgrade].Add(particleBody);
                    SetTrailColor(particleBody);
                    AddParticleLookupUpgrade(upgrade, particleBody);
                    break;

                case Upgrade.ParticleAttachPoint.Brakelights:
                    // One instance goes on each brake light. The prefab offset is added without
                    // rotating it into the light's space, and both instances are parented to the
                    // body node rather than to the light nodes.
                    Transform particleLeft = Instantiate(upgrade.m_particles, m_brakeLightNodeL.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * m_brakeLightNodeL.rotation, m_bodyNode.transform);
                    m_upgradeParticles[upgrade].Add(particleLeft);
                    AddParticleLookupUpgrade(upgrade, particleLeft);
                    SetTrailColor(particleLeft);

                    Transform particleRight = Instantiate(upgrade.m_particles, m_brakeLightNodeR.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * m_brakeLightNodeR.rotation, m_bodyNode.transform);
                    m_upgradeParticles[upgrade].Add(particleRight);
                    AddParticleLookupUpgrade(upgrade, particleRight);
                    SetTrailColor(particleRight);
                    break;

                case Upgrade.ParticleAttachPoint.Wheels:
                    // One instance goes on each rear wheel's skid node and is parented to that
                    // node, so the effect follows the wheel rather than the body.
                    Transform particleWheel = Instantiate(upgrade.m_particles, GetWheel(CarWheel.Index.BackLeft).SkidNode.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * GetWheel(CarWheel.Index.BackLeft).SkidNode.rotation, GetWheel(CarWheel.Index.BackLeft).SkidNode);
                    m_upgradeParticles[upgrade].Add(particleWheel);
                    AddParticleLookupUpgrade(upgrade, particleWheel);
                    SetTrailColor(particleWheel);

                    particleWheel = Instantiate(upgrade.m_particles, GetWheel(CarWheel.Index.BackRight).SkidNode.position + upgrade.m_particles.transform.position, upgrade.m_particles.transform.rotation * GetWheel(CarWheel.Index.BackRight).SkidNode.rotation, GetWheel(CarWheel.Index.BackRight).SkidNode);
                    m_upgradeParticles[upgrade].Add(particleWheel);
                    AddParticleLookupUpgrade(upgrade, particleWheel);
                    SetTrailColor(particleWheel);
                    break;
            }
        }

        // The equip sound plays only for a locally controlled car, so remote copies of the same
        // add stay silent.
        if (IsLocal)
            upgrade.m_equipAudioLink.Play(transform);

        // Adding to m_upgrades last means only fully applied upgrades count as owned.
        m_upgrades.Add(upgrade);
    }

    public int UpgradeCount
    {
        get { return m_upgrades.Count; }
    }

    public bool HasUpgrade(Upgrade upgrade)
    {
        return m_upgrades.Contains(upgrade);
    }

    /// <summary>
    /// Converts every halted timed upgrade into a running timeout, then clears the list so a second
    /// call cannot start the same timer twice.
    /// </summary>
    void StartUpgrades()
    {
        foreach (Upgrade upgrade in m_haltedUpgrades)
        {
            m_upgradeTimeouts.Add(new UpgradeTimeout(upgrade, this.transform));
        }

        m_haltedUpgrades.Clear();
    }

    /// <summary>
    /// The index advances only while a timeout reports it is still running. On expiry,
    /// RemoveUpgrade takes that entry out of the list, so the same index now holds the next
    /// timeout. For example, with three timeouts and the second expired, i goes from 0 to 1, entry
    /// 1 is removed, and entry 1 is then the former third.
    /// </summary>
    public void TickDownUpgrades()
    {
        int i = 0;
        while (i < m_upgradeTimeouts.Count)
        {
            if (m_upgradeTimeouts[i].Update())
                i++;
            else
                RemoveUpgrade(m_upgradeTimeouts[i].m_upgrade);
        }
    }

    /// <summary>
    /// Particle systems registered for the slot are started or stopped only when their state
    /// differs, so an already playing system is not restarted. The loop sound needs an upgrade
    /// mapped to the slot. A playing loop is stopped on disable, and the method returns either way,
    /// so enabling never starts a second loop. A new loop starts only on enable when none is
    /// playing.
    /// </summary>
    public void SetPFXEnabled(Upgrade.UpgradeFunction.Slot slot, bool value)
    {
        List<ParticleSystem> particles = null;
        if (m_upgradeParticlesSlot.TryGetValue(slot, out particles))
        {
            for (int i = 0; i < particles.Count; i++)
            {
                ParticleSystem ps = particles[i];
                if (ps.isPlaying != value)
                {
                    if (value)
                        ps.Play();
                    else
                        ps.Stop();
                }
            }
        }

        Upgrade upgrade = null;
        MasterAudioLoopLink link = null;
        if (m_upgradeMap.TryGetValue(slot, out upgrade))
        {
            if (m_upgradeAudioLoopSlot.TryGetValue(slot, out link))
            {
                if (link.IsPlaying)
                {
                    if (!value)
                        link.Stop();

                    return;
                }
            }

            if (value)
            {
                // PlayLoop gets the link by reference, and whatever link it leaves there is stored
                // per slot so the next call can find and stop it.
                upgrade.m_loopAudioLink.PlayLoop(transform, ref link);
                m_upgradeAudioLoopSlot[slot] = link;
            }
        }
    }

    //
    // ---[ UPGRADES ]-----------------------------------------------------------
    //

    public bool HasUpgradeInSlot(Upgrade.UpgradeFunction.Slot slot)
    {
        // A slot's list can still exist but be empty after RemoveUpgrade took its functions out,
        // so the count check is needed as well as the key check.
        return m_upgradeFunctions.ContainsKey(slot) && m_upgradeFunctions[slot].Count > 0;
    }

    /// <summary>
    /// Available means registered with the game, prerequisite owned, next level not owned, and the
    /// upgrade itself not owned. For example, a level-2 upgrade whose prerequisite is level 1 is
    /// offered only while level 1 is held and level 3 is not.
    /// </summary>
    public bool IsUpgradeAvailable(Upgrade upgrade)
    {
        if (!Game.Instance.m_registeredUpgrades.Contains(upgrade))
        {
            return false;
        }

        if (upgrade.m_prerequisite != null)
            if (!HaveUpgrade(upgrade.m_prerequisite))
                return false;

        if (upgrade.m_nextLevel != null)
            if (HaveUpgrade(upgrade.m_nextLevel))
                return false;

        return !HaveUpgrade(upgrade);
    }

    public bool HaveUpgrade(Upgrade upgrade)
    {
        return m_upgrades.Contains(upgrade);
    }

    /// <summary>
    /// An ID that the game cannot resolve counts as not owned.
    /// </summary>
    public bool HaveUpgrade(uint upgradeID)
    {
        Upgrade found = Game.Instance.GetUpgrade(upgradeID);
        if (found == null)
            return false;

        return m_upgrades.Contains(found);
    }

    /// <summary>
    /// Null comes from a failed lookup in either public overload and is ignored. forNetwork is
    /// false so nothing is rebroadcast, and force is true only for the local player's car.
    /// </summary>
    void AddNetworkUpgrade(Upgrade upgrade)
    {
        if (upgrade == null)
            return;

        AddUpgrade(upgrade, false, this == LocalPlayerCar);
    }

    public void AddNetworkUpgrade(uint ID)
    {
        AddNetworkUpgrade(Game.Instance.GetUpgrade(ID));
    }

    public void AddNetworkUpgrade(int serverID, int serverLevel, bool timed = false)
    {
        AddNetworkUpgrade(Game.Instance.GetUpgrade(serverID, serverLevel, timed));
    }

    /// <summary>
    /// Teardown runs in this order: slot functions, slot audio loops, the running timeout with its
    /// end sound, any halted entry, particles, and finally ownership. Slot keys stay in
    /// m_upgradeFunctions with possibly empty lists. The loop stored for each of the upgrade's
    /// slots is stopped whichever upgrade started it.
    /// </summary>
    public void RemoveUpgrade(Upgrade upgrade)
    {
        if (upgrade == null)
            return;

        foreach (Upgrade.UpgradeFunction function in upgrade.m_functions)
        {
            if (m_upgradeFunctions.ContainsKey(function.m_slot))
                m_upgradeFunctions[function.m_slot].Remove(function);

            if (m_upgradeAudioLoopSlot.ContainsKey(function.m_slot))
            {
                m_upgradeAudioLoopSlot[function.m_slot].Stop();
            }
        }

        // Only the first timeout for this upgrade is removed; its duration audio is stopped and
        // the duration-end sound plays at the car.
        int timeoutIndex = m_upgradeTimeouts.FindIndex(x => x.m_upgrade == upgrade);
        if (timeoutIndex >= 0)
        {
            m_upgradeTimeouts[timeoutIndex].m_audio.Stop();
            m_upgradeTimeouts[timeoutIndex].m_upgrade.m_durationEndAudioLink.Play(transform);
            m_upgradeTimeouts.RemoveAt(timeoutIndex);
        }

        if (m_haltedUpgrades.Contains(upgrade))
            m_haltedUpgrades.Remove(upgrade);

        if (m_upgradeParticles.ContainsKey(upgrade))
        {
            // Slot-indexed particle systems are looked up only under the slot of the upgrade's
            // first function. Systems whose transform belongs to this upgrade, plus the direct
            // children of those transforms, are collected first and removed after the loop,
            // because removing from a list while a foreach runs over it throws.
            if (upgrade.m_functions.Count > 0)
            {
                Upgrade.UpgradeFunction.Slot slot = upgrade.m_functions[0].m_slot;
                List<ParticleSystem> removeList = new List<ParticleSystem>();
                if (m_upgradeParticlesSlot.ContainsKey(slot))
                {
                    foreach (var ps in m_upgradeParticlesSlot[slot])
                    {
                        if (m_upgradeParticles[upgrade].Contains(ps.transform))
                            removeList.Add(ps);

                        if (ps.transform.childCount > 0)
                        {
                            if (m_upgradeParticles[upgrade].Contains(ps.transform))
                            {
                                foreach (Transform child in ps.transform)
                                {
                                    removeList.Add(child.GetComponent<ParticleSystem>());
                                }
                            }
                        }
                    }
                }

                foreach (var particle in removeList)
                {
                    m_upgradeParticlesSlot[slot].Remove(particle);
                }
            }

            // Effects that carry a SelfDestroy component are stopped on the root and its direct
            // children and then handed to SelfDestroy to clean themselves up; all other effects
            // are destroyed at once.
            foreach (Transform particle in m_upgradeParticles[upgrade])
            {
                // If the ps has a self destroy component, loop over child transforms and stop their particle systems
                if (particle.gameObject.GetComponent<SelfDestroy>() != null)
                {
                    particle.GetComponent<ParticleSystem>().Stop();
                    foreach (Transform child in particle)
                    {
                        if (child.GetComponent<ParticleSystem>() != null)
                        {
                            child.GetComponent<ParticleSystem>().Stop();
                        }
                    }
                    particle.gameObject.GetComponent<SelfDestroy>().enabled = true;
                }
                else
                {
                    Destroy(particle.gameObject);
                }
            }

            m_upgradeParticles.Remove(upgrade);
        }

        m_upgrades.Remove(upgrade);
    }

    /// <summary>
    /// All Add functions in the slot apply before any Multiply, whatever order the upgrades were
    /// added in, and other function kinds are ignored. For example, a base of 10 with +5 and ×2
    /// gives (10 + 5) × 2 = 30, not 25. A slot that was never used returns the value unchanged.
    /// </summary>
    public float GetUpgradeMultiplied(float value, Upgrade.UpgradeFunction.Slot slot)
    {
        if (!m_upgradeFunctions.ContainsKey(slot))
            return value;

        foreach (Upgrade.UpgradeFunction function in m_upgradeFunctions[slot])
        {
            switch (function.m_function)
            {
                case Upgrade.UpgradeFunction.Function.Add:
                    value += function.m_value;
                    break;
            }
        }

        foreach (Upgrade.UpgradeFunction function in m_upgradeFunctions[slot])
        {
            switch (function.m_function)
            {
                case Upgrade.UpgradeFunction.Function.Multiply:
                    value *= function.m_value;
                    break;
            }
        }

        return value;
    }

    //
    // ---[ WEAPONS ]------------------------------------------------------------
    //

    public bool IsFiring
    {
        // The healer is always read, while the weapon counts only when one is equipped.
        get { return m_currentHealer.Firing || (m_currentWeapon != null && m_currentWeapon.Firing); }
    }

    public bool IsReloading
    {
        get { return m_currentHealer.Reloading || (m_currentWeapon != null && m_currentWeapon.Reloading); }
    }

    /// <summary>
    /// Toggles between 0 and 1 on every RandomExplosionOffset call.
    /// </summary>
    private int m_lastAxis = 0;
    /// <summary>
    /// Successive calls alternate between the X and Z edges of the car's explosion box at a fixed
    /// height. With rangeX 2 and rangeZ 3, one call returns (±2, h, a random value in [-3, 3]) and
    /// the next returns (a random value in [-2, 2], h, ±3). Integer Random.Range(0, 2) yields 0 or
    /// 1, giving a fair choice of side.
    /// </summary>
    public Vector3 RandomExplosionOffset()
    {
        if (m_lastAxis == 0)
        {
            m_lastAxis = 1;
            float x = Random.Range(0, 2) == 0 ? -m_propVisual.m_onCarExplosionRangeX : m_propVisual.m_onCarExplosionRangeX;
            return new Vector3(x,
                               m_propVisual.m_onCarExplosionHeight,
                               Random.Range(-m_propVisual.m_onCarExplosionRangeZ, m_propVisual.m_onCarExplosionRangeZ));
        }
        else
        {
            m_lastAxis = 0;
            float z = Random.Range(0, 2) == 0 ? -m_propVisual.m_onCarExplosionRangeZ : m_propVisual.m_onCarExplosionRangeZ;
            return new Vector3(Random.Range(-m_propVisual.m_onCarExplosionRangeX, m_propVisual.m_onCarExplosionRangeX),
                               m_propVisual.m_onCarExplosionHeight,
                               z);
        }
    }

    /// <summary>
    /// Each car is kept at most once.
    /// </summary>
    public void AddEnemyBound(Car car)
    {
        if (!m_enemiesInBounds.Contains(car))
            m_enemiesInBounds.Add(car);
    }

    public void RemoveEnemyBound(Car car)
    {
        if (m_enemiesInBounds.Contains(car))
            m_enemiesInBounds.Remove(car);
    }

    /// <summary>
    /// Replaces the stored list with a copy sorted by distance to this car, then returns the
    /// nearest car that is alive, not disabled for ROI and not in a shop state, or null if none
    /// qualify.
    /// </summary>
    public Car ClosestEnemy()
    {
        m_enemiesInBounds = m_enemiesInBounds.OrderBy(x => Vector3.Distance(x.transform.position, this.transform.position)).ToList();

        foreach (Car c in m_enemiesInBounds)
        {
            if (!c.IsDead && !c.IsDisabledForROI && c.NetworkShopState == KinematicState.None)
                return c;
        }

        return null;
    }

    /// <summary>
    /// Returns the stored list itself after sorting, so later AddEnemyBound or RemoveEnemyBound
    /// calls change what the caller holds until the next sort replaces the field.
    /// </summary>
    public List<Car> ClosestEnemies()
    {
        m_enemiesInBounds = m_enemiesInBounds.OrderBy(x => Vector3.Distance(x.transform.position, this.transform.position)).ToList();

        return m_enemiesInBounds;
    }

    /// <summary>
    /// Rings are forced off while this car is in a shop state or the camera is missing. When rings
    /// are on, only active, alive, non-ROI cars outside the shop whose body bounds meet the camera
    /// frustum are considered. Opponents get a ring only when this car's weapon has ammo, and
    /// friends other than the local player get the Show(true) ring. A car that fails the frustum
    /// test skips the hide at the end, so its ring keeps its previous state.
    /// </summary>
    public void SetClosestTargetRings(bool enabled)
    {
        if (NetworkShopState != KinematicState.None)
            enabled = false;

        // Without a game instance the method returns without hiding any rings.
        if (Game.Instance == null)
            return;

        if (Game.Instance == null || Game.Instance.Camera == null || Game.Instance.Camera.Camera == null)
            enabled = false;

        if (!enabled)
        {
            for (int i = 0; i < m_allCarsList.Count; i++)
            {
                m_allCarsList[i].TargetRing.Hide();
            }
        }
        else
        {
            Plane[] camPlanes = GeometryUtility.CalculateFrustumPlanes(Game.Instance.Camera.Camera);
            for (int i = 0; i < m_allCarsList.Count; i++)
            {
                bool showRing = true;

                if (!m_allCarsList[i].IsDisabledForROI && !m_allCarsList[i].IsDead && m_allCarsList[i].NetworkShopState == KinematicState.None && m_allCarsList[i].gameObject.activeSelf)
                {
                    if (m_allCarsList[i].m_bodyRenderer == null || !GeometryUtility.TestPlanesAABB(camPlanes, m_allCarsList[i].m_bodyRenderer.bounds))
                        continue;

                    if (IsOpponent(m_allCarsList[i]))
                    {
                        if (Weapon != null && Weapon.HasAmmo)
                        {
                            m_allCarsList[i].TargetRing.Show();
                            showRing = false;
                        }
                    }
                    else
                    {
                        if (IsFriend(m_allCarsList[i]) && m_allCarsList[i] != LocalPlayerCar)
                        {
                            m_allCarsList[i].TargetRing.Show(true);
                            showRing = false;
                        }
                    }
                }

                if (showRing)
                    m_allCarsList[i].TargetRing.Hide();
            }
        }
    }

    /// <summary>
    /// In range means only present in the bounds list; dead or shop state is not checked here.
    /// </summary>
    public bool IsCarInRange(Car c)
    {
        return m_enemiesInBounds.Contains(c);
    }

    public void RegisterRocket(WeaponRocket rocket)
    {
        m_rocketsHitting.Add(rocket);
    }

    public void RemoveRocket(WeaponRocket rocket)
    {
        m_rocketsHitting.Remove(rocket);
    }

    /// <summary>
    /// Picks a horizontal offset outside the car by choosing a region with a weighted roll over
    /// bounds: the first circleArea share goes to the circle branch, the next two xArea shares to
    /// the X strips, and the rest to the Z strips. With circleArea 6, xArea 4 and zArea 5, bounds
    /// is 24, so a roll of 5 picks the circle, 10 an X strip and 20 a Z strip.
    /// </summary>
    public Vector3 RandomMissOffset(MinMax minMax)
    {
        MinMax minMaxX = minMax + m_propVisual.m_onCarExplosionRangeX;
        MinMax minMaxZ = minMax + m_propVisual.m_onCarExplosionRangeZ;

        float xArea = minMax.Length * (minMaxZ.Min + minMaxZ.Min); // The floating box either side on X
        float zArea = minMax.Length * (minMaxX.Min + minMaxX.Min); // The floating box either side on Z

        float circleRadius = minMax.Length;
        float circleArea = Mathf.PI * (circleRadius + circleRadius); // The circle in the middle

        float bounds = (xArea + xArea) + (zArea + zArea) + circleArea;


        float pos = Random.Range(0.0f, bounds);

        if (pos <= circleArea)
        {
            // A point inside a circle of radius minMax.Length has each axis pushed outward by the
            // inner extent on its own side; Mathf.Sign returns 1 for zero, so a zero coordinate
            // moves to the positive side.
            Vector2 value = Random.insideUnitCircle * minMax.Length;

            value.x += Mathf.Sign(value.x) * minMaxX.Min;
            value.y += Mathf.Sign(value.y) * minMaxZ.Min;

            return new Vector3(value.x, 0, value.y);
        }
        else if (pos <= circleArea + (xArea + xArea))
        {
            // X strip: x spans ±Length and is then pushed past minMaxX.Min, while z stays inside
            // ±minMaxZ.Min.
            Vector2 value = new Vector2(Random.Range(-minMax.Length, minMax.Length), Random.Range(-minMaxZ.Min, minMaxZ.Min));

            value.x += Mathf.Sign(value.x) * minMaxX.Min;

            return new Vector3(value.x, 0, value.y);
        }
        else
        {
            // Z strip: the mirror of the X strip, with z pushed past minMaxZ.Min and x kept inside
            // ±minMaxX.Min.
            Vector2 value = new Vector2(Random.Range(-minMaxX.Min, minMaxX.Min), Random.Range(-minMax.Length, minMax.Length));

            value.y += Mathf.Sign(value.y) * minMaxZ.Min;

            return new Vector3(value.x, 0, value.y);
        }
    }

    /// <summary>
    /// Distances beyond Max give zero, and distances below Min are clamped to Min. The remainder is
    /// normalised as (d − Min) / Length, shaped by the curve and scaled by the maximum intensity.
    /// With Min 5 and Length 20, a distance of 15 feeds 0.5 into the curve. Callers use
    /// LocalPlayerCar, so intensity follows the local player's distance from the hit.
    /// </summary>
    public float GetGlobalEffectIntensity(Vector3 position, WeaponProperties weapon)
    {
        float distance = Vector3.Distance(transform.position, position);

        if (distance > weapon.m_cameraGlobalDistance.Max)
            return 0;

        if (distance < weapon.m_cameraGlobalDistance.Min)
            distance = weapon.m_cameraGlobalDistance.Min;

        distance = (distance - weapon.m_cameraGlobalDistance.Min) / weapon.m_cameraGlobalDistance.Length;
        distance = weapon.m_cameraGlobalIntensityCurve.Evaluate(distance);
        distance *= weapon.m_cameraMaxGlobalIntensity;

        return distance;
    }

    /// <summary>
    /// The name overload skips the lookup when the equipped weapon already has this name, and does
    /// nothing for a name the game does not know.
    /// </summary>
    public void GiveWeapon(string name)
    {
        if (m_currentWeapon != null && m_currentWeapon.WeaponName == name)
            return;

        WeaponProperties weapon = Game.Instance.GetWeapon(name);
        if (weapon != null)
            GiveWeapon(weapon);
    }

    public bool HasWeapon
    {
        get { return m_currentWeapon != null; }
    }

    public bool FullAmmo
    {
        get { return m_currentWeapon != null && m_currentWeapon.HasFullAmmo; }
    }

    /// <summary>
    /// Precondition: a weapon must be equipped, since m_currentWeapon is used without a null check.
    /// </summary>
    public void RefreshWeapon()
    {
        m_currentWeapon.ShowGetTitle();
        m_currentWeapon.FullAmmo();
    }

    /// <summary>
    /// Firing is suppressed under high latency, and the shot goes only at ClosestEnemy, which also
    /// re-sorts the bounds list; with no valid enemy nothing fires.
    /// </summary>
    public void FireWeapon()
    {
        if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
            return;

        if (m_currentWeapon != null)
        {
            Car enemy = ClosestEnemy();
            if (enemy != null)
            {
                m_currentWeapon.FireAt(enemy);
            }
        }
    }

    /// <summary>
    /// Re-giving the same definition does nothing, and any other current weapon is destroyed first.
    /// While the car is disabled for ROI, the new object is placed far from the play area. A car
    /// that is not ready gets a preload setup without the equip sound. Only the local player's car
    /// broadcasts, outside the tutorial scene, and isRemote stops a weapon received from the
    /// network from being sent back out.
    /// </summary>
    public void GiveWeapon(WeaponProperties definition, bool isRemote = false)
    {
        if (m_currentWeapon != null && m_currentWeapon.Definition == definition)
            return;

        if (m_currentWeapon != null)
            m_currentWeapon.DestroyMe();

        GameObject weaponObject = new GameObject();
        WeaponInstance instance = weaponObject.AddComponent<WeaponInstance>();

        if (IsDisabledForROI)
            weaponObject.transform.position = new Vector3(10000, 10000, 10000);
        else
            weaponObject.transform.position = this.transform.position;

        if (IsReady)
        {
            instance.Setup(this, definition);
            definition.m_equipAudioLink.Play(transform);
        }
        else
        {
            instance.SetupPreload(this, definition);
        }

        m_currentWeapon = instance;


        if (Bootstrap.Instance != null && this == LocalPlayerCar && !isRemote && SceneManagerHelper.ActiveSceneName != "tutorial")
        {
            int[] content = new int[] { NetworkViewID, (int)definition.CRC };
            PhotonNetwork.RaiseEvent(50, content, true, RaiseEventOptions.Default);
        }
    }

    public void DoWeaponVisualHit(WeaponProperties definition, WeaponInstance.HitType hitType, int points, Car source, Vector3 worldDestination, float delay = 0.0f)
    {
        // Fixes an error caused when ROI kicks in while a projectile is in flight
        if (!gameObject.activeSelf)
            return;

        if (hitType != WeaponInstance.HitType.Miss && m_explodeSource != -1)
        {
            m_markedForDeath = true;
        }

        // The death mark is set right away, before the delayed visuals run, whenever a non-miss
        // hit arrives while an explosion is pending.
        StartCoroutine(DoWeaponVisualHitInternal(definition, hitType, points, source, worldDestination, delay));
    }

    IEnumerator DoWeaponVisualHitInternal(WeaponProperties definition, WeaponInstance.HitType hitType, int points, Car source, Vector3 worldDestination, float delay)
    {
        // Everything below waits for the delay, so hit visuals can line up with the projectile's
        // arrival.
        yield return new WaitForSeconds(delay);

        // In the tutorial scene, points double when the source car holds exactly one upgrade.
        if (SceneManagerHelper.ActiveSceneName == "tutorial" && source.UpgradeCount == 1)
            points *= 2;

        FlashWhite(PropVisual.m_whiteFlashTime);

        // Push hit numbers
        if (source == LocalPlayerCar)
        {
            // Hit numbers appear only when the local player fired; misses show a zero at the world
            // point only if the weapon allows it, and hits add score to the local player.
            if (hitType == WeaponInstance.HitType.Miss)
            {
                if (definition.m_showMisses)
                    Game.Instance.UIHitDamageHandler.CreateMessage(0, hitType, null, worldDestination);
            }
            else
            {
                Game.Instance.UIHitDamageHandler.CreateMessage(points, hitType, transform, Vector3.zero);
                m_localPlayerCar.AddScore(points, ScoreSource.Other);
            }
        }

        // The armour timeout is reset on misses as well as hits, because this runs before the miss
        // branch.
        if (HasUpgradeInSlot(Upgrade.UpgradeFunction.Slot.Armour))
            m_armourTimeout = 1.0f;

        // Update damage visual
        UpdateDamageVisual();

        if (hitType == WeaponInstance.HitType.Miss)
        {
            if (definition.m_missExplosion != null)
                Game.Instance.TryPooledInstantiateSelfReturn(definition.m_missExplosion, null, worldDestination, definition.m_missExplosion.rotation);

            if (definition.m_cameraMissGlobalEffect != null)
            {
                float intensity = LocalPlayerCar.GetGlobalEffectIntensity(transform.position, definition);
                if (intensity != 0)
                {
                    Game.Instance.Camera.ApplyForceEffect(definition.m_cameraMissGlobalEffect, intensity);
                }
            }
        }
        else
        {
            // Explode
            if (m_explodeSource != -1)
            {
                // -2 marks an explosion armed by local damage or heal. Any other source that
                // differs from the hitting car only logs a warning, and the kill still goes ahead.
                if (m_explodeSource != source.NetworkViewID && m_explodeSource != -2)
                {
                    Debug.LogWarning(string.Format("Explode source {0} is not hit source {1} - we will visually destroy this car but receive no glory!", this.m_explodeSource, source.NetworkViewID));
                }

                // Destroy all rockets - they can't destroy after death
                foreach (WeaponRocket rocket in m_rocketsHitting)
                {
                    rocket.VisualDestroy();
                }

                // The source of destruction
                StartCoroutine(DelayedKill(definition.m_delayExplosion, m_explodeSource, m_explodeScore));
                this.m_explodedSource = m_explodeSource;
                m_explodeSource = -1;

                if (this == LocalPlayerCar)
                {
                    Game.Instance.GoToDeathCam();
                    Game.Instance.GoToMenuAfterDeath();
                }
            }

            if (definition.m_hitExplosion != null)
            {
                // The pooled hit explosion is parented to this car and given a back-reference
                // before being registered as a hit effect.
                GameObject go = Game.Instance.TryPooledInstantiateSelfReturn(definition.m_hitExplosion, transform, worldDestination, definition.m_hitExplosion.rotation).gameObject;
                go.GetComponent<SelfReturnToPool>().m_car = this;

                RegisterHitEffect(go.transform);
            }

            if (definition.m_cameraHitGlobalEffect != null)
            {
                float intensity = LocalPlayerCar.GetGlobalEffectIntensity(transform.position, definition);
                if (intensity != 0)
                {
                    Game.Instance.Camera.ApplyForceEffect(definition.m_cameraHitGlobalEffect, intensity);
                }
            }

            // Collectables come from crit or per-impact damage scaled by the hit ratio and
            // truncated. With 10 damage and a ratio of 0.25, this gives 2 (from 2.5); a local
            // source with a ×1.5 Score slot then gets 3.
            int collectablesToSpawn = hitType == WeaponInstance.HitType.Critical ? definition.m_critDamage : definition.m_damagePerImpact;
            collectablesToSpawn = (int)(collectablesToSpawn * m_propWeapons.m_damageToCollectibleHit);

            if (source == LocalPlayerCar)
                collectablesToSpawn = (int)LocalPlayerCar.GetUpgradeMultiplied(collectablesToSpawn, Upgrade.UpgradeFunction.Slot.Score);

            // Apply visual damage feedback
            if (this == LocalPlayerCar && source != null)
            {
                Game.Instance.UIDamageFeedback.Hit(source.transform, 0);
            }

            // Apply local smoke force
            ForceEffect effect = null;
            float effectIntensity = 1.0f;
            // A plain Hit uses the normal force, and any other non-miss type uses the crit force
            // and intensity.
            if (hitType == WeaponInstance.HitType.Hit)
            {
                effect = definition.m_hitForceEffect;
                effectIntensity = definition.m_hitForceIntensity;
            }
            else
            {
                effect = definition.m_hitForceCritEffect;
                effectIntensity = definition.m_hitForceCritIntensity;
            }

            if (effect != null)
            {
                // The push direction is flattened to the ground plane, and only the local player's
                // car also shakes the camera.
                Vector3 direction = HitDirectionVectorFrom(worldDestination);
                direction.y = 0;
                ApplyForceEffect(effect, direction, effectIntensity);

                if (this == LocalPlayerCar)
                {
                    Game.Instance.Camera.ApplyForceEffect(effect, effectIntensity);
                }
            }

            definition.m_hitTargetAudioLink.Play(transform);
        }
    }

    public void RemoveWeapon()
    {
        m_currentWeapon = null;
    }

    public void RemoveWeaponNetwork()
    {
        if (Weapon != null)
        {
            Weapon.DestroyMe();
        }
    }

    public WeaponInstance Weapon
    {
        get { return m_currentWeapon; }
    }

    public void SetNetworkShopAction(KinematicState val)
    {
        m_networkShopAction = val;
    }

    /// <summary>
    /// The view ID is assigned and the car registered in the shared static dictionary, whose Add
    /// throws if that ID is already present.
    /// </summary>
    public static void AddAIForLeaderboard(int viewID, Car car)
    {
        car.NetworkViewID = viewID;
        m_networkViewCars.Add(viewID, car);
    }

    public void LeaderboardUpdate(byte lbPos)
    {
        // The label is updated only when the position actually changes.
        if (lbPos != LeaderboardPosition)
        {
            LeaderboardPosition = lbPos;
            Game.Instance.UICarLabels.UpdateLeaderboardPosition(this, LeaderboardPosition);
        }
    }

    /// <summary>
    /// This car's "Take" perks apply first, then the source's "Give" perks, then the tutorial
    /// doubling. Health is floored at 0 and truncated to a byte, then mapped to four network
    /// levels: 25 or less gives 0 and arms an explosion (source -2, current score captured) if the
    /// car is alive and none is pending; 50 or less gives 1; 75 or less gives 2; above that gives
    /// Full. For example, 60 − 12.5 = 47.5 truncates to 47, which gives level 1.
    /// </summary>
    public void DoLocalDamage(float amount, Car source)
    {
        amount = GetPerkFloatValue(amount, PerkDefinition.PerkItem.ApplyTo.Damage, "Take");
        amount = source.GetPerkFloatValue(amount, PerkDefinition.PerkItem.ApplyTo.Damage, "Give");

        if (SceneManagerHelper.ActiveSceneName == "tutorial" && source.UpgradeCount == 1)
            amount *= 2.0f;

        m_localHealthEmulation = (byte)Mathf.Max(0.0f, m_localHealthEmulation - amount);

        if (m_localHealthEmulation <= 25)
        {
            m_networkDesiredHealth = 0;
            if (!IsDead && m_explodeSource == -1)
            {
                m_explodeScore = Score;
                m_explodeSource = -2;
            }
        }
        else if (m_localHealthEmulation <= 50)
            m_networkDesiredHealth = 1;
        else if (m_localHealthEmulation <= 75)
            m_networkDesiredHealth = 2;
        else
            m_networkDesiredHealth = (int)HealthValue.Full;
    }

    /// <summary>
    /// Health is capped at 100 and uses the same four-level mapping as damage; at 25 or less, an
    /// explosion is armed with source -2, but unlike DoLocalDamage, m_explodeScore is left
    /// unchanged.
    /// </summary>
    public void DoLocalHeal(int amount, Car source)
    {
        m_localHealthEmulation = (byte)Mathf.Min(100, m_localHealthEmulation + amount);

        if (m_localHealthEmulation <= 25)
        {
            m_networkDesiredHealth = 0;
            if (!IsDead && m_explodeSource == -1)
            {
                m_explodeSource = -2;
            }
        }
        else if (m_localHealthEmulation <= 50)
            m_networkDesiredHealth = 1;
        else if (m_localHealthEmulation <= 75)
            m_networkDesiredHealth = 2;
        else
            m_networkDesiredHealth = (int)HealthValue.Full;
    }
}
