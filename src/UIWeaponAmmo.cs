using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of ammo blips, one per shot. Spending greys out the last full blip; a refill restores
/// them all.
/// </summary>
public class UIWeaponAmmo : MonoBehaviour
{
	[SerializeField] private UIAmmoBlip m_template = null;

	private List<UIAmmoBlip> m_blips = new List<UIAmmoBlip>();
	private int m_ammo;

	/// <summary>
	/// Replaces the row with count full blips.
	/// </summary>
	public void SetUpAmmo(int count)
	{
		m_template.gameObject.SetActive(false);
		foreach (UIAmmoBlip blip in m_blips)
		{
			Destroy(blip.gameObject);
		}
		m_blips.Clear();

		for (int i = 0; i < count; i++)
		{
			UIAmmoBlip blip = Instantiate(m_template, m_template.transform.parent, false);
			blip.gameObject.SetActive(true);
			m_blips.Add(blip);
		}
		m_ammo = count;
	}

	/// <summary>
	/// Fills the row again; a different count sets the row up anew.
	/// </summary>
	public void Refill(int count)
	{
		if (count != m_blips.Count)
		{
			SetUpAmmo(count);
			return;
		}

		foreach (UIAmmoBlip blip in m_blips)
		{
			blip.StopAllCoroutines();
			blip.ResetAmmo();
		}
		m_ammo = count;
	}

	/// <summary>
	/// With no ammo left this does nothing.
	/// </summary>
	public void SpendAmmo()
	{
		if (m_ammo <= 0)
		{
			return;
		}
		m_ammo--;
		m_blips[m_ammo].SpendAmmo();
	}
}
