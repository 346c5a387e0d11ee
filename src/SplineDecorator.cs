/*
 * Spawns copies of the item prefabs once in Awake at evenly spaced parameters along a spline. It
 * cycles through the whole item array frequency times and parents every copy to this object.
 */
using UnityEngine;

public class SplineDecorator : MonoBehaviour {

	public BezierSpline spline;
	
	public int frequency;
	public bool lookForward;

	public Transform[] items;

	private void Awake () {
		if (frequency <= 0 || items == null || items.Length == 0) {
			return;
		}
		// Total placements, e.g. frequency 2 with 3 items gives 6. An open spline divides by 5, so
		// copies land at 0, 0.2 … 1.0. A looped spline divides by 6, so the last copy stops at 5/6
		// instead of repeating the start. A single placement takes the first branch, which avoids
		// dividing by zero.
		float stepSize = frequency * items.Length;
		if (spline.Loop || stepSize == 1f) {
			stepSize = 1f / stepSize;
		}
		else {
			stepSize = 1f / (stepSize - 1f);
		}
		int placementCount = 0;
		for (int p = 0; p < frequency; p++) {
			for (int i = 0; i < items.Length; i++) {
				Transform item = Instantiate(items[i]);
				Vector3 position = spline.GetPoint(placementCount * stepSize);
				item.localPosition = position;
				if (lookForward) {
					item.transform.LookAt(position + spline.GetDirection(placementCount * stepSize));
				}
				item.parent = transform;
                placementCount++;
            }
		}
	}
}
