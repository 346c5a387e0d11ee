using UnityEngine;

/// <summary>
/// The leader bonus a LeaderBonusManager hands out; its timing and reward come from the server
/// (RegisterReward).
/// </summary>
public class LeaderBonus : ScriptableObject
{
}
