/*
 * Shows the local player's rank and score for the current timed event, then triggers the
 * leaderboard and prize panels. Update polls each frame until Bootstrap and a current event exist,
 * requests the leaderboard, and sets m_isSetUp to stop further requests. The load callback fills
 * in rank and score and calls SetUpLeaderboards and LeaderboardsSet, or clears m_isSetUp on
 * failure so Update requests again on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEventMyRank : MonoBehaviour
{
    [SerializeField]
    private Text m_myRank;
    [SerializeField]
    private Text m_myScore;
    [SerializeField]
    private Text m_myScoreHeading;
    [SerializeField]
    private GameObject m_loadingSwirl;

    [SerializeField]
    private UIEventLeaderboard m_eventLeaderboard;

    [SerializeField]
    private UIEventPrizeSetUp m_eventPrizes;

    private bool m_isSetUp;


    void OnEnable()
    {
        m_myRank.text = "-";
        m_myScore.text = "-";
        m_loadingSwirl.SetActive(true);

        // Resetting here makes every re-enable request fresh leaderboard data.
        m_isSetUp = false;

    }

    void Update()
    {
        if(m_isSetUp)
        {
            return;
        }

        if (Bootstrap.Instance == null)
        {
            return;
        }
        if (Bootstrap.Instance.TimedEventsManager.CurrentEvent == null)
        {
            return;
        }

        Bootstrap.Instance.TimedEventsManager.CurrentEvent.LoadLeaderboard(LeaderboardLoaded);
        // Set right after the request so Update does not send another while waiting for the
        // callback.
        m_isSetUp = true;
    }

    void LeaderboardLoaded(bool success)
    {
        // Bootstrap or the event can be gone by the time the callback runs; treating that as
        // failure keeps the code below from reading them.
        if(Bootstrap.Instance == null || Bootstrap.Instance.TimedEventsManager.CurrentEvent == null)
        {
            success = false;
        }

        if (success)
        {
            m_loadingSwirl.SetActive(false);

            int score = Bootstrap.Instance.TimedEventsManager.CurrentEvent.MyLeaderboardScore;
            // A score of -1 is shown as 0.
            if (score == -1)
            {
                score = 0;
            }

            // Position -1 shows the localized "Unranked"; any other position is shown as stored
            // with group separators, e.g. 1234 becomes "#1,234".
            if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.MyLeaderboardPosition == -1)
            {
                m_myRank.text = I2.Loc.ScriptLocalization.Get("Unranked");
            }
            else
            {
                m_myRank.text = "#" + string.Format("{0:n0}", (Bootstrap.Instance.TimedEventsManager.CurrentEvent.MyLeaderboardPosition));
            }

            // Formatting conversion
            if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.Distance)
            {
                m_myScore.text = string.Format("{0:n0}", ((score / 200f)).ToString("F2")) + " mi.";
            }
            else if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.RaceLapTime)
            {
                m_myScore.text = RaceManager.FormatTime((score / 100f));
            }
            else
            {
                m_myScore.text = string.Format("{0:n0}", (score));
            }

            // Both panels are filled only after a successful load, since their content reads the
            // loaded leaderboard data.
            m_eventLeaderboard.SetUpLeaderboards();

            m_eventPrizes.LeaderboardsSet();
        }
        else
        {
            Debug.LogWarning("Could not find leaderboard entry, trying again");
            m_isSetUp = false;
        }
    }
}
