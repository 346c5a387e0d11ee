/*
 * Tuning asset for AI steering. It holds four turn rates, from slow to recovery, and the ray,
 * emergency and fast distances set in the editor.
 */
using UnityEngine;

public class PropCarAI : ScriptableObject
{
	[Header("Turn rates")]
	[SerializeField]
	public float m_slowTurn = 150f;

	[SerializeField]
	public float m_fastTurn = 350f;

	[SerializeField]
	public float m_emergencyTurn = 1500f;

	[SerializeField]
	public float m_recoveryTurn = 2500f;

	[Header("Distances")]
	[SerializeField]
	public float m_rayDistance = 10f;

	[SerializeField]
	public float m_emergencyDistance = 1.5f;

	[SerializeField]
	public float m_fastDistance = 5f;
}
