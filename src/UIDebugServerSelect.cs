/*
 * Applies the debug server choices to the Photon manager when its button is clicked. It reads
 * which UIDebugServerOptions are checked and sets the master server address, join mode and room
 * name from their behaviour, fixed string or input field text. The options themselves only keep
 * their checked state; this class acts on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDebugServerSelect : MonoBehaviour {

    [SerializeField]
    private UIDebugServerOptions[] m_masterServerOptions;
    [SerializeField]
    public UIDebugServerOptions[] m_roomOptions;

    public void OnClick()
    {
        foreach ( UIDebugServerOptions masterOption in m_masterServerOptions)
        {
            // If more than one option is checked, each is applied in array order and the last one
            // wins.
            if (!masterOption.m_checked) { continue; }

            // A hard option uses its fixed string; a field option uses whatever is typed in its
            // input field.
            if ( masterOption.m_behaviour == UIDebugServerOptions.Behaviour.SetMasterHard)
            {
                Bootstrap.Instance.PhotonManager.MasterServerAddress = masterOption.m_stringValue;
            }
            else if ( masterOption.m_behaviour == UIDebugServerOptions.Behaviour.SetMasterField)
            {
                Bootstrap.Instance.PhotonManager.MasterServerAddress = masterOption.m_inputField.text;
            }
            else
            {
                // Room behaviours placed in the master array end up here and change nothing.
                Debug.LogError("Master server option has incorrect behaviour!");
            }
        }

        foreach (UIDebugServerOptions roomOption in m_roomOptions)
        {
            if (!roomOption.m_checked) { continue; }
            switch (roomOption.m_behaviour)
            {
                case UIDebugServerOptions.Behaviour.SetRoomPrivate:
                    Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.CreatePrivate;
                    // Both create modes take the room name from the option's input field.
                    Bootstrap.Instance.PhotonManager.RoomName = roomOption.m_inputField.text;
                    break;
                case UIDebugServerOptions.Behaviour.SetRoomPublic:
                    Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.CreatePublic;
                    Bootstrap.Instance.PhotonManager.RoomName = roomOption.m_inputField.text;
                    break;
                case UIDebugServerOptions.Behaviour.JoinRoomExisting:
                    // Room name is left as it was.
                    Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.JoinExisting;
                    break;
                case UIDebugServerOptions.Behaviour.JoinRoomBest:
                    Bootstrap.Instance.PhotonManager.JoinMode = PhotonManager.DebugRoomMode.BestFit;
                    // Best fit clears the room name.
                    Bootstrap.Instance.PhotonManager.RoomName = string.Empty;
                    break;
                // Master behaviours in the room array are skipped with no log.
                default:
                    break;
            }
        }
    }
}
