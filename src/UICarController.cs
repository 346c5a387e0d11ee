using UnityEngine;

/// <summary>
/// The car on the main-menu stand. It is the local player's car while the menu is up, so the
/// garage screens act on it.
/// </summary>
public class UICarController : MonoBehaviour
{
    private Car m_car;

    private void Start()
    {
        if (m_car == null && Bootstrap.Instance != null)
        {
            SwitchCar(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void SwitchCar(CarInstanceDefinition definition)
    {
        if (m_car != null)
        {
            Destroy(m_car.gameObject);
        }

        m_car = definition.CreateForUI(transform);
        if (m_car != null)
        {
            m_car.SetLocalPlayer();
        }
    }
}
