/*
 * Adds a perk's pin mesh to a small button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPerkSmallButton : MonoBehaviour
{
    [SerializeField] Transform m_pinHolder;

    public void SetUpSmallButton ( PerkDefinition perkdef )
    {
        print("added pin to holder...");
        // Each call adds another mesh instance under the holder, keeping its local transform.
        Instantiate(perkdef.m_mesh, m_pinHolder, false);
    }
}
