/*
 * A Unity asset that holds editable mission lists and the mission type definitions they are built
 * from, and turns each mission into a flat JSON object string. A definition's names look like
 * "key:text", where the text may hold "{index:name}" placeholders; a mission keeps only the key
 * plus sparse property hooks whose indices point into that definition's property list. A mission
 * is built from a definition: it copies the key and seeds a hook for each required property.
 * GetJSON must be given a definition whose property list matches those hook indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using I2.Loc;

public class MissionData : ScriptableObject
{
	[System.Serializable]
	public class Mission
	{
		public enum FailureType
		{
			None,
			ShootWeapon,
			GoIntoShop
		}

		public enum DisplayType
		{
			Wreck,
			Smash,
			Time,
			Distance
		}

		public enum RewardType
		{
			Coins,
			Gems,
			XP
		}

		public FailureType m_failCondition;
		public DisplayType m_displayType;

		public string m_type;

		[System.Serializable]
		public class PropHook
		{
			public int m_index;
			public int m_intValue;

			public string m_stringValue;
		}

		public List<PropHook> m_additionalProperties;

		public bool m_cumulative;

		[SerializeField]
		string m_tag = string.Empty;
		public int m_weighting = 100;

		public RewardType m_rewardType;
		public int m_rewardAmount;
		public string m_localisation;

		public Mission()
		{
		}

		public Mission(MissionTypeDefinition baseDef)
		{
			// The key is the part of the first name before its first ':', so "Smash:Break
			// {0:count}" gives "Smash".
			m_type = baseDef.m_names[0].Substring(0, baseDef.m_names[0].IndexOf(':'));

			ResetProperties(baseDef);
		}

		public string Tag
		{
			set { m_tag = value; }
		}

		/// <summary>
		/// An explicitly set tag wins; otherwise the first entry of tags that prefixes m_type is
		/// used, or "Other" if none does.
		/// </summary>
		public string GetTag(List<string> tags)
		{
			if (m_tag != string.Empty)
				return m_tag;

			return FindTag(m_type, tags);
		}

		public bool HasProp(int index)
		{
			foreach (PropHook p in m_additionalProperties)
			{
				if (p.m_index == index)
				{
					return true;
				}
			}
			return false;
		}

		public PropHook PropValue(int index)
		{
			foreach (PropHook p in m_additionalProperties)
			{
				if (p.m_index == index)
				{
					return p;
				}
			}
			return null;
		}

		/// <summary>
		/// Only the first hook with this index is removed.
		/// </summary>
		public void RemoveProp(int index)
		{
			for (int i = 0; i < m_additionalProperties.Count; ++i)
			{
				if (m_additionalProperties[i].m_index == index)
				{
					m_additionalProperties.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Updates the existing hook for this index in place, or appends a new one whose string
		/// value is left unset.
		/// </summary>
		public void SetPropValue(int index, int value)
		{
			for (int i = 0; i < m_additionalProperties.Count; ++i)
			{
				if (m_additionalProperties[i].m_index == index)
				{
					m_additionalProperties[i].m_intValue = value;
					return;
				}
			}

			m_additionalProperties.Add(new PropHook() { m_index = index, m_intValue = value });
		}

		public void SetPropValue(int index, string value)
		{
			for (int i = 0; i < m_additionalProperties.Count; ++i)
			{
				if (m_additionalProperties[i].m_index == index)
				{
					m_additionalProperties[i].m_stringValue = value;
					return;
				}
			}

			m_additionalProperties.Add(new PropHook() { m_index = index, m_stringValue = value });
		}

		public void ResetProperties(MissionTypeDefinition newDef)
		{
			// Discards any existing hooks. Each non-optional property at position i gets a hook
			// with m_index i, int value 1 and an empty string.
			m_additionalProperties = new List<PropHook>();
			for (int i = 0; i < newDef.m_additionalProperties.Count; ++i)
			{
				if (!newDef.m_additionalProperties[i].m_optional)
					m_additionalProperties.Add(new PropHook() { m_index = i, m_intValue = 1, m_stringValue = string.Empty });
			}
		}

		string FindTag(string tagType, List<string> tags)
		{
			foreach (string tag in tags)
			{
				// Matching is by prefix and in list order, so the tag "Smash" claims the type
				// "SmashCars" if it comes first.
				if (tagType.StartsWith(tag))
					return tag;
			}
			return "Other";
		}

		public string GetJSON(MissionTypeDefinition def, List<string> tags)
		{
			string JSON = "{";

			JSON = JSON + "\"Key\":\"" + m_type + "\",";

			// Each hook's JSON name and format come from def's property at the hook's m_index. Int
			// properties are written as bare numbers, and every other property type is written as
			// a quoted string.
			for (int i = 0; i < m_additionalProperties.Count; ++i)
			{
				JSON = JSON + "\"" + def.m_additionalProperties[m_additionalProperties[i].m_index].m_name + "\":";
				if (def.m_additionalProperties[m_additionalProperties[i].m_index].m_propertyType == MissionTypeDefinition.AdditionalProperty.PropertyType.Int)
					JSON = JSON + m_additionalProperties[i].m_intValue;
				else
					JSON = JSON + "\"" + m_additionalProperties[i].m_stringValue + "\"";
				if (i != m_additionalProperties.Count - 1)
					JSON = JSON + ",";
			}

			//cumulative? ^ at the end of the definition name means always cumulative
			string def_name = def.Matches(m_type);
			// def must have a name keyed by m_type, because the cumulative flag is read from that
			// name's trailing '^'.
			if (def_name.EndsWith("^"))
				JSON = JSON + ", \"Cumulative\":true";
			else
				JSON = JSON + ", \"Cumulative\":" + m_cumulative.ToString().ToLower();

			//removal on failure
			if (m_failCondition != FailureType.None)
				JSON = JSON + ", \"Fail\":\"" + m_failCondition.ToString() + "\"";

			//tag
			JSON = JSON + ",\"Tag\":\"" + GetTag(tags) + "\"";

			//weighting
			JSON = JSON + ",\"Weighting\":" + m_weighting.ToString();

			JSON += ",\"Localisation\":\"" + m_localisation + "\"";
            
			//display type
			JSON += ",\"DisplayType\":\"" + m_displayType.ToString() + "\"";

			// Reward Type
			JSON += ", \"RewardType\":\"";
			// Rewards are written as short codes: Coins as CN, Gems as GM, XP as XP.
			switch (m_rewardType)
			{
				case RewardType.Coins: JSON += "CN"; break;
				case RewardType.Gems: JSON += "GM"; break;
				case RewardType.XP: JSON += "XP"; break;
			}
			JSON += "\"";

			// Reward Amount
			JSON += ", \"RewardAmount\":" + m_rewardAmount.ToString();

			JSON += "}";

			return JSON;
		}
	}

	[System.Serializable]
	public class MissionTypeDefinition
	{
		[System.Serializable]
		public class AdditionalProperty
		{
			public enum PropertyType
			{
				Int,
				Colour,
				Weapon,
				Smashable
			}
			public string m_name;
			public bool m_optional;
			public PropertyType m_propertyType;
		}

		public List<string> m_names;

		public List<AdditionalProperty> m_additionalProperties;

		public MissionTypeDefinition()
		{
		}

		/// <summary>
		/// Returns the whole name whose text before its first ':' equals name exactly. Names
		/// without a colon are skipped, and null means no match.
		/// </summary>
		public string Matches(string name)
		{
			foreach (string n in m_names)
			{
				int sep = n.IndexOf(':');
				if (sep == -1)
					continue;
				if (name == n.Substring(0, sep))
					return n;
			}

			return null;
		}

		/// <summary>
		/// For the name "Smash:Break {0:count} {1:colour}" and index 1, the first placeholder
		/// "{0:count}" splits to index 0 and is skipped. The second, "{1:colour}", gives "colour".
		/// If nothing matches, the result is empty.
		/// </summary>
		public string GetPropName(string name, int index)
		{
			for (int i = 0; i < m_names.Count; ++i)
			{
				if (m_names[i].Substring(0, m_names[i].IndexOf(':')) != name)
					continue;

				int pos = 0;
				while (m_names[i].IndexOf('{', pos) != -1)
				{
					int start = m_names[i].IndexOf('{', pos);
					int end = m_names[i].IndexOf('}', pos);
					string prop = m_names[i].Substring(start, end - start + 1);
					string[] sections = prop.Substring(1, prop.Length - 2).Split(new char[] { ':' });
					if(int.Parse(sections[0]) != index)
					{
						pos = end + 1;
						continue;
					}

					return sections[1];
				}
			}

			return string.Empty;
		}
	}

	public List<MissionData.Mission> m_missions;
    public List<MissionData.Mission> m_randomMissions;
	public int m_maxMissionPerPeriod = 5;
	public string m_missionPeriodTime = "24:00:00"; // hh:mm:ss
	public int m_missionsToUnlockRaceCars = 25;
	public LanguageSource m_I2;
	public List<string> m_smashableTags;

	public List<MissionTypeDefinition> m_typeDefinitions;
	public List<string> m_tags;
	public bool m_upToDate;

	public MissionData()
	{
	}

	/// <summary>
	/// Uses the first type definition, so m_typeDefinitions must not be empty.
	/// </summary>
	public void AddNew()
	{
		m_missions.Add(new Mission(m_typeDefinitions[0]));
	}

	/// <summary>
	/// An unknown type falls back to the first definition with the key "Wreck". The tag is always
	/// set to the requested type, so GetTag returns it without consulting m_tags.
	/// </summary>
	public void AddNewRandom(string type)
	{
		MissionTypeDefinition def = Find(type);

		var missionType = type;
		if (def == null)
		{
			def = m_typeDefinitions[0];
			missionType = "Wreck";
        }
		var mission = new Mission(def) { Tag = type, m_type = missionType };
		m_randomMissions.Add(mission); 
	}

	/// <summary>
	/// Returns the first definition in list order that has a name matching this key, or null if
	/// none does.
	/// </summary>
	public MissionTypeDefinition Find(string name)
	{
		MissionTypeDefinition result = null;

		for (int i = 0; i < m_typeDefinitions.Count; ++i)
		{
			if (m_typeDefinitions[i].Matches(name) != null)
			{
				result = m_typeDefinitions[i];
				break;
			}
		}

		return result;
	}
}
