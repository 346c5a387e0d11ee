/*
 * Animates one emoji bubble that follows a world-space transform on screen. Show and Hide only set
 * m_show. LateUpdate then grows or shrinks the scale along the show or hide curve over
 * m_scaleTime, and raises the bubble from m_offset toward m_offset + m_moveDist over m_moveTime.
 * The position comes from the target's viewport coordinates scaled by the parent canvas rect.
 * IsFinished tells the owner when a hidden bubble has shrunk fully.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEmojiBubble : MonoBehaviour {

    [SerializeField]
    public Image m_icon;
    [SerializeField]
    private Transform m_bubble;
    [SerializeField]
    private RectTransform m_parentCanvas;
    [SerializeField]
    private Sprite[] m_emoji;

    [SerializeField]
    private AnimationCurve m_showScaleCurve;
    [SerializeField]
    private AnimationCurve m_hideScaleCurve;
    [SerializeField]
    private AnimationCurve m_moveCurve;

    [SerializeField]
    private float m_scaleTime;
    [SerializeField]
    private float m_moveTime;

    [SerializeField]
    private Vector3 m_offset;
    [SerializeField]
    private Vector3 m_moveDist;

    [HideInInspector]
    public int m_emojiSlot;

    [HideInInspector]
    public Transform m_transformPos;

    private bool m_show;
    private float m_scaleTimer;
    private float m_moveTimer;
    

    public bool IsFinished
    {
        // True only after Hide and once the scale timer has counted back down to zero; a freshly
        // shown bubble with timer 0 reads false because m_show is set.
        get { return m_scaleTimer <= 0 && !m_show; }
    }

    public void Show()
    {
        m_show = true;
        // Resetting both timers restarts the grow and the rise from the beginning, even if the
        // bubble was already visible.
        m_scaleTimer = 0;
        m_moveTimer = 0;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        m_show = false;
    }

    public void SetSprite(Sprite s)
    {
        m_icon.sprite = s;
    }

    private void OnEnable()
    {

    }

    private void LateUpdate()
    {
        if (m_show)
        {
            m_scaleTimer = Mathf.Min(m_scaleTimer + Time.deltaTime, m_scaleTime);
            transform.localScale = Vector3.one * m_showScaleCurve.Evaluate(m_scaleTimer / m_scaleTime);
        }
        else
        {
            m_scaleTimer = Mathf.Max(m_scaleTimer - Time.deltaTime, 0);
            // The hide curve is sampled with the same timer counting down, so it is read from its
            // right end back toward 0.
            transform.localScale = Vector3.one * m_hideScaleCurve.Evaluate(m_scaleTimer / m_scaleTime);
        }

        m_moveTimer = Mathf.Min(m_moveTimer + Time.deltaTime, m_moveTime);

        Vector3 heightOffset = m_offset + (m_moveDist * m_moveCurve.Evaluate(m_moveTimer / m_moveTime));
        // With no target assigned, only the scale animates and the position is left where it is.
        if (m_transformPos != null)
        {
            // Viewport coordinates run 0 to 1, so a target at viewport (0.5, 0.25) on an 800 by
            // 600 canvas rect lands at local (400, 150) plus the height offset.
            Vector3 viewportPos = Camera.main.WorldToViewportPoint(m_transformPos.position);
            transform.localPosition = new Vector3(viewportPos.x * m_parentCanvas.rect.width, viewportPos.y * m_parentCanvas.rect.height) + heightOffset;
        }
    }
}
