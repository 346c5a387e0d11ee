/*
 * Shows overall game completion as a weighted sum of the completion ratios of four progress
 * panels. Each panel's ratio (0 to 1) is multiplied by its configured weight, so weights that add
 * up to 100 give a percentage. For example, a car weight of 40 and a car ratio of 0.5 add 20. The
 * panels' ratios are read as they were last computed in their own OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOverallCompletion : MonoBehaviour
{
    [SerializeField] Text m_text;

    [SerializeField] Image m_image;

    [Header("SplitStats")]
    [SerializeField] float m_carUnlockTotal;
    [SerializeField] float m_perkUnlockTotal;
    [SerializeField] float m_accessoryUnlockTotal;
    [SerializeField] float m_smashEventsUnlockTotal;

    [Header("ReadFromStats")]
    [SerializeField] UICarsUnlocked m_carsUnlocked;
    [SerializeField] UIPerksUnlocked m_perksUnlocked;
    [SerializeField] UIAccessoriesUnlocked m_accessoriesUnlocked;
    [SerializeField] UIProgressSmashEvents m_smashEvents;

    void OnEnable()
    {

        float percentage = 0;

        percentage += m_carUnlockTotal * m_carsUnlocked.m_completionRatio;
        percentage += m_perkUnlockTotal * m_perksUnlocked.m_completionRatio;
        percentage += m_accessoryUnlockTotal * m_accessoriesUnlocked.m_completionRatio;
        percentage += m_smashEventsUnlockTotal * m_smashEvents.m_completionRatio;

        print("Cars: " + m_carsUnlocked.m_completionRatio);
        print("Perks: " + m_perksUnlocked.m_completionRatio);
        print("Accessories: " + m_accessoriesUnlocked.m_completionRatio);

        m_text.text = percentage.ToString("F1") + "%";
        // Turns the percentage back into the image's 0-to-1 fill range.
        m_image.fillAmount = percentage / 100;
    }

}
