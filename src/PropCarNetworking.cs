/*
 * Network settings asset: sync, score, smashable and ROI pulse send rates, teleport distance,
 * packet loss limits and catch-up tuning.
 */
using UnityEngine;

public class PropCarNetworking : ScriptableObject
{
	public float m_maxPacketloss = 1.5f;

	public float m_teleportDistance = 12f;

	public float m_syncFrequency = 0.1f;

	public float m_scoreSendFrequency = 1.5f;

	public float m_smashableSendFrequency = 1.5f;

	public float m_packetLossTurnSpeed = 180f;

	public float m_catchupSpeed = 0.15f;

	public float m_catchupBuffer = 0.3f;

	public float m_ROIPulseSendFrequency = 1.5f;
}
