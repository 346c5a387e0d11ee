/*
 * Holds one weapon's tuning as a ScriptableObject asset: the kind of attack, how projectiles and
 * tracers move, force and camera effects, visual and audio prefabs, lock-on, damage, ammo, UI and
 * physics values. Apart from the CRC property it has no behaviour of its own. Other code reads its
 * fields: WeaponRocket takes projectile speed, launch and miss visuals, audio links and the camera
 * miss effect, and WeaponTracer takes tracer length, speed and shoot-effect settings. Fields
 * marked with ConditionalHide are grouped by the m_weaponType or m_randomiseAttacksPerShot value
 * they belong to.
 */
using UnityEngine;

public class WeaponProperties : ScriptableObject {
    public string m_shortName;
    //  Enumerations
    public enum WeaponType {
        Projectile,     //One rocket officialy hits a car at a time
        HitScan,        //A hit is always confirmed but is visual over a period of time (tracer)
        MultiHit,       //Instant damage visual for all hits - e.g. Machine gun
        Other
    }

    public WeaponType m_weaponType;

    /// <summary>
    /// Cache for CRC. It is private and has no SerializeField, so it is not saved with the asset
    /// and starts at 0, which CRC reads as not yet computed.
    /// </summary>
    private uint m_crc;

    /// <summary>
    /// m_projectileMaxSpeed is a rocket's top speed in units per second, because WeaponRocket
    /// multiplies it by frame time.
    /// </summary>
    [Header("Weapon Type Settings")]

    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    [SerializeField]
    public float m_projectileMaxSpeed;
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    [SerializeField]
    public int m_projectileAmmoVisual = 4;
    /// <summary>
    /// Sampled with elapsed flight time divided by m_projectileSpeedUpTime, so its input runs from
    /// 0 to 1.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    [SerializeField]
    public AnimationCurve m_projectileSpeedCurve;
    /// <summary>
    /// A rocket moves at the full m_projectileMaxSpeed once it has flown this long. When this is 0
    /// or less, the curve is never used.
    /// </summary>
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    [SerializeField]
    public float m_projectileSpeedUpTime;
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    [SerializeField]
    public AnimationCurve m_projectileAccuracy;
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    [SerializeField]
    public float m_projectileAccuracyMaxDist;
    [SerializeField]
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    public MinMax m_projectileMissDist;
    /// <summary>
    /// Also the pool key that WeaponRocket.ReturnToPool returns with. If it is null, a spent rocket
    /// is hidden but not handed back to the pool.
    /// </summary>
    [SerializeField]
    [ConditionalHide("m_weaponType", (int)WeaponType.Projectile)]
    public WeaponRocket m_projectilePrefab;

    // Hit Scan
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public bool m_pierceObjects;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public bool m_setAccuracy;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public float m_setAccuracyMinMissAngle = 3;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public float m_setAccuracyMaxMissAngle = 10;
    [SerializeField]
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    public AnimationCurve m_setAccuracyToRange;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public float m_setAccuracyToRangeMaxDist;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public AnimationCurve m_attackSpreadCurve;
    [ConditionalHide("m_weaponType", (int)WeaponType.HitScan)]
    [SerializeField]
    public float m_attackSpreadMaxAngle = 30;
    /// <summary>
    /// Pool key that WeaponTracer uses when it returns itself, two seconds after it finishes.
    /// </summary>
    [SerializeField]
    public Transform m_visualTracer;
    [SerializeField]
    public AnimationCurve m_tracerXScale;
    /// <summary>
    /// A tracer aimed nearer than this travels twice the shot distance before finishing; a farther
    /// one travels the shot distance plus this length. It also caps the visible streak.
    /// </summary>
    [SerializeField]
    public float m_maxTracerLength = 1.5f;
    /// <summary>
    /// Distance a tracer's head advances per second.
    /// </summary>
    [SerializeField]
    public float m_tracerSpeed = 1.5f;
    [SerializeField]
    public float m_tracerHold;
    [SerializeField]
    public MinMax m_totalMissAngles;
    [SerializeField]
    public MinMax m_tracerDelay;
    /// <summary>
    /// When set, each tracer spawns m_fireVisual at its own spawn point as its delay runs out, so
    /// m_fireVisual must then be assigned.
    /// </summary>
    [SerializeField]
    public bool m_playShootEffectEveryTracer;

    [SerializeField]
    public float m_delayExplosion;
    [SerializeField]
    public MinMax m_missDistance;
    [SerializeField]
    public float m_remainLockedOnTimeRequirement;

    [SerializeField]
    public bool m_damageAppliedOverTime;

    [SerializeField]
    public bool m_randomiseAttacksPerShot;
    [SerializeField]
    public int m_attacksPerShot;

    [ConditionalHide("m_randomiseAttacksPerShot", true)]
    [SerializeField]
    public int m_attacksPerShotMax;



    [SerializeField]
    public float m_delayBetweenAttacks;

    [SerializeField]
    public float m_fireDelay;


    [Header("Force Effects")]
    [SerializeField]
    public ForceEffect m_fireForceEffect;

    /// <summary>
    /// Applied when a rocket's or tracer's delay ends. It goes to the firing car along
    /// HitDirectionVectorFrom(target) when a target exists, and to the camera when the local player
    /// fired.
    /// </summary>
    [SerializeField]
    public ForceEffect m_fireForceEffectIndividual;

