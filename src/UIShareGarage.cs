/*
 * Shows the garage title with the player's nickname and shares a square screenshot of the garage.
 * The game logo is visible only during the capture, and the listed UI is hidden while the frame is
 * rendered at raised antialiasing and shadow quality. Both are restored afterwards.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIShareGarage : MonoBehaviour
{
    [SerializeField] private Text m_garageText;

    [SerializeField] private GameObject m_logo;

    [SerializeField] private GameObject[] m_removeUI;

    private void OnEnable()
    {
        m_logo.SetActive(false);

        m_garageText.text = ScriptLocalization.GetFormat("Garage Title", Bootstrap.Instance.PlayfabManager.Nickname);
    }

    public void Share()
    {
        StartCoroutine(InternalShare());
    }

    IEnumerator InternalShare()
    {
        m_logo.SetActive(true);

        for (int i = 0; i < m_removeUI.Length; i++)
        {
            m_removeUI[i].SetActive(false);
        }

        int savedAntiAliasing = QualitySettings.antiAliasing;
        QualitySettings.antiAliasing = 8;

        ShadowResolution savedShadowResolution = QualitySettings.shadowResolution;
        QualitySettings.shadowResolution = ShadowResolution.VeryHigh;

        // Waiting for the end of the frame makes the capture include the logo and quality changes
        // made above.
        yield return new WaitForEndOfFrame();

        int size = Mathf.Min(Screen.height, Screen.width);

        var path = EasyMobile.MobileNativeShare.ShareScreenshot((Screen.width - size) / 2, (Screen.height - size) / 2, size, size, "ss", ScriptLocalization.Get("Garage Share Message"));
        Debug.LogFormat("Screenshot saved at {0}", path);


        QualitySettings.antiAliasing = savedAntiAliasing;
        QualitySettings.shadowResolution = savedShadowResolution;

        for (int i = 0; i < m_removeUI.Length; i++)
        {
            m_removeUI[i].SetActive(true);
        }

        m_logo.SetActive(false);
    }
}
