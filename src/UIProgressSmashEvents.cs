using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Lists smash events as found or empty and computes the found ratio for overall completion.
/// </summary>
public class UIProgressSmashEvents : MonoBehaviour
{
    [SerializeField] GameObject m_foundEvent;
    [SerializeField] GameObject m_emptyEvent;
    [SerializeField] Text m_heading;

    public float m_completionRatio;

    List<GameObject> m_perks = new List<GameObject>();

    void OnEnable()
    {
        m_foundEvent.SetActive(false);
        m_emptyEvent.SetActive(false);

        foreach (GameObject g in m_perks)
        {
            Destroy(g);
        }
        m_perks.Clear();

        int numberUnlocked = 0;

        if (Bootstrap.Instance == null)
        {
            return;
        }

        Dictionary<string, bool> myEvents = new Dictionary<string, bool>();
        myEvents = Bootstrap.Instance.ComboManager.GetComboProgess();

        foreach ( KeyValuePair<string, bool> entry in myEvents)
        {
            if ( entry.Value )
            {
                GameObject newPerk = Instantiate(m_foundEvent, m_foundEvent.transform.parent, false);
                newPerk.GetComponentInChildren<Text>(true).text = I2.Loc.ScriptLocalization.Get(entry.Key);
                newPerk.SetActive(true);
                m_perks.Add(newPerk);
                ++numberUnlocked;
            }
            else
            {
                GameObject newPerk = Instantiate(m_emptyEvent, m_emptyEvent.transform.parent, false);
                newPerk.GetComponentInChildren<Text>(true).text = I2.Loc.ScriptLocalization.Get(entry.Key);
                newPerk.SetActive(true);
                m_perks.Add(newPerk);
            }
        }


        m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Smash Events"), numberUnlocked.ToString(), myEvents.Count.ToString());

        // Returns 0 when there are no events, avoiding a divide by zero.
        m_completionRatio = myEvents.Count > 0 ? (float)numberUnlocked / (float)myEvents.Count : 0f;
    }
}
