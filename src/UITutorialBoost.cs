/*
 * Fades a boost tutorial overlay in and out through a CanvasGroup, and enables the game's boost
 * button when it is shown. Each fade runs at most once per component lifetime because its flag is
 * never cleared; enabling only resets alpha to 0.
 */
using System.Collections;
using UnityEngine;

public class UITutorialBoost : MonoBehaviour
{
    [SerializeField] private float m_fadeUpTime;
    [SerializeField] private float m_fadeDownTime;
    [SerializeField] private CanvasGroup m_canvasGroup;

    /// <summary>
    /// Set when the matching fade first starts; later calls return at once.
    /// </summary>
    private bool fadedUp;
    private bool fadedDown;

    private void OnEnable()
    {
        m_canvasGroup.alpha = 0;
    }

    public void ShowTutorial()
    {
        StartCoroutine(FadeUp());
        Game.Instance.BoostButtonEnabled = true;
    }

    public void HideTutorial()
    {
        StartCoroutine(FadeDown());
    }

    private IEnumerator FadeUp()
    {
        if(fadedUp) { yield break; }
        fadedUp = true;
        float timer = 0f;
        while(timer < m_fadeUpTime)
        {
            // Linear ramp: with m_fadeUpTime 0.5, alpha is 0.2 at 0.1 s; the line after the loop
            // pins it to exactly 1.
            m_canvasGroup.alpha = timer / m_fadeUpTime;
            timer += Time.deltaTime;
            yield return null;
        }
        m_canvasGroup.alpha = 1;
    }

    private IEnumerator FadeDown()
    {
        if(fadedDown) { yield break; }
        fadedDown = true;
        float timer = 0f;
        while (timer < m_fadeDownTime)
        {
            m_canvasGroup.alpha = 1 - (timer / m_fadeDownTime);
            timer += Time.deltaTime;
            yield return null;
        }
        m_canvasGroup.alpha = 0;
    }
}
