/*
 * Holds a car make's definition and turns it into a PlayFab catalog entry. The entry can be
 * written as a JSON text block or built as an admin CatalogItem. Both paths share GetCustomData,
 * which packs the body and component rarities, bitmask summaries, points, suspension letters and
 * the item rarity into a JSON string. ToJSString gives a smaller object literal built from the
 * same bitmask helpers.
 */
using PlayFab.AdminModels;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CarMakeAndModel : ScriptableObject
{
	public enum ShopCategory
	{
		Compact,
		Sedan,
		Utility,
		OldSchool,
		Sports,
		Disallow,
		Emergency,
		Race
	}

	[Serializable]
	public class ComponentItem
	{
		public string m_path;

		public InventoryManager.ComponentRarity m_rarity;
	}

	[Serializable]
	public class ComponentList
	{
		public bool m_required;

		public List<ComponentItem> m_components;
	}

	public string m_chassis;

	[Header("Properties")]
	public string m_localisationName;

	public int m_points;

	public Sprite m_brandLogo;

	public InventoryManager.ComponentRarity m_rarity;

	/// <summary>
	/// Set to leave the car out of PropCarMakeModelList.GetPlayfabCatalogItems. The text export
	/// still writes it.
	/// </summary>
	public bool m_ignoreAndDontUpload;

	public List<PerkDefinition> m_alwaysGivePerks;

	public string m_audioKey;

	public bool m_allowSpecial;

	public bool m_allowRare;

	public bool m_allowLegendary;

	public ShopCategory m_shopCategory;

	public List<ComponentItem> m_bodyData;

	public List<ComponentList> m_components;

	/// <summary>
	/// These three flags become the N, L and R letters of the Suspension field.
	/// GetPlayfabCatalogItem throws if all of them are off.
	/// </summary>
	public bool m_allowLowered = true;

	public bool m_allowNormal = true;

	public bool m_allowRaised = true;

	public int m_weighting = 100;

	public string m_sirenAudioKey = string.Empty;

	[Header("Rarities")]
	public bool m_allowCommon = true;

	/// <summary>
	/// Written as-is into MinPts and MaxPts, so -1 goes through unchanged.
	/// </summary>
	public int m_minPoints = -1;

	public int m_maxPoints = -1;

	/// <summary>
	/// -1 means no forced colour, and the ForceColor field is then left out of the custom data.
	/// </summary>
	public int m_forceColor = -1;

	/// <summary>
	/// Builds a bitmask of the body rarities present: Common 1, Special 2, Rare 4. Any other rarity
	/// adds no bit. For example, Common, Rare, Rare gives 5.
	/// </summary>
	private int GetBodyIndex()
	{
		int num = 0;
		foreach (ComponentItem body in m_bodyData)
		{
			switch (body.m_rarity)
			{
			case InventoryManager.ComponentRarity.Common:
				num |= 1;
				break;
			case InventoryManager.ComponentRarity.Special:
				num |= 2;
				break;
			case InventoryManager.ComponentRarity.Rare:
				num |= 4;
				break;
			}
		}
		return num;
	}

	/// <summary>
	/// Builds a JSON array with one bitmask per component slot: 1 if the slot is optional, then 2,
	/// 4 and 8 for Common, Special and Rare parts. For example, a required slot with Common and
	/// Special parts and an optional slot with a Rare part give "[6,9]". No slots give "[]".
	/// </summary>
	private string GetComponentIndexString()
	{
		string text = "[";
		for (int i = 0; i < m_components.Count; i++)
		{
			if (i != 0)
			{
				text += ",";
			}
			int num = 0;
			if (!m_components[i].m_required)
			{
				num |= 1;
			}
			foreach (ComponentItem component in m_components[i].m_components)
			{
				switch (component.m_rarity)
				{
				case InventoryManager.ComponentRarity.Common:
					num |= 2;
					break;
				case InventoryManager.ComponentRarity.Special:
					num |= 4;
					break;
				case InventoryManager.ComponentRarity.Rare:
					num |= 8;
					break;
				}
			}
			text += num;
		}
		text += "]";
		return text;
	}

	/// <summary>
	/// Builds the custom data JSON by concatenating strings. Body holds one rarity character per
	/// body, and Components holds one string of rarity characters per slot. When stringize is true,
	/// every quote is escaped so the whole object can sit inside a JSON string value.
	/// </summary>
	private string GetCustomData(bool stringize)
	{
		string bodyRarities = string.Empty;
		for (int i = 0; i < m_bodyData.Count; i++)
		{
			bodyRarities += InventoryManager.RarityToChar(m_bodyData[i].m_rarity);
		}
		string componentsJson = "\"Components\":[";
		for (int j = 0; j < m_components.Count; j++)
		{
			string componentRarities = string.Empty;
			if (j != 0)
			{
				componentRarities += ",";
			}
			componentRarities += "\"";
			for (int k = 0; k < m_components[j].m_components.Count; k++)
			{
				componentRarities += InventoryManager.RarityToChar(m_components[j].m_components[k].m_rarity);
			}
			componentRarities += "\"";
			componentsJson += componentRarities;
		}
		componentsJson += "]";
		int bodyIndex = GetBodyIndex();
		string componentIndexString = GetComponentIndexString();
		string suspensions = string.Empty;
		if (m_allowNormal)
		{
			suspensions += "N";
		}
		if (m_allowLowered)
		{
			suspensions += "L";
		}
		if (m_allowRaised)
		{
			suspensions += "R";
		}
		// The first allowed rarity wins, in the order Common, Rare, Special, Legendary. This
		// differs from the C, S, R, L order of GetPermissions. If none is allowed, the rarity
		// stays empty.
		string rarity = string.Empty;
		if (m_allowCommon)
		{
			rarity = "C";
		}
		else if (m_allowRare)
		{
			rarity = "R";
		}
		else if (m_allowSpecial)
		{
			rarity = "S";
		}
		else if (m_allowLegendary)
		{
			rarity = "L";
		}
		string json = "{\"Body\":\"" + bodyRarities + "\", " + componentsJson + ", \"BodyIndex\":" + bodyIndex + ", \"ComponentIndex\":" + componentIndexString + ", \"Points\": " + m_points + ", \"MinPts\":" + m_minPoints + ", \"MaxPts\": " + m_maxPoints + ", \"Suspension\": \"" + suspensions + "\", \"ShopCategory\": \"" + m_shopCategory.ToString() + "\", \"Rarity\": \"" + rarity + "\"";
		if (m_forceColor != -1)
		{
			json = json + ", \"ForceColor\":" + m_forceColor;
		}
		if (m_alwaysGivePerks.Count != 0)
		{
			string forcedPerks = string.Empty;
			for (int l = 0; l < m_alwaysGivePerks.Count; l++)
			{
				if (l != 0)
				{
					forcedPerks += ",";
				}
				// Perks are named by their asset names, joined by commas into one string.
				forcedPerks += m_alwaysGivePerks[l].name;
			}
			json = json + ", \"ForcePerks\":\"" + forcedPerks + "\"";
		}
		json += "}";
		if (stringize)
		{
			json = json.Replace("\"", "\\\"");
		}
		return json;
	}

	/// <summary>
	/// Writes one catalog entry as indented JSON lines ending in "}," so entries can be written in
	/// a row. The item class follows the same order as the custom data rarity and is Common when no
	/// rarity is allowed. Unlike GetPlayfabCatalogItem, it does no suspension check.
	/// </summary>
	public void ExportToPlayfab(StreamWriter sr)
	{
		string itemClass = "Common";
		if (m_allowCommon)
		{
			itemClass = "Common";
		}
		else if (m_allowRare)
		{
			itemClass = "Rare";
		}
		else if (m_allowSpecial)
		{
			itemClass = "Special";
		}
		else if (m_allowLegendary)
		{
			itemClass = "Legendary";
		}
		sr.WriteLine("\t\t{");
		sr.WriteJSONString("ItemId", "CAR_" + base.name);
		sr.WriteJSONString("ItemClass", itemClass);
		sr.WriteJSONInt("CatalogVersion", 1);
		sr.WriteJSONString("DisplayName", base.name);
		sr.WriteJSONNull("Description");
		sr.WriteJSONNull("VirtualCurrencyPrices");
		sr.WriteJSONNull("RealCurrencyPrices");
		sr.WriteJSONNull("Tags");
		sr.WriteJSONNull("CustomData");
		sr.WriteJSONNull("Consumable");
		sr.WriteJSONNull("Container");
		sr.WriteJSONNull("Bundle");
		sr.WriteJSONBool("CanBecomeCharacter", false);
		sr.WriteJSONBool("IsStackable", false);
		sr.WriteJSONBool("IsTradable", false);
		sr.WriteJSONNull("ItemImageUrl");
		sr.WriteJSONBool("IsLimitedEdition", false);
		sr.WriteJSONInt("InitialLimitedEditionCount", 0);
		// The escaped form is used here because the custom data is written as a string value
		// inside the exported JSON.
		sr.WriteJSONString("CustomData", GetCustomData(true));
		sr.WriteLine("\t\t},");
	}

	/// <summary>
	/// Lists every allowed rarity as a letter in the order C, S, R, L. For example, Common and
	/// Legendary give "CL", and none give an empty string.
	/// </summary>
	public string GetPermissions()
	{
		string text = string.Empty;
		if (m_allowCommon)
		{
			text += "C";
		}
		if (m_allowSpecial)
		{
			text += "S";
		}
		if (m_allowRare)
		{
			text += "R";
		}
		if (m_allowLegendary)
		{
			text += "L";
		}
		return text;
	}

	public CatalogItem GetPlayfabCatalogItem()
	{
		// A car with no suspension option stops the catalog build. The asset name is logged before
		// the exception.
		if (!m_allowLowered && !m_allowRaised && !m_allowNormal)
		{
			Debug.LogError(base.name + " has no suspension allowed!");
			throw new ArgumentException();
		}
		CatalogItem catalogItem = new CatalogItem();
		string itemClass = "Common";
		if (m_allowCommon)
		{
			itemClass = "Common";
		}
		else if (m_allowRare)
		{
			itemClass = "Rare";
		}
		else if (m_allowSpecial)
		{
			itemClass = "Special";
		}
		else if (m_allowLegendary)
		{
			itemClass = "Legendary";
		}
		catalogItem.ItemId = "CAR_" + base.name;
		catalogItem.ItemClass = itemClass;
		catalogItem.DisplayName = base.name;
		catalogItem.CanBecomeCharacter = false;
		catalogItem.IsStackable = false;
		catalogItem.IsTradable = false;
		catalogItem.IsLimitedEdition = false;
		catalogItem.InitialLimitedEditionCount = 0;
		// Passed unescaped because the CatalogItem is serialized as an object, not written as JSON
		// text.
		catalogItem.CustomData = GetCustomData(false);
		return catalogItem;
	}

	/// <summary>
	/// Builds an object literal with unquoted keys. MinPts and MaxPts are quoted, so they come out
	/// as strings, while Points stays a number.
	/// </summary>
	public string ToJSString()
	{
		string text = "{ BodyIndex: " + GetBodyIndex() + ", ComponentIndex: " + GetComponentIndexString() + ", Points: " + m_points;
		text = text + ", LocName: \"" + m_localisationName + "\"";
		text = text + ", RarityPerms: \"" + GetPermissions() + "\"";
		text = text + ", MinPts: \"" + m_minPoints + "\"";
		text = text + ", MaxPts: \"" + m_maxPoints + "\"";
		return text + "}";
	}
}
