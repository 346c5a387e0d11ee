/*
 * Labels an empty garage slot by inserting its number into the localized "Empty Garage" text.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIEmptyCarSlot : MonoBehaviour
{
    [SerializeField]
    Text m_slot;

    public void SetSlotNumber(int i)
    {
        m_slot.text = string.Format(I2.Loc.ScriptLocalization.Get("Empty Garage"), i.ToString());
    }
}
