using UnityEngine;

public static class RandomExtensions
{
	/// <summary>
	/// Fisher-Yates: every order of the array is equally likely.
	/// </summary>
	public static void Shuffle<T>(this System.Random random, T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			T swap = array[i];
			array[i] = array[j];
			array[j] = swap;
		}
	}

	/// <summary>
	/// A random direction on the ground plane (y = 0), one unit long.
	/// </summary>
	public static Vector3 OnUnitCircle
	{
		get
		{
			float angle = Random.Range(0.0f, Mathf.PI * 2.0f);
			return new Vector3(Mathf.Cos(angle), 0.0f, Mathf.Sin(angle));
		}
	}
}
