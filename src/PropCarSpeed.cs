/*
 * Speed settings asset: the speed curve, acceleration time and maximum velocity, plus wheel turn,
 * skid cutoff and spin values.
 */
using UnityEngine;

public class PropCarSpeed : ScriptableObject
{
	[Header("Physics")]
	public AnimationCurve m_speedCurve;

	public float m_accelerationTime = 1f;

	public float m_maxVelocity = 16f;

	[Header("Visual")]
	public float m_wheelTurnRate = 160f;

	public float m_skidCutoff = 0.9f;

	public float m_wheelSpinMultiplier = 2f;
}
