/*
 * Flies this object from a start transform to an end transform along a curve, then destroys it.
 * Random travel time, x/y wobble, z arc and spin are drawn once per trip. The end position is read
 * every frame, so a moving target is followed.
 */
using System.Collections;
using UnityEngine;

public class UITravellers : MonoBehaviour
{
	[SerializeField]
	private MinMax m_travelTime;
	[SerializeField]
	private AnimationCurve m_travelCurve;
	[SerializeField]
	private AnimationCurve m_zCurve;
	[SerializeField]
	private MinMax m_zCurveMount;
	[SerializeField]
	private AnimationCurve m_xDeviation;
	[SerializeField]
	private MinMax m_xDeviationAmount;
	[SerializeField]
	private MinMax m_spinAmount;
	[SerializeField]
	private AnimationCurve m_scale;
	[SerializeField]
	private float m_maxScale;


	private bool m_rememberStart = false;

	public void Travel(Transform start, Transform end)
	{
		// Run on Bootstrap's coroutine runner, so it is not tied to this component's enabled
		// state.
		Bootstrap.Instance.StartCoroutine(TravelAnimation(start, end));
	}

	private IEnumerator TravelAnimation(Transform start, Transform end)
	{
		Vector3 startPosition = start.position;
		float timer = 0f;

		float finalTravelTime = m_travelTime.Random();
		float finalzCurveAmount = m_zCurveMount.Random();
		float finalxDevAmount = m_xDeviationAmount.Random();
		float finalyDevAmount = m_xDeviationAmount.Random();
		float finalSpinAmount = m_spinAmount.Random();

		while (timer < finalTravelTime)
		{
			Vector3 oldPos = transform.position;

			Vector3 desPos = Vector3.LerpUnclamped(startPosition, end.position, m_travelCurve.Evaluate(timer/finalTravelTime));
			desPos.x += finalxDevAmount*m_xDeviation.Evaluate(timer/finalTravelTime);
			desPos.z += finalzCurveAmount*m_zCurve.Evaluate(timer/finalTravelTime);
			// The y wobble reuses the x deviation curve, but with its own random amount.
			desPos.y += finalyDevAmount*m_xDeviation.Evaluate(timer/finalTravelTime);
			transform.position = desPos;
			// Spin is proportional to this frame's movement, so faster frames rotate more.
			transform.localRotation *= Quaternion.Euler((oldPos - desPos)*finalSpinAmount);

			transform.localScale = Vector3.one*(m_scale.Evaluate(timer/finalTravelTime)*m_maxScale);

			timer += Time.deltaTime;
			yield return null;
		}
		// The object removes itself at the end, so each instance can travel only once.
		Destroy(gameObject);
	}
}
