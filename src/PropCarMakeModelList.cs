/*
 * Holds the list of car definitions, finds one by asset name, picks one at random and exports the
 * catalog.
 */
using PlayFab.AdminModels;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PropCarMakeModelList : ScriptableObject
{
	public List<CarMakeAndModel> m_carDefinitionList;

	/// <summary>
	/// Returns the first definition whose asset name matches exactly, or null if none does.
	/// </summary>
	public CarMakeAndModel Find(string name)
	{
		foreach (CarMakeAndModel carDefinition in m_carDefinitionList)
		{
			if (carDefinition.name == name)
			{
				return carDefinition;
			}
		}
		return null;
	}

	/// <summary>
	/// Range with an int excludes the maximum, so every index is valid. An empty list throws.
	/// </summary>
	public CarMakeAndModel Random()
	{
		return m_carDefinitionList[UnityEngine.Random.Range(0, m_carDefinitionList.Count)];
	}

	public void ExportToPlayfab(StreamWriter sr)
	{
		foreach (CarMakeAndModel carDefinition in m_carDefinitionList)
		{
			carDefinition.ExportToPlayfab(sr);
		}
	}

	/// <summary>
	/// Leaves out definitions flagged m_ignoreAndDontUpload, which ExportToPlayfab still writes. A
	/// definition with no suspension allowed throws and stops the whole list.
	/// </summary>
	public List<CatalogItem> GetPlayfabCatalogItems()
	{
		List<CatalogItem> list = new List<CatalogItem>();
		foreach (CarMakeAndModel carDefinition in m_carDefinitionList)
		{
			if (!carDefinition.m_ignoreAndDontUpload)
			{
				list.Add(carDefinition.GetPlayfabCatalogItem());
			}
		}
		return list;
	}
}
