/*
 * One selectable debug option in a group that acts like radio buttons: clicking one unchecks every
 * option under the same parent and shows its own "Checked" child.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDebugServerOptions : MonoBehaviour
{
    public Behaviour m_behaviour;
    public string m_stringValue;
    public InputField m_inputField;
    public bool m_checked;

    private void Start()
    {
        // Expects a child named "Checked"; without one, FindChild returns null and this line
        // throws.
        transform.FindChild("Checked").gameObject.SetActive(m_checked);
    }

    public void Click()
    {
        // Also clears this option, which is then checked again below.
        foreach ( UIDebugServerOptions option in transform.parent.gameObject.GetComponentsInChildren<UIDebugServerOptions>())
        {
            option.m_checked = false;
            option.transform.FindChild("Checked").gameObject.SetActive(false);
        }
        m_checked = true;
        transform.FindChild("Checked").gameObject.SetActive(true);
    }

    public enum Behaviour
    {
        SetMasterHard,
        SetMasterField,
        SetRoomPrivate,
        SetRoomPublic,
        JoinRoomExisting,
        JoinRoomBest,
    }
}
