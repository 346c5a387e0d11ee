using UnityEngine;

/// <summary>
/// A display car built from a stored car definition, standing under this object.
/// </summary>
public class UILoadDisplayCar : MonoBehaviour
{
    public StoredCar m_carToLoad;

    [SerializeField] private float m_wheelAngle;

    private Car m_car;

    /// <summary>
    /// Builds m_carToLoad unless a caller has already put a car here.
    /// </summary>
    private void Start()
    {
        if (m_car == null && m_carToLoad != null)
        {
            UpdateCar(m_carToLoad);
        }
    }

    /// <summary>
    /// Replaces the car on show.
    /// </summary>
    public void UpdateCar(StoredCar storedCar)
    {
        m_carToLoad = storedCar;
        if (m_car != null)
        {
            Destroy(m_car.gameObject);
        }

        m_car = storedCar.CarInstanceDefinition.CreateForUI(transform);
        if (m_car != null)
        {
            m_car.m_steerOverride = m_wheelAngle;
        }
    }
}
