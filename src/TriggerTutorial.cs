/*
 * Sets a one-time flag when an object whose Car component equals Car.LocalPlayerCar enters this
 * trigger; later entries leave the flag unchanged.
 */
using UnityEngine;

public class TriggerTutorial : MonoBehaviour
{
    [SerializeField] UITutorialWheel m_tutorialWheel;
    [SerializeField] bool m_isHiding;

    bool m_triggered;

    private void OnTriggerEnter(Collider other)
    {
        // If this object is the player's car
        if (!m_triggered && other.gameObject.GetComponent<Car>() == Car.LocalPlayerCar)
        {
            m_triggered = true;
        }
    }
}
