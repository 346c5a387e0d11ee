using System;

/// <summary>
/// One reward earned in a match: what it is, the count it was earned for, and its multiplier.
/// </summary>
[Serializable]
public class RewardInstance
{
	public RewardDefinition m_reward;
	public int m_multiplier;
	public int m_whatYouDid;
	public int m_playersInGame;
}
