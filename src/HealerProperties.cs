/*
 * An asset holding the tuning for one healer weapon, read by HealerInstance and HealerRocket. It
 * sets the warm-up, reload and stagger timings, the projectile prefab and visuals, the speed ramp,
 * and the audio links.
 */
using UnityEngine;

/// <summary>
/// Healer properties scriptable object class.
/// </summary>
[CreateAssetMenu(menuName = "Drasatec/Healer")]
public class HealerProperties : ScriptableObject
{
	[SerializeField]
	public int m_maxHealProjectiles;
	[SerializeField]
	public int m_incrementHealCycle;
	[SerializeField]
	public int m_unitsPerHealProj;

	[SerializeField]
	public float m_warmUpTime;      // heal wind-up time
	[SerializeField]
	public float m_reloadTime;      // heal reload time
	[SerializeField]
	public float m_delayBetweenHeals;
	[SerializeField]
	public GameObject m_projectilePrefab;
	[SerializeField]
	public Transform m_healerVisual;
	[SerializeField]
	public Transform m_hitExplosion;

	/// <summary>
	/// The rocket's speed is this value times m_projectileSpeedCurve, sampled at elapsed time
	/// divided by m_projectileSpeedUpTime. After the speed-up time, the rocket flies at this value.
	/// </summary>
	[SerializeField]
	public float m_projectileMaxSpeed;
	[SerializeField]
	public AnimationCurve m_projectileSpeedCurve;
	[SerializeField]
	public float m_projectileSpeedUpTime;

	[MasterAudioBusGroup("Combat")]
	[SerializeField]
	public MasterAudioLink m_deployAudioLink;
	[MasterAudioBusGroup("Combat")]
	[SerializeField]
	public MasterAudioLink m_launchAudioLink;
	[MasterAudioBusGroup("Combat")]
	[SerializeField]
	public MasterAudioLink m_hitTargetAudioLink;
}
