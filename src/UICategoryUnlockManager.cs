using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the shop boxes' progress and unlock animations one box at a time, in the boxes'
/// m_sortOrder, under a spotlight and an input blocker. A level-up fills the box's progress bar;
/// an unlock fills it and then breaks the padlock. A box stays requested until its animation has
/// finished.
/// </summary>
public class UICategoryUnlockManager : MonoBehaviour
{
    [SerializeField] private Transform m_spotlight;
    [SerializeField] private GameObject m_inputBlocker;
    /// <summary>
    /// The wait before the first animation, while the shop screen comes into view.
    /// </summary>
    [SerializeField] private float m_startDelay = 0.5f;

    private List<UICarBuyButton> m_unlocks = new List<UICarBuyButton>();
    private List<UICarBuyButton> m_levelUps = new List<UICarBuyButton>();
    private bool m_playing;

    public void RequestUnlock(UICarBuyButton button)
    {
        if (!m_unlocks.Contains(button))
        {
            m_unlocks.Add(button);
        }
    }

    public void RequestLevelUpSequence(UICarBuyButton button)
    {
        if (!m_levelUps.Contains(button))
        {
            m_levelUps.Add(button);
        }
    }

    public bool IsUnlockRequested(UICarBuyButton button)
    {
        return m_unlocks.Contains(button);
    }

    public bool IsLevelUpRequested(UICarBuyButton button)
    {
        return m_levelUps.Contains(button);
    }

    private void OnDisable()
    {
        m_playing = false;
        m_inputBlocker.SetActive(false);
        m_spotlight.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!m_playing && (m_unlocks.Count > 0 || m_levelUps.Count > 0))
        {
            StartCoroutine(PlayRequests());
        }
    }

    private IEnumerator PlayRequests()
    {
        m_playing = true;
        m_inputBlocker.SetActive(true);
        yield return new WaitForSeconds(m_startDelay);

        while (m_unlocks.Count > 0 || m_levelUps.Count > 0)
        {
            UICarBuyButton button = null;
            foreach (UICarBuyButton b in m_unlocks)
            {
                if (button == null || b.m_sortOrder < button.m_sortOrder)
                {
                    button = b;
                }
            }
            foreach (UICarBuyButton b in m_levelUps)
            {
                if (button == null || b.m_sortOrder < button.m_sortOrder)
                {
                    button = b;
                }
            }

            m_spotlight.gameObject.SetActive(true);
            m_spotlight.position = button.SpotlightCenter.position;

            button.TickupProgressBar();
            while (button.IsTickingUp)
            {
                yield return null;
            }

            if (m_unlocks.Contains(button))
            {
                button.AnimatePadlockRemoval();
                while (button.IsRemovingPadlock)
                {
                    yield return null;
                }
            }

            m_unlocks.Remove(button);
            m_levelUps.Remove(button);
        }

        m_spotlight.gameObject.SetActive(false);
        m_inputBlocker.SetActive(false);
        m_playing = false;
    }
}
