/*
 * Moves this object along a spline every frame by advancing a 0–1 progress value by
 * deltaTime/duration, so one pass takes duration seconds. It can also turn the object to face
 * along the curve or toward a second spline.
 */
using UnityEngine;

public class SplineWalker : MonoBehaviour {

	public BezierSpline spline, lookatSpline;

	public float duration;
	public bool lookForward;
	
	public SplineWalkerMode mode;

	private float progress;
	private bool goingForward = true;
	
	private void Update () {
		if (goingForward) {
			progress += Time.deltaTime / duration;
			// On overshoot, Once clamps at 1 and Loop wraps 1.1 to 0.1. Any other mode reflects
			// 1.1 to 0.9 and reverses direction.
			if (progress > 1f) {
				if (mode == SplineWalkerMode.Once) {
					progress = 1f;
				}
				else if (mode == SplineWalkerMode.Loop) {
					progress -= 1f;
				}
				else {
					progress = 2f - progress;
                    goingForward = false;
                }
			}
		}
		else {
			progress -= Time.deltaTime / duration;
			if (progress < 0f) {
				// Reflects back into range, e.g. -0.05 becomes 0.05, and resumes going forward.
				progress = -progress;
				goingForward = true;
			}
		}
		
		Vector3 position = spline.GetPoint(progress);

		transform.localPosition = position;

        // A second spline takes precedence over lookForward. Its point at the same progress is
        // offset by its own transform position.
        if (lookatSpline != null) {
            transform.LookAt(lookatSpline.transform.position + lookatSpline.GetPoint(progress));
		}
		else if (lookForward) {
			transform.LookAt(position + spline.GetDirection(progress));
		}
	}
}
