/*
 * A ScriptableObject asset of collectible tuning values with no logic of its own. It holds
 * animation curves for a vertical bounce, sideways movement and a vertical bob, and MinMax ranges
 * for move distance, move time, angle jitter, alive time and bob speed. It also holds acceleration
 * amounts toward a car, flash timing given as a duration and a count, a car exclusion time, and
 * the prefab and transforms to spawn.
 */
using UnityEngine;

public class CollectibleProperties : ScriptableObject {
	[SerializeField]
	public AnimationCurve			m_yBounce				= null;
    [SerializeField]
    public float                    m_yBouncefactor;
    [SerializeField]
	public MinMax					m_moveDistance			= null;
	[SerializeField]
	public AnimationCurve			m_xMove					= null;
    [SerializeField]
    public MinMax                   m_moveTime;
    [SerializeField]
    public MinMax                   m_smashableAngleJitter  = null;
    [SerializeField]
	public Collectible              m_collectiblePrefab     = null;
    [SerializeField]
    public Transform				m_collectEffect         = null;
    [SerializeField]
    public float                    m_accelerationTowardsCar;
	[SerializeField]
	public float                    m_fastAccelTowardsCar;
	[SerializeField]
	public MinMax                   m_aliveTime;
    [SerializeField]
	public float                    m_flashTime;
	[SerializeField]
	public int						m_numberOfFlashes;
	[SerializeField]
	public AnimationCurve			m_yBob					= null;
	[SerializeField]
	public MinMax					m_yBobSpeed;
	[SerializeField]
	public float					m_excludeCarTime;
	[SerializeField]
	public Transform				m_collectPlayOnCar = null;
}
