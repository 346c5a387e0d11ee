/*
 * Collision settings asset: wall grind and turn ranges, velocity limits for wall kicks, and the
 * tilt limits past which the car is pushed back level at m_pushSpeed.
 */
using UnityEngine;

public class PropCarCollision : ScriptableObject
{
	[Header("Physics")]
	public MinMax m_grindOvershoot;

	public AnimationCurve m_wallTurnCurve;

	public MinMax m_wallTurnTime;

	public float m_maxVelocityReduce = 0.8f;

	public float m_waitToTurnOnEngine = 1f;

	public float m_wallRubSlowdown = 0.5f;

	public float m_minVelocityForWallKick = 4f;

	public float m_maxXZAngleForKick = 10f;

	[Header("Angle fix")]
	public float m_maxAngleX = 30f;

	public float m_maxAngleZ = 30f;

	public float m_pushAngleX = 25f;

	public float m_pushAngleZ = 25f;

	public float m_pushSpeed = 5f;
}
