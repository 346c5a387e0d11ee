/*
 * On enable, fills three labels with the two managers' version numbers and the player ID, and
 * skips all three if either manager is missing.
 */
using UnityEngine;

public class UIBuildData : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Text[] m_text;

    private void OnEnable()
    {
        if (Bootstrap.Instance.PlayfabManager == null || Bootstrap.Instance.PhotonManager == null) { return; }
        m_text[2].text = "PH #" + Bootstrap.Instance.PhotonManager.m_gameMatchVersion;
        m_text[1].text = "PF #" + Bootstrap.Instance.PlayfabManager.m_gameVersion;
        m_text[0].text = "ID #" + Bootstrap.Instance.PlayfabManager.PlayFabID;
    }

}
