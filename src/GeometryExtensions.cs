using UnityEngine;

public static class GeometryExtensions
{
	/// <summary>
	/// The point of the segment from a to b nearest to point.
	/// </summary>
	public static Vector2 ClosestPointOnLine(Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 ab = b - a;
		return ClosestPointOnLine(a, b, ab.normalized, ab.magnitude, point);
	}

	/// <summary>
	/// The same, with the unit direction from a to b and the segment length worked out already.
	/// </summary>
	public static Vector2 ClosestPointOnLine(Vector2 a, Vector2 b, Vector2 direction, float length, Vector2 point)
	{
		float along = Mathf.Clamp(Vector2.Dot(point - a, direction), 0.0f, length);
		return a + direction * along;
	}
}
