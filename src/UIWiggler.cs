/*
 * Wiggles the object about Z along a looping curve, with a per-object opt-out stored in
 * PlayerPrefs.
 */
using UnityEngine;

public class UIWiggler : MonoBehaviour
{
    [SerializeField] private AnimationCurve m_zWiggle;
    [SerializeField] private float m_time;
    [SerializeField] private float m_angle;
    [SerializeField] private bool m_canBeDisabled;
    [SerializeField] private string m_disabledKey;
    bool m_disabled;

    private float m_timer;

    private void OnEnable()
    {
        // The saved key is the object name plus m_disabledKey, and it is honoured only when
        // m_canBeDisabled is set.
        if(PlayerPrefs.HasKey(gameObject.name + m_disabledKey) && m_canBeDisabled)
        {
            m_disabled = true;
        }
    }

    private void Update()
    {
        if (m_disabled)
        {
            transform.localRotation = Quaternion.identity;
            return;
        }

        transform.localRotation = Quaternion.AngleAxis(m_zWiggle.Evaluate(m_timer) * m_angle, Vector3.forward);
        m_timer += Time.deltaTime;
        // The timer wraps at m_time, so the curve is read over 0 to m_time: with m_time 2, 1.9
        // plus 0.2 gives 0.1.
        m_timer = m_timer % m_time;
    }

    public void Disable()
    {
        // Saves the key whatever m_canBeDisabled is, and stops the wiggle at once.
        PlayerPrefs.SetInt(gameObject.name + m_disabledKey, 1);
        PlayerPrefs.Save();
        m_disabled = true;
    }
}
