using UnityEngine;

/// <summary>
/// Turns a showroom car slowly about its vertical axis. AddRotationSpeed gives it a fast spin
/// that eases back to the resting speed.
/// </summary>
public class CarRotationUI : MonoBehaviour
{
    [SerializeField] private float m_restSpeed = 20f;
    [SerializeField] private float m_addedSpeed = 720f;
    /// <summary>
    /// The share of the extra speed lost per second.
    /// </summary>
    [SerializeField] private float m_slowDown = 2f;

    private float m_speed;

    private void OnEnable()
    {
        m_speed = m_restSpeed;
    }

    private void Update()
    {
        m_speed = Mathf.Lerp(m_speed, m_restSpeed, m_slowDown * Time.deltaTime);
        transform.Rotate(Vector3.up, m_speed * Time.deltaTime);
    }

    public void AddRotationSpeed()
    {
        m_speed += m_addedSpeed;
    }
}
