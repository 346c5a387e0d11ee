/*
 * Builds a path from start to end out of three cubic Bezier segments. The start arc rises to the
 * track height, the middle runs at that height, and the end arc comes down to end. The end arc is
 * built from end backwards. GetPoint(float t) maps t from 0 to 1 over the whole length at an even
 * speed, using 100-sample tables of normalized arc length for each segment.
 */
using UnityEngine;

public class KinematicTrackInstance
{
	/// <summary>
	/// 100 samples make 99 intervals, which is why the step is 1/99.
	/// </summary>
	private const int lengthMapCount = 100;

	private float m_lengthStart;

	private float m_lengthMiddle;

	private float m_lengthEnd;

	private float m_factorStart;

	private float m_factorEnd;

	/// <summary>
	/// Points 0 to 3 form the start arc, 3 to 6 the middle and 9 back to 6 the end arc. Points 3
	/// and 6 are shared joins.
	/// </summary>
	private Vector3[] m_points = new Vector3[10];

	private float[] lengthMapStart = new float[lengthMapCount];

	private float[] lengthMapMiddle = new float[lengthMapCount];

	private float[] lengthMapEnd = new float[lengthMapCount];

	public KinematicTrackInstance(PropKinematicTrack track, Vector3 start, Vector3 end)
	{
		// Every control point lies on the line from start to end. Each x offset is a distance
		// along that line and each y replaces the height. Start and end keep their own heights.
		Vector3 direction = (end - start).normalized;
		m_points[0] = start;
		m_points[3] = start + direction * track.m_startDistanceWorld;
		m_points[3].y = track.m_trackHeight;
		m_points[1] = m_points[0] + direction * track.m_startP1.x;
		m_points[1].y = track.m_startP1.y;
		m_points[2] = m_points[0] + direction * track.m_startP2.x;
		m_points[2].y = track.m_startP2.y;
		m_lengthStart = MathExtensions.GetBezierLength(m_points[0], m_points[1], m_points[2], m_points[3], 25);
		m_points[9] = end;
		m_points[6] = end - direction * track.m_endDistanceWorld;
		m_points[6].y = track.m_trackHeight;
		m_points[8] = m_points[9] - direction * track.m_endP1.x;
		m_points[8].y = track.m_endP1.y;
		m_points[7] = m_points[9] - direction * track.m_endP2.x;
		m_points[7].y = track.m_endP2.y;
		m_lengthEnd = MathExtensions.GetBezierLength(m_points[9], m_points[8], m_points[7], m_points[6], 25);
		m_points[4] = m_points[0] + direction * track.m_midP1.x;
		m_points[4].y = track.m_midP1.y;
		// The second middle control point is measured back from end, not from point 3.
		m_points[5] = m_points[9] - direction * track.m_midP2.x;
		m_points[5].y = track.m_midP2.y;
		m_lengthMiddle = MathExtensions.GetBezierLength(m_points[3], m_points[4], m_points[5], m_points[6], 50);
		// The share of total length taken by each end arc decides which segment a given t falls
		// in.
		m_factorStart = m_lengthStart / GetLength();
		m_factorEnd = m_lengthEnd / GetLength();
		lengthMapStart[0] = (lengthMapMiddle[0] = (lengthMapEnd[0] = 0f));
		float step = 1f / 99f;
		for (int i = 1; i < lengthMapCount; i++)
		{
			// Each entry adds the chord between consecutive samples, giving the cumulative length
			// at parameter i/99.
			lengthMapStart[i] = lengthMapStart[i - 1] + Vector3.Distance(MathExtensions.GetBezierPoint(m_points[0], m_points[1], m_points[2], m_points[3], (float)(i - 1) * step), MathExtensions.GetBezierPoint(m_points[0], m_points[1], m_points[2], m_points[3], (float)i * step));
			lengthMapEnd[i] = lengthMapEnd[i - 1] + Vector3.Distance(MathExtensions.GetBezierPoint(m_points[9], m_points[8], m_points[7], m_points[6], (float)(i - 1) * step), MathExtensions.GetBezierPoint(m_points[9], m_points[8], m_points[7], m_points[6], (float)i * step));
			lengthMapMiddle[i] = lengthMapMiddle[i - 1] + Vector3.Distance(MathExtensions.GetBezierPoint(m_points[3], m_points[4], m_points[5], m_points[6], (float)(i - 1) * step), MathExtensions.GetBezierPoint(m_points[3], m_points[4], m_points[5], m_points[6], (float)i * step));
		}
		for (int j = 0; j < lengthMapCount; j++)
		{
			// Dividing by the segment length turns each table into a fraction of that segment, to
			// compare with a local fraction of 0 to 1.
			lengthMapStart[j] /= m_lengthStart;
			lengthMapMiddle[j] /= m_lengthMiddle;
			lengthMapEnd[j] /= m_lengthEnd;
		}
	}

