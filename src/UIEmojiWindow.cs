/*
 * Swaps the emoji window and the button that opens it with a 0.2 second scale animation. Opening
 * grows the window along m_appear while shrinking the button along m_hide; closing runs the same
 * curves the other way round and then deactivates the window.
 */
using System.Collections;
using UnityEngine;

public class UIEmojiWindow : MonoBehaviour
{

    [SerializeField]
    Transform m_emojiWindow;
    [SerializeField]
    Transform m_emojiButton;

    [SerializeField]
    AnimationCurve m_appear;
    [SerializeField]
    AnimationCurve m_hide;

    public void ShowWindow()
    {
        StartCoroutine(BubbleAnimationIn());
    }

    public void HideWindow()
    {
        StartCoroutine(BubbleAnimationOut());
    }

    IEnumerator BubbleAnimationIn()
    {
        float timer = 0;
        float animateTime = 0.2f;

        // The window is activated before the first frame so its growth is visible.
        m_emojiWindow.gameObject.SetActive(true);

        while (timer < animateTime)
        {
            m_emojiWindow.localScale = Vector3.one * m_appear.Evaluate(timer / animateTime);
            m_emojiButton.localScale = Vector3.one * m_hide.Evaluate(timer / animateTime);

            timer += Time.deltaTime;

            yield return null;
        }

        // The loop stops once timer passes 0.2, often on a frame before the curve's end, so the
        // final scales are set explicitly.
        m_emojiWindow.localScale = Vector3.one;
        m_emojiButton.localScale = Vector3.zero;
    }

    IEnumerator BubbleAnimationOut()
    {
        float timer = 0;
        float animateTime = 0.2f;

        while (timer < animateTime)
        {
            m_emojiWindow.localScale = Vector3.one * m_hide.Evaluate(timer / animateTime);
            m_emojiButton.localScale = Vector3.one * m_appear.Evaluate(timer / animateTime);

            timer += Time.deltaTime;

            yield return null;
        }

        m_emojiWindow.localScale = Vector3.zero;
        m_emojiButton.localScale = Vector3.one;

        // Deactivating only after the loop lets the shrink play out first.
        m_emojiWindow.gameObject.SetActive(false);
    }
}
