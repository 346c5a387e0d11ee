/*
 * Holds the screen placement of one floating hit number and moves it every LateUpdate. With a
 * tracked transform, the base point is that transform's viewport position clamped to 5–95% of the
 * canvas; otherwise it is the fixed desired position. In both cases the spread offset and the
 * animated movement are added on top. The result is kept in m_lastPos, which other numbers read to
 * measure spacing.
 */
using UnityEngine;

public class UIHitNumber : MonoBehaviour
{
    [SerializeField] public UnityEngine.UI.Text m_damage = null;
    [SerializeField] private RectTransform m_canvas = null;

    public Vector2 m_desiredPos;
    public Vector2 m_offset;
    public Vector2 m_finalPosition;
    public Vector2 m_UIPushVel;
    public Vector2 m_movePos;
    public Vector3 m_lastPos;
    public Transform m_transformPos;
    private Camera m_cam;

    [SerializeField] private RectTransform m_parentCanvas = null;

    public Vector2 MyPosition()
    {
        return m_desiredPos + m_offset;
    }

    public Vector2 MyDesiredClampedPosition()
    {
        return m_lastPos;
    }

    void LateUpdate ()
	{
        if (m_cam == null)
            m_cam = Camera.main;

        // With no tracked transform, the number stays over the screen position of the world point
        // it was created for.
        if (m_transformPos != null)
        {
            Vector3 viewportPos = m_cam.WorldToViewportPoint(m_transformPos.position);

            m_lastPos = new Vector3(Mathf.Clamp(viewportPos.x, 0.05f, 0.95f) * m_parentCanvas.rect.width, Mathf.Clamp(viewportPos.y, 0.05f, 0.95f) * m_parentCanvas.rect.height) + (Vector3)m_offset + (Vector3)m_movePos;

            transform.localPosition = m_lastPos;

        }
        else
        {
            m_lastPos = MyPosition() + m_movePos;
            transform.localPosition = m_lastPos;
        }
    }
}
