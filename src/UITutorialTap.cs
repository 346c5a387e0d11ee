/*
 * Shows a tapping hand by jumping it between two positions, the first for the first half of each
 * m_handAnimateTime cycle and the second for the rest.
 */
using System.Collections;
using UnityEngine;

public class UITutorialTap : MonoBehaviour
{
    [SerializeField] Transform m_hand;
    [SerializeField] Vector2[] m_handPositions;
    [SerializeField] float m_handAnimateTime;
    bool hasShown;

    private void OnEnable()
    {
        StartCoroutine(AnimateHand());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator AnimateHand()
    {
        float timer = 0;
        while(timer < m_handAnimateTime)
        {
            if(timer / m_handAnimateTime < 0.5f)
            {
                m_hand.localPosition = m_handPositions[0];
            }
            else
            {
                m_hand.localPosition = m_handPositions[1];
            }
            timer += Time.deltaTime;
            yield return null;
        }
        // Each cycle starts a fresh copy of itself, so the loop runs until OnDisable stops all
        // coroutines; m_handPositions needs at least two entries.
        StartCoroutine(AnimateHand());
    }
}
