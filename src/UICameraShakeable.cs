using UnityEngine;

/// <summary>
/// Shakes a menu camera with the rumble and push parts of a ForceEffect. A running effect is
/// replaced only by one of the same or higher priority. The camera's position and field of view
/// are restored when the effect ends.
/// </summary>
public class UICameraShakeable : MonoBehaviour
{
    private ForceEffect m_effect;
    private float m_intensity;
    private float m_timer;
    private Vector3 m_restPosition;
    private float m_restFieldOfView;
    private Camera m_camera;

    private void Awake()
    {
        m_camera = GetComponent<Camera>();
    }

    public void ApplyForceEffect(ForceEffect effect, float intensity = 1f)
    {
        if (m_effect != null)
        {
            if (effect.m_priority < m_effect.m_priority)
            {
                return;
            }
        }
        else
        {
            m_restPosition = transform.localPosition;
            if (m_camera != null)
            {
                m_restFieldOfView = m_camera.fieldOfView;
            }
        }

        m_effect = effect;
        m_intensity = intensity;
        m_timer = 0f;
    }

    private void LateUpdate()
    {
        if (m_effect == null)
        {
            return;
        }

        m_timer += Time.deltaTime;
        bool running = false;
        Vector3 offset = Vector3.zero;
        float fieldOfView = 0f;

        if (m_effect.m_hasRumbleCamera && m_timer < m_effect.m_rumbleTime)
        {
            running = true;
            // Perlin noise mapped to -1..1 on each axis, scaled by the curve and the intensity.
            float strength = m_effect.m_intensityCurve.Evaluate(m_timer / m_effect.m_rumbleTime) * m_intensity;
            float t = m_timer * m_effect.m_perlinFrequency;
            offset.x = (Mathf.PerlinNoise(t, 0f) * 2f - 1f) * m_effect.m_maxRumbleIntensity.x * strength;
            offset.y = (Mathf.PerlinNoise(0f, t) * 2f - 1f) * m_effect.m_maxRumbleIntensity.y * strength;
        }

        if (m_effect.m_hasPushCamera && m_timer < m_effect.m_pushTime)
        {
            running = true;
            float push = m_effect.m_pushCurve.Evaluate(m_timer / m_effect.m_pushTime) * m_intensity;
            if (m_effect.m_hasPushLocation)
            {
                offset += m_effect.m_pushDirection * (m_effect.m_pushIntensity * push);
            }
            if (m_effect.m_hasPushFOV)
            {
                fieldOfView = m_effect.m_pushFOVOffset * push;
            }
        }

        transform.localPosition = m_restPosition + offset;
        if (m_camera != null)
        {
            m_camera.fieldOfView = m_restFieldOfView + fieldOfView;
        }

        if (!running)
        {
            m_effect = null;
        }
    }
}
