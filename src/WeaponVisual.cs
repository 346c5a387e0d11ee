using UnityEngine;

/// <summary>
/// The hook-ups of a weapon's model, read by WeaponInstance and the tracers: where shots leave
/// the barrels, the turret part that turns towards the target, the ammo meshes that go dark as
/// ammo is spent, the animator and the cool-down particles.
/// </summary>
public class WeaponVisual : MonoBehaviour
{
	public Transform[] m_spawnTransforms;
	public Transform m_rotatorTransform;
	public Transform m_instaniateTapParent;
	public Transform m_instantiateFireVisualParent;
	public Transform[] m_ammoVisualTransforms;
	public Animator m_animator;
	public ParticleSystem m_cooldownSystem;
	/// <summary>
	/// Set on weapons whose ammo is counted on screen.
	/// </summary>
	public Sprite m_ammoUI;
}
