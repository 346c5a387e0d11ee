/*
 * Colours three renderers from one base colour. The glow gets it unchanged. The outline is
 * lightened and the body darkened by 0.35 per channel, each clamped to 0–1 with alpha forced to 1.
 */
using UnityEngine;

public class Tesseract : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer m_glow;
    [SerializeField]
    private MeshRenderer m_color;
    [SerializeField]
    private MeshRenderer m_outline;

    public void SetColor(Color color)
    {
        m_glow.material.color = color;
        // e.g. (0.8, 0.2, 0.5) gives outline (1, 0.55, 0.85) and body (0.45, 0, 0.15).
        Color outlineColor = color + new Color(0.35f, 0.35f, 0.35f);
        outlineColor = new Color(Mathf.Min(1, outlineColor.r), Mathf.Min(1, outlineColor.g), Mathf.Min(1, outlineColor.b), 1);
        m_outline.material.color = outlineColor;
        Color mapColor = color - new Color(0.35f, 0.35f, 0.35f);
        mapColor = new Color(Mathf.Max(0, mapColor.r), Mathf.Max(0, mapColor.g), Mathf.Max(0, mapColor.b), 1);
        m_color.material.color = mapColor;
    }
}
