/*
 * Holds the display references for one perk button. SetUpNextScreen passes the public m_perkDef to
 * the apply-perk screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPerkButton : MonoBehaviour
{
    [SerializeField]
    Text m_heading;

    [SerializeField]
    Text m_description;

    [SerializeField]
    Transform m_meshHolder;

    [SerializeField]
    Image m_backingImage;

    [SerializeField]
    GameObject m_shadowImage;

    [SerializeField]
    UIApplyPerk m_applyPerk;

    [SerializeField] Material m_scrolleablePinsMaterial;

    [SerializeField] Button3D m_button;

    public PerkDefinition m_perkDef;

    public void SetUpButton(PerkDefinition perkDef)
    {
    }

    public void SetUpNextScreen()
    {
        // m_perkDef has to be assigned before this call, because it is passed on exactly as it
        // stands.
        m_applyPerk.SetUpScreen(m_perkDef);
    }

}
