using UnityEngine;

/// <summary>
/// Tuning asset shared by smashables of one kind: how the debris flies and fades, how the prop
/// grows back, and the token and gem collectibles it can drop.
/// </summary>
public class SmashableProperties : ScriptableObject
{
	[Header("Rewards")]
	public bool m_allowRewards = true;
	public ForceEffect m_hitForceEffect;
	public CollectibleProperties m_tokenProps;
	public Transform m_tokenEffect;
	public CollectibleProperties m_gemProps;
	public Transform m_gemEffect;

	[Header("Debris")]
	public MinMax m_debrisDirectionForceMultiplier;
	public MinMax m_debrisDirectionJitter;
	public MinMax m_rotationJitter;
	public MinMax m_explosiveForce;
	public float m_explosiveForceRadius = 5f;
	public MinMax m_debrisTime;
	public AnimationCurve m_debrisScale;
	public float m_whiteFlashTime = 0.1f;
	public Material m_whiteFlashMaterial;

	[Header("Respawn")]
	public float m_respawnAnimationTime = 0.5f;
	public AnimationCurve m_respawnScale;
}
