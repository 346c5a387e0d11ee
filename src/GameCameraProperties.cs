using UnityEngine;

/// <summary>
/// Framing of the match camera for one screen orientation: where it sits behind its target and
/// where it looks (both in the target's yaw frame), its field of view, how fast it catches up,
/// the swipe steering sensitivity that suits the framing, and where it drifts to once its car has
/// stood still for a while.
/// </summary>
public class GameCameraProperties : ScriptableObject
{
	public Vector3 m_offset = new Vector3(0f, 14f, -10f);
	public Vector3 m_lookOffset = Vector3.zero;
	public float m_fieldOfView = 50f;
	/// <summary>
	/// Rates per second at which the followed point and the yaw close the gap to the target's.
	/// </summary>
	public float m_followRate = 6f;
	public float m_turnRate = 3f;
	public float m_swipeSensitivity = 1f;

	[Header("Idling")]
	public float m_idleMaxSpeedFactor = 0.05f;
	public float m_idleDelay = 3f;
	public float m_idleBlendTime = 2f;
	public Vector3 m_idleOffset = new Vector3(0f, -4f, 3f);
}
