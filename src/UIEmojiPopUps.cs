/*
 * Manages the emoji bubbles shown over players. ShowEmoji reuses the bubble already tied to a
 * transform or clones the hidden template for it, HideEmoji starts that bubble's shrink, and
 * Update destroys bubbles once IsFinished reports true. The tracker list is the only record of
 * live clones and is searched by target transform, so ShowEmoji keeps one bubble per transform.
 * The emoji button handlers start and stop the local car's horn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEmojiPopUps : MonoBehaviour
{
    [Header("Template Set Up")]
    [SerializeField]
    UIEmojiBubble m_template;

    [Header("Positional Settings")]
    [SerializeField]
    Vector2[] m_emojiPositions;

    [Header("Show Emoji")]
    [SerializeField]
    float m_regularScale;
    [SerializeField]
    AnimationCurve m_regularCurve;
    [SerializeField]
    Vector3 m_regularMoveDistance;
    [SerializeField]
    AnimationCurve m_regularMoveCurve;
    [SerializeField]
    MinMax m_regularTime;

    List<UIEmojiBubble> m_emojiTracker = new List<UIEmojiBubble>();

    private void Update()
    {
        for(int i = 0; i < m_emojiTracker.Count; i++)
        {
            if(m_emojiTracker[i].IsFinished)
            {
                Destroy(m_emojiTracker[i].gameObject);
                // Decrementing i after RemoveAt keeps the loop from skipping the element that
                // shifts into the removed slot.
                m_emojiTracker.RemoveAt(i--);
            }
        }
    }

    /// <summary>
    /// Hides the template so only clones show; clones left over from a previous activation are
    /// destroyed and the list is cleared.
    /// </summary>
    private void OnEnable()
    {
        m_template.gameObject.SetActive(false);
        foreach (UIEmojiBubble b in m_emojiTracker)
        {
            Destroy(b.gameObject);
        }
        m_emojiTracker.Clear();
    }

    public void PressedEmojiButton(int emoji)
    {
        if (Car.LocalPlayerCar != null)
        {
            Car.LocalPlayerCar.StartHonk();
        }
    }

    public void ReleasedEmojiButton(int emoji)
    {
        if (Car.LocalPlayerCar != null)
        {
            Car.LocalPlayerCar.EndHonk();
        }
    }

    public void ShowEmoji(Sprite emoji, Transform t)
    {
        // Find compares transforms by reference; a repeat call for the same transform keeps the
        // first sprite, since SetSprite runs only for a new clone.
        UIEmojiBubble b = m_emojiTracker.Find(x => x.m_transformPos == t);
        if(b == null)
        {
            // The clone is parented here; once a target is set, LateUpdate overwrites its local
            // position each frame.
            b = Instantiate(m_template, transform, true);
            b.SetSprite(emoji);
            b.m_transformPos = t;
            m_emojiTracker.Add(b);
        }

        // Show also activates the object, which new clones need because the template they copy is
        // inactive.
        b.Show();
    }

    public void HideEmoji(Transform t)
    {
        UIEmojiBubble b = m_emojiTracker.Find(x => x.m_transformPos == t);

        if (b != null)
        {
            b.Hide();
        }
    }
}
