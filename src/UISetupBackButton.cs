/*
 * Shows exactly one of the back buttons, resetting to the first on enable and letting
 * OverrideButton pick another by index.
 */
using UnityEngine;

public class UISetupBackButton : MonoBehaviour
{
    [SerializeField] private GameObject[] m_backButtons;

    private void OnEnable()
    {
        OverrideButton(0);
    }

    public void OverrideButton(int i)
    {
        foreach (GameObject go in m_backButtons)
        {
            go.SetActive(false);
        }

        m_backButtons[i].SetActive(true);
    }
}
