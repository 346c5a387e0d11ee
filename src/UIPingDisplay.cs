/*
 * Shows a latency estimate every frame, using a localized format string.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPingDisplay : MonoBehaviour
{
    [SerializeField] Text m_pingtext;

    void Update ( )
    {
        string pingInfo = I2.Loc.ScriptLocalization.Get("Ping Info");
        // Half of Photon's round-trip time in integer division gives a one-way figure; a round
        // trip of 121 shows 60.
        m_pingtext.text = string.Format(pingInfo, (PhotonNetwork.networkingPeer.RoundTripTime / 2).ToString());
    }
}
