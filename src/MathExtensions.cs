using System.IO;
using UnityEngine;

/// <summary>
/// Small maths helpers: frame timers, easing, curve inversion, geometry and packed rotations.
/// </summary>
public static class MathExtensions
{
	/// <summary>
	/// Counts the timer down by the frame time and holds it at zero. True while it is at zero.
	/// </summary>
	public static bool TimerTowardsZero(ref float timer)
	{
		timer = Mathf.Max(0.0f, timer - Time.deltaTime);
		return timer == 0.0f;
	}

	/// <summary>
	/// Like TimerTowardsZero, but true only on the frame the timer reaches zero; a timer already
	/// at zero gives false.
	/// </summary>
	public static bool TimerTowardsZeroLazy(ref float timer)
	{
		if (timer <= 0.0f)
			return false;
		return TimerTowardsZero(ref timer);
	}

	/// <summary>
	/// Counts down without holding at zero and is true on every frame the timer is at or below
	/// zero. The caller adds the period back, and the overshoot carries over.
	/// </summary>
	public static bool TimerTowardsZeroLazyRepeat(ref float timer)
	{
		timer -= Time.deltaTime;
		return timer <= 0.0f;
	}

	/// <summary>
	/// Scales the value by factor per second of frame time, so 0.5 halves it over one second and
	/// 1 leaves it alone.
	/// </summary>
	public static float FactorDown(float value, float factor)
	{
		return value * Mathf.Pow(factor, Time.deltaTime);
	}

	/// <summary>
	/// The angle from a to b in degrees, -180 to 180, signed by the turn about axis.
	/// </summary>
	public static float AngleSigned(Vector3 a, Vector3 b, Vector3 axis)
	{
		return Mathf.Atan2(Vector3.Dot(axis, Vector3.Cross(a, b)), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// The time between 0 and 1 at which a curve that only rises (or, with descending, only
	/// falls) reaches value, to within precision.
	/// </summary>
	public static float AnimCurveBinSearch(AnimationCurve curve, bool descending, float value, float precision = 0.01f)
	{
		float low = 0.0f;
		float high = 1.0f;
		float mid = 0.5f;
		for (int i = 0; i < 32; i++)
		{
			mid = (low + high) * 0.5f;
			float at = curve.Evaluate(mid);
			if (Mathf.Abs(at - value) <= precision)
				break;
			if ((at < value) != descending)
				low = mid;
			else
				high = mid;
		}
		return mid;
	}

	/// <summary>
	/// Weighted mean: weight on a and the rest on b. The default weight gives the plain mean.
	/// </summary>
	public static float Average(float a, float b, float weight = 0.5f)
	{
		return a * weight + b * (1.0f - weight);
	}

	/// <summary>
	/// The midpoint of the two points, and a rotation whose forward runs from a to b.
	/// </summary>
	public static void GetOrientationBetweenTwoPoints(Vector3 a, Vector3 b, out Vector3 position, out Quaternion rotation)
	{
		position = (a + b) * 0.5f;
		rotation = (b - a).sqrMagnitude > 0.0f ? Quaternion.LookRotation(b - a) : Quaternion.identity;
	}

	/// <summary>
	/// Euler angles in 1/65536 turns, then the spare byte: seven bytes in all.
	/// </summary>
	public static void WriteCompressedRotation(BinaryWriter writer, Quaternion rotation, byte spare)
	{
		Vector3 euler = rotation.eulerAngles;
		writer.Write(CompressAngle(euler.x));
		writer.Write(CompressAngle(euler.y));
		writer.Write(CompressAngle(euler.z));
		writer.Write(spare);
	}

	public static Quaternion ReadCompressedRotation(BinaryReader reader, out byte spare)
	{
		float x = reader.ReadUInt16() * (360.0f / 65536.0f);
		float y = reader.ReadUInt16() * (360.0f / 65536.0f);
		float z = reader.ReadUInt16() * (360.0f / 65536.0f);
		spare = reader.ReadByte();
		return Quaternion.Euler(x, y, z);
	}

	private static ushort CompressAngle(float degrees)
	{
		return (ushort)Mathf.RoundToInt(Mathf.Repeat(degrees, 360.0f) * (65536.0f / 360.0f));
	}

	/// <summary>
	/// The eight corners of the box in world space.
	/// </summary>
	public static Vector3[] GetVertsFromBoxCollider(BoxCollider box)
	{
		Vector3[] verts = new Vector3[8];
		Vector3 half = box.size * 0.5f;
		for (int i = 0; i < 8; i++)
		{
			Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
			verts[i] = box.transform.TransformPoint(box.center + corner);
		}
		return verts;
	}

	/// <summary>
	/// The length of the cubic curve, summed over the given number of straight steps.
	/// </summary>
	public static float GetBezierLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int steps)
	{
		float length = 0.0f;
		Vector3 last = p0;
		for (int i = 1; i <= steps; i++)
		{
			Vector3 next = GetBezierPoint(p0, p1, p2, p3, (float)i / steps);
			length += Vector3.Distance(last, next);
			last = next;
		}
		return length;
	}

	/// <summary>
	/// The point at t (0 to 1) on the cubic curve from p0 to p3 with control points p1 and p2.
	/// </summary>
	public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1.0f - t;
		return u * u * u * p0 + 3.0f * u * u * t * p1 + 3.0f * u * t * t * p2 + t * t * t * p3;
	}
}
