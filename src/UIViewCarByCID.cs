/*
 * Opens the car view showroom panel, then passes the stored car's instance definition to the car
 * sequence for display.
 */
using UnityEngine;

public class UIViewCarByCID : MonoBehaviour
{
    [SerializeField] private UIShowroomController m_showRoom;
    [SerializeField] private GameObject m_viewCarShowroom;
    [SerializeField] private UICarSequence m_carSequence;

    public void ViewCar(StoredCar storedCar)
    {
        m_showRoom.GoToShowroom(m_viewCarShowroom);
        m_carSequence.ViewPrizeCar(storedCar.CarInstanceDefinition);
    }
}
