/*
 * Launches copies of a hidden traveller template from one point to another, playing the spawn
 * sound and firing the event once per call.
 */
using UnityEngine;
using UnityEngine.Events;

public class UISpawnTravellers : MonoBehaviour
{
    [SerializeField] private Transform m_startTransform;
    [SerializeField] private Transform m_endTransform;

    [SerializeField] private UITravellers m_traveller;

    [SerializeField] private UnityEvent m_onFire;

    [SerializeField] private Transform m_reparent;

    [SerializeField, MasterAudioBusGroup("Menu")] private MasterAudioLink m_spawnTravellersPFX;

    void Start ()
    {
        m_traveller.gameObject.SetActive(false);
    }

    public void SpawnTravellers(int count)
    {
        m_spawnTravellersPFX.Play();
        for (int i = 0; i < count; i++)
        {
            UITravellers traveller = Instantiate(m_traveller, m_traveller.transform.position, Quaternion.identity, m_traveller.transform.parent);
            if (m_reparent != null)
            {
                // Passing true keeps the clone's world position, so it starts where the template
                // sits even under the new parent.
                traveller.transform.SetParent(m_reparent, true);
            }

            traveller.gameObject.SetActive(true);
            traveller.Travel(m_startTransform, m_endTransform);
        }

        // Runs after every traveller has started, and it still fires when count is 0.
        if (m_onFire != null)
        {
            m_onFire.Invoke();
        }
    }
}
