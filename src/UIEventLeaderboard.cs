/*
 * Builds the event leaderboard rows from the current timed event: a top-ten list and, when the
 * local player has a positive score and a position above 10, a second list of rows around them.
 * OnEnable removes earlier rows, hides both templates and shows a loading swirl.
 * SetUpLeaderboards, called once the leaderboard data has loaded, hides the swirl and clones a
 * template row per entry. Scores are formatted by the event's UI statistic, the local player's row
 * gets a red tint, and other odd rows are darkened for banding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEventLeaderboard : MonoBehaviour
{
    /// <summary>
    /// Row cloned for each top-ten entry; it stays inactive so only clones appear.
    /// </summary>
    [SerializeField]
    private UIEventLeaderboardEntry m_template;
    [SerializeField]
    private GameObject m_loadingSwirl;

    [Header("My Ranking LB")]
    [SerializeField]
    private GameObject m_myRankingLeaderboard;
    [SerializeField]
    private UIEventLeaderboardEntry m_template2;

    List<UIEventLeaderboardEntry> m_leaderboard = new List<UIEventLeaderboardEntry>();
    List<UIEventLeaderboardEntry> m_leaderboard2 = new List<UIEventLeaderboardEntry>();

    private void OnEnable()
    {
        // Templates are hidden so they never show as an extra blank row.
        m_template.gameObject.SetActive(false);
        m_template2.gameObject.SetActive(false);

        foreach (UIEventLeaderboardEntry l in m_leaderboard)
        {
            Destroy(l.gameObject);
        }

        foreach (UIEventLeaderboardEntry l in m_leaderboard2)
        {
            Destroy(l.gameObject);
        }

        m_leaderboard.Clear();
        m_leaderboard2.Clear();

        // The swirl stays on until SetUpLeaderboards runs after a successful load.
        m_loadingSwirl.SetActive(true);
        // The surrounding-ranks panel stays hidden unless SetUpLeaderboards finds the player
        // outside the top ten.
        m_myRankingLeaderboard.SetActive(false);
    }

    public void SetUpLeaderboards()
    {
        // Clearing first makes repeated calls replace the rows rather than append to them.
        foreach (UIEventLeaderboardEntry l in m_leaderboard)
        {
            Destroy(l.gameObject);
        }
        m_leaderboard.Clear();

        m_loadingSwirl.SetActive(false);

        for (int i = 0; i < Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard.Count; i++)
        {
            // Cloning into the template's parent with local placement lets the parent's layout
            // position the rows.
            UIEventLeaderboardEntry e = Instantiate(m_template, m_template.transform.parent, false);
            e.m_name.text = Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard[i].DisplayName;
            // Positions are shown one higher than stored, so an entry with Position 0 reads "#1".
            e.m_position.text = "#" + (Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard[i].Position + 1).ToString();
            // Formatting conversion
            if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.Distance)
            {
                // Distance values are divided by 200 and shown with two decimals plus " mi.", e.g.
                // 1050 becomes "5.25 mi."; the outer {0:n0} receives a string, so it leaves that
                // text as is.
                e.m_score.text = string.Format("{0:n0}", ((Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard[i].StatValue / 200f)).ToString("F2")) + " mi.";
            }
            else if(Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.RaceLapTime)
            {
                // Lap-time values are divided by 100 before FormatTime, e.g. 6543 becomes 65.43.
                e.m_score.text = RaceManager.FormatTime( ((Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard[i].StatValue / 100f)));
            }
            else
            {
                // Other statistics show as whole numbers with group separators, e.g. 12345 becomes
                // "12,345" in an English culture.
                e.m_score.text = string.Format("{0:n0}", (Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard[i].StatValue));
            }

            // A matching PlayFab ID marks the local player's row; clearing the material lets the
            // Image fall back to the default UI material under the flat red tint.
            if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.Top10Leaderboard[i].PlayFabId == Bootstrap.Instance.PlayfabManager.PlayFabID)
            {
                e.m_backingImage.color = new Color(1, 0.2f, 0.275f);
                e.m_backingImage.material = null;
            }
            else if (i % 2 == 1)
            {
                // Other odd-indexed rows are darkened 20% toward black, giving alternating bands.
                e.m_backingImage.color = Color.Lerp(e.m_backingImage.color, Color.black, 0.2f);
            }
            e.gameObject.SetActive(true);
            m_leaderboard.Add(e);
        }

        // Repeat for surrounding 10 leaderboards
        if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.MyLeaderboardScore > 0 && Bootstrap.Instance.TimedEventsManager.CurrentEvent.MyLeaderboardPosition > 10)
        {
            // The surrounding list is rebuilt on each call.
            foreach (UIEventLeaderboardEntry l in m_leaderboard2)
            {
                Destroy(l.gameObject);
            }
            m_leaderboard2.Clear();
            // A player with no positive score or a position of 10 or less sees only the top list.
            m_myRankingLeaderboard.SetActive(true);


            // These rows use the same formatting and tinting rules as the top list but clone
            // m_template2 into its own parent.
            for (int i = 0; i < Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard.Count; i++)
            {
                UIEventLeaderboardEntry e = Instantiate(m_template2, m_template2.transform.parent, false);
                e.m_name.text = Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard[i].DisplayName;
                e.m_position.text = "#" + (Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard[i].Position + 1).ToString();
                if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.Distance)
                {
                    e.m_score.text = string.Format("{0:n0}", ((Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard[i].StatValue / 200f)).ToString("F2")) + " mi.";
                }
                else if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.RaceLapTime)
                {
                    e.m_score.text = RaceManager.FormatTime(((Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard[i].StatValue / 100f)));
                }
                else
                {
                    e.m_score.text = string.Format("{0:n0}", (Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard[i].StatValue));
                }
                if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.My10Leaderboard[i].PlayFabId == Bootstrap.Instance.PlayfabManager.PlayFabID)
                {
                    e.m_backingImage.color = new Color(1, 0.2f, 0.275f);
                    e.m_backingImage.material = null;
                }
                else if (i % 2 == 1)
                {
                    e.m_backingImage.color = Color.Lerp(e.m_backingImage.color, Color.black, 0.2f);
                }

                e.gameObject.SetActive(true);
                m_leaderboard2.Add(e);
            }
        }

    }
}
