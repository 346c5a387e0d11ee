/*
 * Pulses this object's uniform scale by sampling a curve over a looping period of m_time seconds.
 */
using UnityEngine;

public class UIHeartbeat : MonoBehaviour
{
    [SerializeField] private AnimationCurve m_scale = null;
    [SerializeField] private float m_time;
    float timer = 0.0f;

    void Update()
    {
        transform.localScale = Vector3.one * m_scale.Evaluate(timer / m_time);
        timer += Time.deltaTime;
        if (timer > m_time)
            timer = 0.0f;
    }
}
