/*
 * Highlights the colour button matching the current car's colour by re-parenting a highlight
 * marker under that button's image. The buttons are gathered from the direct children of the given
 * parents.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIShowSelectedColour : MonoBehaviour
{
    [SerializeField] private Transform m_highlight;
    [SerializeField] private Transform[] m_parents;

    private List<UIColorSelectButton> m_colorButtons = new List<UIColorSelectButton>();

    private void OnEnable()
    {
        // The delayed call runs after the button list below has been rebuilt, so UpdateHighlight
        // sees this enable's buttons.
        Invoke("UpdateHighlight", 0.2f);
        m_colorButtons.Clear();
        foreach (Transform t in m_parents)
        {
            foreach (Transform t2 in t)
            {
                UIColorSelectButton button = t2.GetComponent<UIColorSelectButton>();
                if (button != null)
                {
                    m_colorButtons.Add(button);
                }
            }
        }

    }

    public void UpdateHighlight()
    {
        foreach (UIColorSelectButton b in m_colorButtons)
        {
            // If no button matches, the highlight stays where it was.
            if (Bootstrap.Instance.InventoryManager.CurrentCar.m_color == b.m_colourIndex)
            {
                m_highlight.SetParent(b.m_colorImage.transform, false);
            }
        }
    }


}
