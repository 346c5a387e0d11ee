/*
 * Rebuilds the smash event list from ComboManager's name-to-found dictionary each time it is
 * enabled. Found and unfound entries are cloned from separate templates and labelled with the
 * localized key. It then writes a found-of-total heading and sets m_completionRatio for
 * UIOverallCompletion.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIProgressSmashEvents : MonoBehaviour
{
    [SerializeField] GameObject m_foundEvent;
    [SerializeField] GameObject m_emptyEvent;
    [SerializeField] Text m_heading;

    public float m_completionRatio;

    List<GameObject> m_entries = new List<GameObject>();

    void OnEnable()
    {
        m_foundEvent.SetActive(false);
        m_emptyEvent.SetActive(false);

        // Clones from the previous enable are destroyed before the rebuild.
        foreach (GameObject g in m_entries)
        {
            Destroy(g);
        }
        m_entries.Clear();

        int numberUnlocked = 0;

        if (Bootstrap.Instance == null)
        {
            // Returning here leaves m_completionRatio at its previous value.
            return;
        }

        Dictionary<string, bool> myEvents = new Dictionary<string, bool>();
        myEvents = Bootstrap.Instance.ComboManager.GetComboProgess();

        // Entries appear in the order the dictionary enumerates them.
        foreach ( KeyValuePair<string, bool> entry in myEvents)
        {
            if ( entry.Value )
            {
                GameObject newEntry = Instantiate(m_foundEvent, m_foundEvent.transform.parent, false);
                newEntry.GetComponentInChildren<Text>(true).text = I2.Loc.ScriptLocalization.Get(entry.Key);
                newEntry.SetActive(true);
                m_entries.Add(newEntry);
                ++numberUnlocked;
            }
            else
            {
                GameObject newEntry = Instantiate(m_emptyEvent, m_emptyEvent.transform.parent, false);
                newEntry.GetComponentInChildren<Text>(true).text = I2.Loc.ScriptLocalization.Get(entry.Key);
                newEntry.SetActive(true);
                m_entries.Add(newEntry);
            }
        }


        m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Smash Events"), numberUnlocked.ToString(), myEvents.Count.ToString());

        // An empty dictionary gives 0 instead of dividing by zero; 2 found out of 8 gives 0.25.
        m_completionRatio = myEvents.Count > 0 ? (float)numberUnlocked / (float)myEvents.Count : 0f;
    }
}
