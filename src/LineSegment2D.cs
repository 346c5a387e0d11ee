using UnityEngine;

/// <summary>
/// A straight segment on the ground plane, from a to b (x and z of the world as x and y). angle is
/// its heading in degrees as a yaw: 0 along +y, 90 along +x, in 0..360. BANorm is the unit
/// direction from a to b and Distance its length.
/// </summary>
public class LineSegment2D
{
	public readonly Vector2 a;
	public readonly Vector2 b;
	public readonly float angle;
	public readonly Vector2 BANorm;
	public readonly float Distance;

	public LineSegment2D(Vector2 a, Vector2 b)
	{
		this.a = a;
		this.b = b;
		Vector2 ab = b - a;
		Distance = ab.magnitude;
		BANorm = ab.normalized;
		angle = Mathf.Repeat(Mathf.Atan2(ab.x, ab.y) * Mathf.Rad2Deg, 360f);
	}
}
