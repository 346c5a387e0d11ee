/*
 * Rebuilds a list of every perk each time it is enabled. A filled template is cloned for perks the
 * player has found and an empty template for the rest. It then writes a found-of-total heading and
 * sets m_completionRatio, which UIOverallCompletion reads.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIPerksUnlocked : MonoBehaviour
{
    [SerializeField] GameObject m_fullPerk;
    [SerializeField] GameObject m_emptyPerk;
    [SerializeField] Text m_heading;

    public float m_completionRatio;

    List<GameObject> m_perks = new List<GameObject>();

    void OnEnable()
    {
        // The templates are hidden, and only their clones are shown.
        m_fullPerk.SetActive(false);
        m_emptyPerk.SetActive(false);

        // Clones from the previous enable are destroyed so the list is rebuilt rather than added
        // to.
        foreach ( GameObject g in m_perks )
        {
            Destroy(g);
        }
        m_perks.Clear();

        int numberUnlocked = 0;

        if (Bootstrap.Instance == null)
        {
            // Returning here leaves m_completionRatio at its previous value.
            return;
        }

        foreach (PerkDefinition perk in Bootstrap.Instance.InventoryManager.Perks)
        {

            if (Bootstrap.Instance.PlayfabManager.HasFoundPerk(perk.name))
            {
                GameObject newPerk = Instantiate(m_fullPerk, m_fullPerk.transform.parent, false);
                newPerk.GetComponentInChildren<Text>(true).text = I2.Loc.ScriptLocalization.Get("Perks/" + perk.m_displayDescription);
                newPerk.SetActive(true);
                m_perks.Add(newPerk);
                ++numberUnlocked;
            }
            else
            {
                GameObject newPerk = Instantiate(m_emptyPerk, m_emptyPerk.transform.parent, false);
                newPerk.GetComponentInChildren<Text>(true).text = I2.Loc.ScriptLocalization.Get("Perks/" + perk.m_displayDescription);
                newPerk.SetActive(true);
                m_perks.Add(newPerk);
            }
        }

        m_heading.text = string.Format(I2.Loc.ScriptLocalization.Get("Perks Unlocked Count"), numberUnlocked.ToString(), Bootstrap.Instance.InventoryManager.Perks.Count.ToString());

        // The float casts keep the fraction, so 3 found out of 12 gives 0.25.
        m_completionRatio = (float)numberUnlocked / (float)Bootstrap.Instance.InventoryManager.Perks.Count;
    }
}
