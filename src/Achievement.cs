using System;
using UnityEngine;

/// <summary>
/// Achievements and leaderboard scores, recorded on this device in PlayerPrefs: the ids given so
/// far under "Achievements" (comma-separated), and the best score of each leaderboard under
/// "Leaderboard." + id.
/// </summary>
public static class Achievement
{
	public const string CITY_CRUISER = "CITY_CRUISER";
	public const string CAPABLE_CRUSHER = "CAPABLE_CRUSHER";
	public const string COMMA_CLUB = "COMMA_CLUB";
	public const string LEADERBOARD_SCORE = "LEADERBOARD_SCORE";
	public const string LEADERBOARD_CARS = "LEADERBOARD_CARS";

	private const string GivenKey = "Achievements";
	private const string ScoreKey = "Leaderboard.";

	/// <summary>
	/// Creates the empty record on the first start.
	/// </summary>
	public static void Init()
	{
		if (!PlayerPrefs.HasKey(GivenKey))
		{
			PlayerPrefs.SetString(GivenKey, string.Empty);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Each achievement is given once; an empty id gives nothing.
	/// </summary>
	public static void Give(string id)
	{
		if (string.IsNullOrEmpty(id))
			return;

		string given = PlayerPrefs.GetString(GivenKey, string.Empty);
		if (Array.IndexOf(given.Split(','), id) >= 0)
			return;

		PlayerPrefs.SetString(GivenKey, given.Length == 0 ? id : given + "," + id);
		PlayerPrefs.Save();
		Debug.Log("Achievement given: " + id);
	}

	/// <summary>
	/// Keeps the best score posted to the leaderboard.
	/// </summary>
	public static void Score(string id, int score)
	{
		if (score > PlayerPrefs.GetInt(ScoreKey + id, 0))
		{
			PlayerPrefs.SetInt(ScoreKey + id, score);
			PlayerPrefs.Save();
		}
	}
}
