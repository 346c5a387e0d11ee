/*
 * Holds per-match reward state next to inspector-set reward definitions: coin, gem and XP amounts,
 * the killer, the cars killed and the pending reward instances. Setting CoinReward also copies the
 * value to the Playfab manager's LastScore. Clear resets all of this state, including Bootstrap's
 * killer definition.
 */
using System;
using I2.Loc;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class RewardManager : MonoBehaviour
{
    [HeaderAttribute("Rewards")]
    public RewardDefinition m_youKilledReward;
    public RewardDefinition m_killedByReward;
    public RewardDefinition m_pointsReward;
    public RewardDefinition m_rewardXP;
    public RewardList[] m_rewardListList;

    private int m_coinReward;
    public int GemReward;
    public int XPReward;
    public int XPPerKill;

    private CarInstanceDefinition m_killer;
    public List<CarInstanceDefinition> Killed = new List<CarInstanceDefinition>();

    [HideInInspector]
    public List<RewardInstance> m_rewardsToGive = new List<RewardInstance>();
    
    public int CoinReward
    {
        get { return m_coinReward; }
        set
        {
            m_coinReward = value;
            Bootstrap.Instance.PlayfabManager.LastScore = value;
        }
    }

    public CarInstanceDefinition Killer
    {
        get { return m_killer; }
        set { m_killer = value; }
    }

    public void AddCarKilled(CarInstanceDefinition definition)
    {
        // Kills are ignored until the tutorial is done, but when Bootstrap.Instance is null the
        // kill is still recorded.
        if (Bootstrap.Instance != null && !Bootstrap.Instance.PlayfabManager.DoneTutorial)
            return;

        Killed.Add(definition);
        // This counts every recorded kill, so Give is called again on each kill from the fifth one
        // on.
        if (Killed.Count >= 5)
            Achievement.Give(Achievement.CAPABLE_CRUSHER);
    }

    public void Clear()
    {
        Killer = null;
        Killed.Clear();
        m_rewardsToGive.Clear();
        Bootstrap.Instance.m_killerDefinition = null;
        // The chained assignment sends 0 through the CoinReward setter, which resets LastScore as
        // well.
        CoinReward = GemReward = XPReward = 0;
    }
}
