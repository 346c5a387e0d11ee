/*
 * Fades in a poor-connection overlay while Photon reports high latency.
 */
using UnityEngine;

public class UIPoorConnection : MonoBehaviour
{
    [SerializeField] CanvasGroup m_canvasGroup;

    [SerializeField] AnimationCurve m_animateAlpha;

    float timer;

    void Update ( )
    {
        if (Bootstrap.Instance != null && Bootstrap.Instance.PhotonManager.IsHighLatency)
        {
            // The timer grows only while latency stays high, so the alpha curve plays from its
            // start each time latency turns high.
            timer += Time.deltaTime;
            m_canvasGroup.alpha = m_animateAlpha.Evaluate(timer);
            m_canvasGroup.gameObject.SetActive(true);
        }
        else
        {
            m_canvasGroup.alpha = 0;
            m_canvasGroup.gameObject.SetActive(false);
            // The timer resets so the next high-latency spell fades in from the beginning again.
            timer = 0;
        }
    }
}
