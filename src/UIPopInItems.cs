/*
 * Pops in each listed transform with a staggered scale-and-spin animation every time the object is
 * enabled.
 */
using UnityEngine;
using System.Collections;

public class UIPopInItems : MonoBehaviour
{
    [SerializeField] Transform [ ] m_itemsToPop;

    [Header("PopInAnimation")]
    [SerializeField] float m_popAnimTime;
    [SerializeField] float m_popDelay;
    [SerializeField] float m_popBetweenDelay;
    [SerializeField] AnimationCurve m_scaleCurve;
    [SerializeField] AnimationCurve m_zRotCurve;
    [SerializeField] float m_zRotAmount;

    void OnEnable ( )
    {
        // Stopping old coroutines first means re-enabling restarts every animation instead of
        // running two at once.
        StopAllCoroutines();

        for ( int i = 0; i < m_itemsToPop.Length; ++ i )
        {
            // Item i waits m_popDelay plus i times m_popBetweenDelay; with 0.2 and 0.1, the third
            // item (i = 2) waits 0.4s.
            StartCoroutine(PopInAnimation(m_itemsToPop[ i ], (m_popDelay + (m_popBetweenDelay * i))));
        }
    }

    IEnumerator PopInAnimation ( Transform t, float wait )
    {
        // Items are set to zero scale before the wait, so they stay hidden until their turn.
        t.localScale = Vector3.zero;
        t.localRotation = Quaternion.identity;

        yield return new WaitForSeconds(wait);

        float timer = 0;

        while (timer < m_popAnimTime)
        {
            // LerpUnclamped lets the curves overshoot, for example scaling past 1 before settling.
            t.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, m_scaleCurve.Evaluate(timer / m_popAnimTime));
            t.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.LerpUnclamped(0, m_zRotAmount, m_zRotCurve.Evaluate(timer / m_popAnimTime))));

            timer += Time.deltaTime;
            yield return null;
        }

        // Snaps to the final pose, because the loop stops just short of t = 1.
        t.localScale = Vector3.one;
        t.localRotation = Quaternion.identity;
    }

}
