/*
 * Scales a targeting laser each frame so it reaches from the source car toward its target, up to
 * m_maxDistance, and widens over m_extendTime while a shot is possible.
 */
using UnityEngine;

public class WeaponTargettingLaser : MonoBehaviour {
    [SerializeField]
    private float m_maxDistance;

    [SerializeField]
    private float m_maxX;

    [SerializeField]
    private AnimationCurve m_extendCurve;

    [SerializeField]
    private AnimationCurve m_xCurve;

    [SerializeField]
    private float m_extendTime;

    private float m_xTimer;
    /// <summary>
    /// Each call sets the z scale directly to the clamped distance between the cars, or to 0 when
    /// there is no target or canFire is false. The x scale is m_xCurve at m_xTimer / m_extendTime
    /// times m_maxX; for example, 0.25 s into a 0.5 s extend reads the curve at 0.5. Losing the
    /// target resets the timer, so the width grows again from zero.
    /// </summary>
    public void UpdateLength(Car source, Car target, bool canFire) {
        float currentLaserDistance = transform.localScale.z;
        float distance = 0.0f;

        if (target != null && canFire) {
            distance = Mathf.Min(m_maxDistance, Vector3.Distance(source.transform.position, target.transform.position));
        }

        if (distance == 0) {
            m_xTimer = 0;
        }
        else if (distance > 0 && m_xTimer < m_extendTime) {
            m_xTimer += Time.deltaTime;
            m_xTimer = Mathf.Min(m_xTimer, m_extendTime);
        }

        if (currentLaserDistance < distance) {
            //ease laser

            float extendRatio = MathExtensions.AnimCurveBinSearch(m_extendCurve, false, currentLaserDistance / m_maxDistance);

            float laserTimer = extendRatio * m_extendTime;

            laserTimer += Time.deltaTime;

            laserTimer /= m_extendTime;

            laserTimer = Mathf.Min(laserTimer, 1);

            float newExtendRatio = m_extendCurve.Evaluate(laserTimer);

            float newLaserDistance = newExtendRatio * m_maxDistance;

            if (newLaserDistance > distance) {
                newLaserDistance = distance;
            }
            transform.localScale = new Vector3(m_xCurve.Evaluate(m_xTimer / m_extendTime) * m_maxX, 1, (distance));
        }
        else {
            transform.localScale = new Vector3(m_xCurve.Evaluate(m_xTimer / m_extendTime) * m_maxX, 1, (distance));
        }
    }
}
