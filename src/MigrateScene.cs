/*
 * Runs the scene shown while leaving the current Photon room: it flags migration, leaves the room
 * and shows the last captured frame of the previous scene until it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MigrateScene : MonoBehaviour
{
    [SerializeField]
    private RawImage m_rawImage;

    Texture2D m_rtt;

    void Start()
    {
        Bootstrap.Instance.m_migrating = true;
        PhotonNetwork.LeaveRoom();

        // Draw old scene view
        if (m_rawImage != null)
        {
            m_rtt = Bootstrap.Instance.m_switchRTT.m_texture;
            m_rawImage.texture = Bootstrap.Instance.m_switchRTT.m_texture;

            Bootstrap.Instance.m_switchRTT.Disable();
        }
    }


    void OnDestroy()
    {
        // Hands the borrowed texture back and re-enables capture; m_rtt stays null if no image was
        // assigned.
        Bootstrap.Instance.m_switchRTT.m_texture = m_rtt;
        Bootstrap.Instance.m_switchRTT.Enable();
    }
}
