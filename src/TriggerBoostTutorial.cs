/*
 * Shows or hides the boost tutorial, chosen by m_isFadeUp, whenever an object with a Car component
 * enters this trigger. It fires again on every such entry.
 */
using UnityEngine;

public class TriggerBoostTutorial : MonoBehaviour
{
    [SerializeField] UITutorialBoost m_tutorialWheel;
    [SerializeField] bool m_isFadeUp;

    private void OnTriggerEnter(Collider other)
    {
        // If this object is a car
        if (other.gameObject.GetComponent<Car>() != null)
        {
            if (m_isFadeUp)
                m_tutorialWheel.ShowTutorial();
            else
                m_tutorialWheel.HideTutorial();
        }
    }
}
