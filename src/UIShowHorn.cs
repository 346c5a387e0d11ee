/*
 * Pops up a horn bubble with the given emoji, scaling it along a curve and hiding it again when
 * the animation ends. A new call restarts the animation from zero.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIShowHorn : MonoBehaviour
{
    [SerializeField] private Transform m_horn;
    [SerializeField] private Image m_emoji;

    [SerializeField] private AnimationCurve m_scaleCurve;
    [SerializeField] private float m_animTime;



    private void Start()
    {
        m_horn.localScale = Vector3.zero;
    }

    public void ShowHorn(Sprite emoji)
    {
        StopAllCoroutines();
        m_emoji.sprite = emoji;
        StartCoroutine(HornAnim());
    }

    private IEnumerator HornAnim()
    {
        m_horn.localScale = Vector3.zero;
        float timer = 0f;
        while (timer < m_animTime)
        {
            // LerpUnclamped lets curve values above 1 overshoot full size for a bounce.
            m_horn.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_scaleCurve.Evaluate(timer / m_animTime));
            timer += Time.deltaTime;
            yield return null;
        }

        m_horn.localScale = Vector3.zero;
    }
}
