/*
 * Braking settings asset: swipe distance and time ranges, a brake curve, the maximum swipe angle,
 * the brake duration and a crunched flag.
 */
using UnityEngine;

public class PropCarBraking : ScriptableObject
{
	public MinMax m_swipeDistance;

	public MinMax m_swipeTime;

	[Header("Physics")]
	public AnimationCurve m_brakeCurve;

	[Header("Input")]
	public float m_swipeMaxAngle = 15f;

	public float m_brakeTime = 1f;

	public bool m_crunched = true;
}
