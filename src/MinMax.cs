using System;
using UnityEngine;

/// <summary>
/// A float range set in the inspector, Min to Max inclusive.
/// </summary>
[Serializable]
public class MinMax
{
	public float Min;
	public float Max;

	public MinMax()
	{
	}

	public MinMax(float min, float max)
	{
		Min = min;
		Max = max;
	}

	public float Length
	{
		get { return Max - Min; }
	}

	public float Random()
	{
		return UnityEngine.Random.Range(Min, Max);
	}

	public bool Within(float value)
	{
		return value >= Min && value <= Max;
	}

	public float Clamp(float value)
	{
		return Mathf.Clamp(value, Min, Max);
	}

	/// <summary>
	/// The point a fraction of the way through the range: 0 gives Min, 1 gives Max.
	/// </summary>
	public float Range(float factor)
	{
		return Mathf.Lerp(Min, Max, factor);
	}

	/// <summary>
	/// Moves both ends by the amount, so (1, 3) + 2 gives (3, 5).
	/// </summary>
	public static MinMax operator +(MinMax range, float amount)
	{
		return new MinMax(range.Min + amount, range.Max + amount);
	}
}
