/*
 * Describes one perk as a ScriptableObject asset: display data, a category, a server/client scope,
 * and a list of items, each with a target area and additive and multiplicative values.
 */
using UnityEngine;
using System.Collections.Generic;

public class PerkDefinition : ScriptableObject
{
	public enum Category
	{
		General,
		Attack,
		Style,
		Bonus,
	}
	public enum ServerClient
	{
		ServerOnly,
		ClientOnly,
		ServerAndClient
	}
	[System.Serializable]
	public class PerkItem
	{
		public enum ApplyTo
		{
			Weapon,
			StartWith,
			DrivingStyle,
			Smashables,
			Economy,
			Damage,
			Speed,
			Minimap,
            Shield,
			BoostAmmo,
			Update,
			Score,
			BoostTime,
			BoostSpeed,
		}
		public ApplyTo m_applyTo;
		public string m_field;
		public float m_addValue;
		/// <summary>
		/// Defaults to 1, the neutral multiplication factor, so an item that sets only m_addValue
		/// can leave this alone.
		/// </summary>
		public float m_multiplyValue = 1.0f;
		public string m_weaponCheck;
		public PropCarSteering m_propSteering;
		public PropCarSpeed m_propSpeed;
	}

	[Header("Functionality")]
	public ServerClient m_serverClient;
	/// <summary>
	/// Initialised empty so a newly created asset has a non-null list.
	/// </summary>
	public List<PerkItem> m_perkItems = new List<PerkItem>();
    public int m_catalogVersion = 2;

	[Header("Display")]
	public string m_displayDescription;
    public GameObject m_mesh;
	public Color m_color;
    public LevelRewardProperties m_levelReward;
    public Category m_category;
    public bool m_isExclusive;
}