    [SerializeField]
    public ForceEffect m_hitForceEffect;

    [SerializeField]
    public ForceEffect m_hitForceCritEffect;

    [SerializeField]
    public ForceEffect m_equipForceEffect;

    [Header("Force Effects Global")]
    [SerializeField]
    public ForceEffect m_cameraHitGlobalEffect;
    /// <summary>
    /// Camera shake for a missed rocket that strikes scenery or lands. Its intensity comes from the
    /// local player's car for the miss point, and an intensity of zero skips it.
    /// </summary>
    [SerializeField]
    public ForceEffect m_cameraMissGlobalEffect;
    [SerializeField]
    public AnimationCurve m_cameraGlobalIntensityCurve;
    [SerializeField]
    public float m_cameraMaxGlobalIntensity;
    [SerializeField]
    public MinMax m_cameraGlobalDistance;

    [Header("Visual")]
    [SerializeField]
    public Transform m_targetRing;
    [SerializeField]
    public Transform m_visualGun;
    [SerializeField]
    public Transform m_hitExplosion;
    /// <summary>
    /// Spawned where a missed rocket strikes ground or ends its flight. m_missExplosionWall
    /// replaces it when the collider is tagged Walls or AIWalls.
    /// </summary>
    [SerializeField]
    public Transform m_missExplosion;
    [SerializeField]
    public Transform m_missExplosionWall;
    /// <summary>
    /// Spawned at a rocket's position when it launches, with the prefab's own rotation multiplied
    /// by the rocket's.
    /// </summary>
    [SerializeField]
    public Transform m_fireVisual;
    [SerializeField]
    public Transform m_nonPlayerCarAmmoMesh;
    [SerializeField]
    public Transform m_instantiateTap;
    [SerializeField]
    public Transform m_instantiateFireVisual;
    [SerializeField]
    public WeaponTargettingLaser m_aimingObject;

    [SerializeField]
    public AnimationCurve m_lightIntensity;

    [SerializeField]
    public AnimationClip m_warmupAnimation;

    [SerializeField]
    public string m_decoupleStateName;

    [Header("SFX Properties")]
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_equipAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_deployAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_fireAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Combat")]
    public MasterAudioLink m_hitTargetAudioLink;
    [SerializeField]
    [MasterAudioBusGroup("Interface")]
    public MasterAudioLink m_outOfAmmoAudioLink;

    // Lock On
    [Header("Lock On Properties")]
    [SerializeField]
    public float m_lockOnRange = 10.0f;
    [SerializeField]
    public float m_lockOnLossRange = 12.0f;
    [SerializeField]
    public float m_warmUpTime = 0.5f;
    [SerializeField]
    public float m_reloadTime = 1.0f;

    // Attack
    [SerializeField]
    [Header("Attacking Properties")]
    public int m_damagePerImpact = 10;
    [SerializeField]
    public int m_startingAmmo = 10;
    [SerializeField]
    public int m_ammoConsumedPerAttack = 1;
    [SerializeField]
    public int m_powerLevels = 1;

    // Crits
    [Header("Criticals")]
    [SerializeField]
    public float m_critChance = 0.1f;
    [SerializeField]
    public int m_critDamage = 13;
    [SerializeField]
    public float m_hitForceIntensity = 1.0f;
    [SerializeField]
    public float m_hitForceCritIntensity = 1.0f;
    [SerializeField]
    public float m_trackRate = 180;
    [SerializeField]
    public bool m_showMisses = true;
    [SerializeField]
    public Color m_uiColour = Color.red;

    [SerializeField]
    public bool m_useReloadCurve = true;

    [SerializeField]
    public bool m_shuffle = true;
    [SerializeField]
    public int m_targetLimit = 1;


    //  Animations
    [Header("Animations")]

    [SerializeField]
    public string m_warmupTrigger = "WarmUp";
    [SerializeField]
    public string m_fireTrigger = "Fire";

    //  UI
    [Header("UI")]
    [SerializeField]
    public string m_topGetString = string.Empty;
    [SerializeField]
    public string m_bottomGetString = string.Empty;

    [SerializeField]
    public string m_topOutOfAmmoString = string.Empty;
    [SerializeField]
    public string m_bottomOutOfAmmoString = string.Empty;

    [SerializeField]
    public bool m_showOutOfAmmo = true;


    [Header("Physics")]
    [SerializeField]
    public float m_minCarSlowdown = 1.0f;
    [SerializeField]
    public float m_carSlowdownTime = 5.0f;
    [SerializeField]
    public float m_carSpeedWhenCarrying = 1.0f;

    //  Other
    [Header("Other")]
    public int m_tokenCost = 1;

    /// <summary>
    /// Hashes the asset name on first read. Each UTF-16 char becomes two bytes, so a 3-char name
    /// gives a 6-byte array that Crc32.Compute turns into the cached value. Because 0 means not
    /// computed, a name that hashes to 0 is recomputed on every read, and renaming the asset after
    /// the first read keeps the old hash.
    /// </summary>
    public uint CRC {
        get {
            if (m_crc == 0) {
                byte[] bytes = new byte[name.Length * sizeof(char)];
                System.Buffer.BlockCopy(name.ToCharArray(), 0, bytes, 0, bytes.Length);
                m_crc = Crc32.Compute(bytes);
            }

            return m_crc;
        }
    }
}
