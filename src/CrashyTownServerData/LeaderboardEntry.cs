namespace CrashyTownServerData
{
	/// <summary>
	/// Room event payload: one row of the match leaderboard, sent as an array in rank order.
	/// </summary>
	public class LeaderboardEntry
	{
		public int m_actorNumber;
		public int m_score;
	}
}
