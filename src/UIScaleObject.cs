/*
 * Scales a UI element down so its width fits its parent, capped at m_maxScale. It retries each
 * frame until both widths are known, and again after every enable.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class UIScaleObject : MonoBehaviour
{
    private bool m_isSetUp = false;
    [SerializeField] private float m_maxScale = 1.0f;

    public void OnEnable()
    {
        m_isSetUp = false;
    }

    private void Update()
    {
        if (m_isSetUp == true)
        {
            return;
        }

        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        RectTransform parent = transform.parent.gameObject.GetComponent<RectTransform>();

        if (rectTransform == null || parent == null)
        {
            return;
        }

        float width = rectTransform.rect.width;
        float parentWidth = parent.rect.width;

        if (width == 0 || parentWidth == 0)
        {
            return;
        }

        // For a 600-wide child in a 300-wide parent, the scale is 0.5. In a 900-wide parent with
        // max 1, it is 1.
        transform.localScale = Vector3.Min(Vector3.one * m_maxScale, Vector3.one * (parentWidth / width));
        m_isSetUp = true;
    }
}
