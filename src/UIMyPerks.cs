using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The perk slots of the car on show: one badge holder per slot, holding the pin of the perk
/// fitted there. The holders are rebuilt each time the object is enabled.
/// </summary>
public class UIMyPerks : MonoBehaviour
{
    /// <summary>
    /// Inactive template, cloned beside itself once per slot.
    /// </summary>
    [SerializeField] private UIPerkSmallButton m_slotTemplate;

    private List<UIPerkSmallButton> m_slots = new List<UIPerkSmallButton>();

    private void OnEnable()
    {
        foreach (UIPerkSmallButton slot in m_slots)
        {
            Destroy(slot.gameObject);
        }
        m_slots.Clear();

        if (Car.LocalPlayerCar == null)
        {
            return;
        }

        foreach (Car.PerkSlot perkSlot in Car.LocalPlayerCar.PerkSlots)
        {
            UIPerkSmallButton slot = Instantiate(m_slotTemplate, m_slotTemplate.transform.parent, false);
            slot.gameObject.SetActive(true);
            if (perkSlot.m_perk != null)
            {
                slot.SetUpSmallButton(perkSlot.m_perk);
            }
            m_slots.Add(slot);
        }
    }

    /// <summary>
    /// Where a new perk of the category lands: the first free slot of that category, or this
    /// object when there is none.
    /// </summary>
    public Transform GetPerkLocation(PerkDefinition.Category category)
    {
        int slot = Car.LocalPlayerCar.FindFirstFreePerkSlot(category);
        if (slot < 0 || slot >= m_slots.Count)
        {
            return transform;
        }

        return m_slots[slot].transform;
    }
}
