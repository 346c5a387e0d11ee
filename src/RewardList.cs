using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rewards for one bonus value of the server's reward message, each for one exact value.
/// </summary>
public class RewardList : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public int m_value;
		public RewardDefinition m_reward;
	}

	public List<Entry> m_rewards = new List<Entry>();

	/// <summary>
	/// Null when no entry has the value.
	/// </summary>
	public RewardDefinition FindWithValue(int value)
	{
		Entry entry = m_rewards.Find(e => e.m_value == value);
		return entry == null ? null : entry.m_reward;
	}
}
