/*
 * Counts how many items of four inventory groups the player owns, writes a localized "owned of
 * total" label and a fill bar for each group, and sums all groups into one overall ratio. Each
 * OnEnable zeroes the totals, then each SetUp call adds its group's counts, so the ratio is
 * computed only after all four calls.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIAccessoriesUnlocked : MonoBehaviour
{
    #region Inspector Members

    [SerializeField]
    private Text m_wheelsText;
    [SerializeField]
    private Image m_wheelsBackingImage;

    [SerializeField]
    private Text m_aerialsText;
    [SerializeField]
    private Image m_aerialsBackingImage;

    [SerializeField]
    private Text m_decalsText;
    [SerializeField]
    private Image m_decalsBackingImage;

    [SerializeField]
    private Text m_hornsText;
    [SerializeField]
    private Image m_hornsBackingImage;

    #endregion

    #region Public Members

    /// <summary>
    /// Owned share over all four groups; e.g. 12 owned of 40 items gives 0.3.
    /// </summary>
    public float m_completionRatio = 0;
    public int m_allUnlocked = 0;
    public int m_allCount = 0;

    #endregion

    private void OnEnable()
    {
        // Without this reset, every re-enable would add the groups again onto the old totals.
        m_allUnlocked = m_allCount = 0;
        SetUp(InventoryManager.ItemGroup.Wheels, m_wheelsText,  m_wheelsBackingImage, "Change Wheels");
        SetUp(InventoryManager.ItemGroup.Aerials, m_aerialsText, m_aerialsBackingImage, "Change Aerials");
        SetUp(InventoryManager.ItemGroup.Decals, m_decalsText, m_decalsBackingImage, "Apply Decals");
        SetUp(InventoryManager.ItemGroup.Horns, m_hornsText, m_hornsBackingImage, "Customise Horn");

        m_completionRatio = (float) m_allUnlocked / (float) m_allCount;
    }

    /// <summary>
    /// Adds this group's counts onto the totals, which each enable starts again from zero.
    /// </summary>
    private void SetUp(InventoryManager.ItemGroup group, Text label, Image fill, string actionKey)
    {
        int unlocked = 0;
        int max = 0;

        // With no Bootstrap the group adds nothing, and its label and bar keep their previous
        // values.
        if (Bootstrap.Instance == null)
            return;

        foreach (EquipItemProperties item in Bootstrap.Instance.InventoryManager.GetItemListSorted(group))
        {
            if (Bootstrap.Instance.InventoryManager.HasItem(item))
            {
                unlocked++;

                m_allUnlocked++;
            }

            max++;
            m_allCount++;
        }

        // For these two groups one item is taken off both the owned and the total count, in the
        // group and in the overall totals; e.g. 3 owned of 8 aerials shows as 2 of 7.
        if (group == InventoryManager.ItemGroup.Decals || group == InventoryManager.ItemGroup.Aerials)
        {
            unlocked--;
            m_allUnlocked--;

            m_allCount--;
            max--;
        }

        label.text = ScriptLocalization.GetFormat("Unlocked Progress", unlocked.ToString(), max.ToString(), ScriptLocalization.Get(actionKey));

        // Bar fills by the group's own ratio; e.g. 2 of 7 gives about 0.29.
        fill.fillAmount = (float)unlocked / (float)max;
    }
}
