using System;
using UnityEngine;

/// <summary>
/// Game balance values (used through the alias Constant). The defaults hold until Import reads the
/// title data value "GameData", a JSON object with these names as keys; a key left out keeps its
/// default.
/// </summary>
public static class CrashyTownConstants
{
	[Serializable]
	private class GameData
	{
		public int MaxDailyGems = 5;
		public float FirstPlacePointsMultiplier = 2.0f;
		public float WreckedPointsMultiplier = 0.5f;
		public float AssistPointsMultiplier = 0.25f;
		public float BoostRunTimePerk = 1.5f;
	}

	private static GameData s_data = new GameData();

	public static int MaxDailyGems { get { return s_data.MaxDailyGems; } }
	public static float FirstPlacePointsMultiplier { get { return s_data.FirstPlacePointsMultiplier; } }
	public static float WreckedPointsMultiplier { get { return s_data.WreckedPointsMultiplier; } }
	public static float AssistPointsMultiplier { get { return s_data.AssistPointsMultiplier; } }
	public static float BoostRunTimePerk { get { return s_data.BoostRunTimePerk; } }

	public static void Import(string json)
	{
		GameData data = new GameData();
		JsonUtility.FromJsonOverwrite(json, data);
		s_data = data;
	}
}
