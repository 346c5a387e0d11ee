/*
 * Scrolls two texture layers of one material each frame. Each offset moves around a circle whose
 * radius is its amplitude and whose angle grows by speed times frame time. Layer 1 swaps sine and
 * cosine, so its circle turns the opposite way. With no material assigned, nothing happens.
 */
using UnityEngine;

public class WaterAnimate : MonoBehaviour
{
    [SerializeField] private Material m_waterMaterial;

    private float m_layer0Offset;
    private float m_layer1Offset;
    [SerializeField] private float m_layer0Speed = 1f;
    [SerializeField] private float m_layer1Speed = 0.9f;
    [SerializeField] private float m_layer0Amplitude = 1f;
    [SerializeField] private float m_layer1Amplitude = 1f;
    private void Update()
    {
        if (m_waterMaterial == null)
            return;

        m_layer0Offset += Time.deltaTime * m_layer0Speed;
        m_layer1Offset += Time.deltaTime * m_layer1Speed;

        m_waterMaterial.SetTextureOffset("_MainTex", new Vector2(m_layer0Amplitude * Mathf.Sin(m_layer0Offset), m_layer0Amplitude * Mathf.Cos(m_layer0Offset)));
        m_waterMaterial.SetTextureOffset("_SecondaryTexture", new Vector2(m_layer1Amplitude * Mathf.Cos(m_layer1Offset), m_layer1Amplitude * Mathf.Sin(m_layer1Offset)));
    }
}
