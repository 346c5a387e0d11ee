/*
 * Hides per-platform object lists once at Start.
 */
using UnityEngine;

public class UIPlatformDisabled : MonoBehaviour
{
    [SerializeField] GameObject [ ] m_disabledForIOS;
    [SerializeField] GameObject [ ] m_disabledForAndroid;

    void Start ( )
    {
        // Only iPhone and Android players are checked, so on other platforms, the editor included,
        // nothing is hidden.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            foreach (GameObject g in m_disabledForIOS)
            {
                g.SetActive(false);
            }
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            foreach (GameObject g in m_disabledForAndroid)
            {
                g.SetActive(false);
            }
        }
    }

}
