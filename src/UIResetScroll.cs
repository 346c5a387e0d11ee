using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts a scroll list back where it started, stopping any scrolling still under way.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class UIResetScroll : MonoBehaviour
{
    private ScrollRect m_scrollRect;
    private float m_startHorizontal;
    private float m_startVertical;

    private void Awake()
    {
        m_scrollRect = GetComponent<ScrollRect>();
        m_startHorizontal = m_scrollRect.horizontalNormalizedPosition;
        m_startVertical = m_scrollRect.verticalNormalizedPosition;
    }

    public void ResetPosition()
    {
        m_scrollRect.velocity = Vector2.zero;
        m_scrollRect.horizontalNormalizedPosition = m_startHorizontal;
        m_scrollRect.verticalNormalizedPosition = m_startVertical;
    }
}
