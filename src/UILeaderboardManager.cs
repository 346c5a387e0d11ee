using System.Collections.Generic;
using System.Linq;
using CrashyTownServerData;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match leaderboard: the top of the score list, the local player's position and score,
/// and the tokens the local player holds.
/// </summary>
public class UILeaderboardManager : MonoBehaviour
{
	[Header("Score List")]
	[SerializeField] private GameObject[] m_rows = null;
	[SerializeField] private Text[] m_rowNames = null;
	[SerializeField] private Text[] m_rowScores = null;

	[Header("Local Player")]
	[SerializeField] private Text m_playerPositionText = null;
	[SerializeField] private Text m_playerScoreText = null;
	[SerializeField] private Text m_tokensText = null;

	// The last list received, and the list shown: the received one with the scores this client
	// already knows, ordered by score and cut to the number of rows.
	private List<LeaderboardEntry> m_receivedList = new List<LeaderboardEntry>();
	private List<LeaderboardEntry> m_scoreList = new List<LeaderboardEntry>();
	private int m_tokens;

	public void SetLeaderboardEntries(LeaderboardEntry[] entries)
	{
		m_receivedList = new List<LeaderboardEntry>(entries);
		RebuildScoreList();
	}

	/// <summary>
	/// A listed car's score is read from the car itself, so the local player's points show before
	/// the next leaderboard message. The local player joins the list while it has a free row or
	/// once their score beats a listed one.
	/// </summary>
	public void RebuildScoreList()
	{
		Car localCar = Car.LocalPlayerCar;
		List<LeaderboardEntry> list = new List<LeaderboardEntry>();
		foreach (LeaderboardEntry entry in m_receivedList)
		{
			Car car = CarFor(entry.m_actorNumber);
			if (car != null && car == localCar)
			{
				continue;
			}
			list.Add(new LeaderboardEntry() { m_actorNumber = entry.m_actorNumber, m_score = car != null ? car.Score : entry.m_score });
		}

		if (localCar != null)
		{
			list.Add(new LeaderboardEntry() { m_actorNumber = localCar.NetworkViewID, m_score = localCar.Score });
		}

		// The sort is stable, so the local player stays below a listed car with the same score.
		m_scoreList = list.OrderByDescending(x => x.m_score).Take(m_rows.Length).ToList();

		Redraw();
	}

	public void UpdateCar(Car car)
	{
		if (m_scoreList.Any(x => CarFor(x.m_actorNumber) == car))
		{
			Redraw();
		}
	}

	public void UpdatePlayerCarPosition(int position)
	{
		m_playerPositionText.text = position > 0 ? position.ToString() : string.Empty;
	}

	public void ClearTokens()
	{
		m_tokens = 0;
		m_tokensText.text = m_tokens.ToString();
	}

	public void AddToken()
	{
		m_tokens++;
		m_tokensText.text = m_tokens.ToString();
	}

	private void Redraw()
	{
		for (int i = 0; i < m_rows.Length; i++)
		{
			m_rows[i].SetActive(i < m_scoreList.Count);
			if (i < m_scoreList.Count)
			{
				Car car = CarFor(m_scoreList[i].m_actorNumber);
				m_rowNames[i].text = car != null ? car.Nickname : string.Empty;
				m_rowScores[i].text = string.Format("{0:n0}", m_scoreList[i].m_score);
			}
		}

		if (Car.LocalPlayerCar != null)
		{
			m_playerScoreText.text = string.Format("{0:n0}", Car.LocalPlayerCar.Score);
			UpdatePlayerCarPosition(Car.LocalPlayerCar.LeaderboardPosition);
		}
	}

	/// <summary>
	/// Entries name cars by view ID. The local car is matched by its own view ID, as the tutorial's
	/// list gives it one that is not registered.
	/// </summary>
	private static Car CarFor(int viewID)
	{
		if (Car.LocalPlayerCar != null && Car.LocalPlayerCar.NetworkViewID == viewID)
		{
			return Car.LocalPlayerCar;
		}
		return Car.GetByViewID(viewID);
	}
}
