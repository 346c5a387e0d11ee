using UnityEngine;

/// <summary>
/// One kind of end-of-match reward. When more bonus rewards arrive than the results screen shows,
/// the highest m_priority are kept.
/// </summary>
public class RewardDefinition : ScriptableObject
{
	/// <summary>
	/// Positions in the server's reward message: the bonus values run from First to 9, and value
	/// First + n is looked up in reward list n.
	/// </summary>
	public enum ServerIndex
	{
		First = 2,
	}

	public int m_priority;
}
