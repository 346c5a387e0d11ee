/*
 * Counts down to a leader bonus reward: RegisterReward shows the bonus and arms a timer from a
 * server timestamp, and Update fills the UI bar and gives the bonus once the timer helper reports
 * it has run out.
 */
using UnityEngine;

public class LeaderBonusManager : MonoBehaviour
{
    public LeaderBonus m_leaderBonus;
    public UILeaderBonus m_UIElement;

    private float m_timeToNextReward;
    private float m_fullTimeToNextReward;

    private void Update()
    {
        if (m_timeToNextReward > 0)
        {
            // The fill is the elapsed share of the full time, so 4 s left of 10 gives 0.6.
            m_UIElement.SetTimerFill(1 - (m_timeToNextReward / m_fullTimeToNextReward));
        }

        if (MathExtensions.TimerTowardsZeroLazy(ref m_timeToNextReward))
        {
            m_UIElement.GiveBonus();
        }
    }

    public void RegisterReward(float fullTime, int serverTime, string reward, int rewardCount)
    {
        m_fullTimeToNextReward = fullTime;
        // Both timestamps are in milliseconds, so a target 5000 ms ahead of server time becomes 5
        // s.
        m_timeToNextReward = (serverTime - PhotonNetwork.ServerTimestamp) / 1000.0f;
        m_UIElement.ShowBonus(reward, rewardCount);
    }
}
