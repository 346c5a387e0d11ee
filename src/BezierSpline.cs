using UnityEngine;

/// <summary>
/// A path of cubic Bezier curves joined end to end. m_points holds 3n + 1 control points for n
/// curves, in the spline's own space: each curve runs from point 3i through the control points
/// 3i + 1 and 3i + 2 to point 3i + 3, which starts the next curve. t runs from 0 to 1 over the
/// whole path, each curve taking an equal share. A looping spline ends on its first point.
/// </summary>
public class BezierSpline : MonoBehaviour
{
	[SerializeField] private Vector3[] m_points = new Vector3[] { Vector3.zero, Vector3.right, Vector3.right * 2f, Vector3.right * 3f };
	[SerializeField] private bool m_loop;

	public bool Loop
	{
		get { return m_loop; }
	}

	public Vector3 GetPoint(float t)
	{
		int i = CurveAt(ref t);
		float u = 1f - t;
		return u * u * u * m_points[i] + 3f * u * u * t * m_points[i + 1] + 3f * u * t * t * m_points[i + 2] + t * t * t * m_points[i + 3];
	}

	/// <summary>
	/// The unit direction in which the path runs at t.
	/// </summary>
	public Vector3 GetDirection(float t)
	{
		int i = CurveAt(ref t);
		float u = 1f - t;
		Vector3 derivative = 3f * u * u * (m_points[i + 1] - m_points[i]) + 6f * u * t * (m_points[i + 2] - m_points[i + 1]) + 3f * t * t * (m_points[i + 3] - m_points[i + 2]);
		return derivative.normalized;
	}

	/// <summary>
	/// Returns the index of the first point of the curve that holds t, and turns t into the
	/// position along that curve. For example, t = 0.75 on two curves is halfway along the second.
	/// </summary>
	private int CurveAt(ref float t)
	{
		int curveCount = (m_points.Length - 1) / 3;
		t = Mathf.Clamp01(t) * curveCount;
		int curve = Mathf.Min((int)t, curveCount - 1);
		t -= curve;
		return curve * 3;
	}
}
