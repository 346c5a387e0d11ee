using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An upgrade bought in a match: functions that change the car's values by slot, optional
/// particles, sounds, and an optional duration. Levels chain through m_prerequisite and
/// m_nextLevel.
/// </summary>
public class Upgrade : ScriptableObject
{
	[Serializable]
	public class UpgradeFunction
	{
		public enum Slot
		{
			BoostTime,
			MaxSpeed,
			AccelTime,
			Score,
			Armour,
			Regen,
		}

		public enum Function
		{
			Add,
			Multiply,
		}

		public Slot m_slot;
		public Function m_function;
		public float m_value;
	}

	public enum ParticleAttachPoint
	{
		Body,
		Brakelights,
		Wheels,
	}

	public string m_nameString;

	[Header("Server")]
	public int m_serverID;
	public int m_serverLevel;

	[Header("Levels")]
	public Upgrade m_prerequisite;
	public Upgrade m_nextLevel;

	[Header("Function")]
	public List<UpgradeFunction> m_functions = new List<UpgradeFunction>();
	/// <summary>
	/// Seconds the upgrade lasts; 0 means it lasts the whole match.
	/// </summary>
	public float m_time;

	[Header("Visual")]
	public Transform m_particles;
	public ParticleAttachPoint m_attachPoint;

	[Header("Audio")]
	public MasterAudioLink m_equipAudioLink;
	public MasterAudioLink m_loopAudioLink;
	public MasterAudioLink m_durationEndAudioLink;

	private uint m_crc;

	/// <summary>
	/// Stable id from the asset name, worked out as WeaponProperties.CRC is.
	/// </summary>
	public uint CRC
	{
		get
		{
			if (m_crc == 0)
			{
				byte[] bytes = new byte[name.Length * sizeof(char)];
				Buffer.BlockCopy(name.ToCharArray(), 0, bytes, 0, bytes.Length);
				m_crc = Crc32.Compute(bytes);
			}
			return m_crc;
		}
	}
}