	public Vector3 GetPoint(int index)
	{
		return m_points[index];
	}

	public float GetLength()
	{
		return m_lengthStart + m_lengthMiddle + m_lengthEnd;
	}

	/// <summary>
	/// Finds the segment for t, turns t into a local length fraction, finds the first table entry
	/// at or above it and interpolates inside that interval to get the Bezier parameter. For
	/// example, lengths 10, 30 and 10 give factors of 0.2. Then t = 0.1 is fraction 0.5 of the
	/// start arc, t = 0.5 is (0.5 - 0.2) / 0.6 = 0.5 of the middle, and t = 0.9 is (1 - 0.9) / 0.2
	/// = 0.5 of the end arc, counted from end.
	/// </summary>
	public Vector3 GetPoint(float t)
	{
		float step = 1f / 99f;
		if (t <= m_factorStart)
		{
			for (int i = 1; i < lengthMapCount; i++)
			{
				if (lengthMapStart[i] >= t / m_factorStart)
				{
					float fraction = Mathf.InverseLerp(lengthMapStart[i - 1], lengthMapStart[i], t / m_factorStart);
					return MathExtensions.GetBezierPoint(m_points[0], m_points[1], m_points[2], m_points[3], (float)(i - 1) * step + fraction * step);
				}
			}
			// If no table entry reaches the target, the local fraction is used directly as the
			// curve parameter.
			return MathExtensions.GetBezierPoint(m_points[0], m_points[1], m_points[2], m_points[3], t / m_factorStart);
		}
		// The end arc runs backwards from end, so it is indexed by 1 - t.
		if (t >= 1f - m_factorEnd)
		{
			for (int j = 1; j < lengthMapCount; j++)
			{
				if (lengthMapEnd[j] >= (1f - t) / m_factorEnd)
				{
					float fraction = Mathf.InverseLerp(lengthMapEnd[j - 1], lengthMapEnd[j], (1f - t) / m_factorEnd);
					return MathExtensions.GetBezierPoint(m_points[9], m_points[8], m_points[7], m_points[6], (float)(j - 1) * step + fraction * step);
				}
			}
			return MathExtensions.GetBezierPoint(m_points[9], m_points[8], m_points[7], m_points[6], (1f - t) / m_factorEnd);
		}
		for (int k = 1; k < lengthMapCount; k++)
		{
			if (lengthMapMiddle[k] >= (t - m_factorStart) / (1f - m_factorStart - m_factorEnd))
			{
				float fraction = Mathf.InverseLerp(lengthMapMiddle[k - 1], lengthMapMiddle[k], (t - m_factorStart) / (1f - m_factorStart - m_factorEnd));
				return MathExtensions.GetBezierPoint(m_points[3], m_points[4], m_points[5], m_points[6], (float)(k - 1) * step + fraction * step);
			}
		}
		return MathExtensions.GetBezierPoint(m_points[3], m_points[4], m_points[5], m_points[6], (t - m_factorStart) / (1f - m_factorStart - m_factorEnd));
	}
}
