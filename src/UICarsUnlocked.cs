/*
 * Rebuilds a grid of car brand logos each time the object is enabled, cloning a hidden template
 * once for every car definition not flagged to be ignored. Cars are ordered by their localisation
 * key. Each clone gets the unlocked or locked material depending on whether the player has found
 * that car. The heading and the public completion ratio both come from the same unlocked and
 * non-ignored counts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UICarsUnlocked : MonoBehaviour 
{
	[SerializeField] private PropCarMakeModelList m_makeList;
	[SerializeField] private GameObject m_carLogo;
	[SerializeField] private Material m_lockedMaterial;
	[SerializeField] private Material m_unlockedMaterial;
	[SerializeField] private Text m_heading;

	/// <summary>
	/// Clones made by the previous OnEnable; they are destroyed and the list cleared before
	/// rebuilding, so logos do not accumulate.
	/// </summary>
	private List<GameObject> m_cars = new List<GameObject>();

	public float m_completionRatio;
	
	private void OnEnable()
	{
		m_carLogo.SetActive(false);

		foreach (var car in m_cars)
		{
			Destroy(car);
		}

		m_cars.Clear();

		int unlockedCount = 0;
		int ignoredCount = 0;

		CarMakeAndModel[] carsInManufacturerLogoOrder = new CarMakeAndModel[m_makeList.m_carDefinitionList.Count];
		m_makeList.m_carDefinitionList.CopyTo(carsInManufacturerLogoOrder);

		IEnumerable<CarMakeAndModel> carsInAlphabeticalOrder = carsInManufacturerLogoOrder.OrderBy(w => w.m_localisationName);

		foreach (var car in carsInAlphabeticalOrder)
		{
			if (car.m_ignoreAndDontUpload)
			{
				ignoredCount++;
				continue;
			}

			var logo = Instantiate(m_carLogo, m_carLogo.transform.parent, false);

			logo.transform.GetChild(0).GetComponent<Image>().sprite = car.m_brandLogo;

			if (Bootstrap.Instance.PlayfabManager.HasFoundCar(car.name))
			{
				logo.GetComponent<Image>().material = m_unlockedMaterial;
				logo.transform.GetChild(0).GetComponent<Image>().color = Color.white;
				unlockedCount++;
			}
			else
			{
				logo.GetComponent<Image>().material = m_lockedMaterial;
			}

			logo.SetActive(true);

			m_cars.Add(logo);
		}

		m_heading.text  = string.Format(I2.Loc.ScriptLocalization.Get("Cars Unlocked Count") , unlockedCount.ToString() , (m_makeList.m_carDefinitionList.Count - ignoredCount).ToString());

		// Unlocked share of non-ignored cars, e.g. 30 definitions with 2 ignored and 7 unlocked
		// gives 7 / 28 = 0.25.
		m_completionRatio = ((float)unlockedCount / (float)(m_makeList.m_carDefinitionList.Count - ignoredCount));
	}
}
