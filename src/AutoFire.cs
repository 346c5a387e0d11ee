using UnityEngine;

/// <summary>
/// The auto-fire switch of the match HUD. While it is on, the local player's car fires its weapon
/// at the closest enemy whenever the weapon has ammo and is neither firing nor reloading.
/// m_onIndicator is shown while it is on.
/// </summary>
public class AutoFire : MonoBehaviour
{
	[SerializeField] private GameObject m_onIndicator;

	private bool m_on;

	void OnEnable()
	{
		if (m_onIndicator != null)
			m_onIndicator.SetActive(m_on);
	}

	public void Toggle()
	{
		m_on = !m_on;
		if (m_onIndicator != null)
			m_onIndicator.SetActive(m_on);
	}

	void Update()
	{
		Car car = Car.LocalPlayerCar;
		if (!m_on || car == null || car.IsDead || !car.InputEnabled || car.Weapon == null || !car.Weapon.HasAmmo || car.IsFiring || car.IsReloading)
			return;

		Car target = car.ClosestEnemy();
		if (target != null)
			car.Weapon.FireAt(target);
	}
}
