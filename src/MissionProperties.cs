/*
 * Holds designer-set mission display assets: coin and gem icons, plus per-mission-type meshes and
 * colours.
 */
using UnityEngine;

public class MissionProperties : ScriptableObject 
{
	[Header("General Properties")]
	[SerializeField] public Sprite m_coinIcon;
	[SerializeField] public Sprite m_gemIcon;
    [SerializeField] public Mesh[] m_missionTypeMeshes;
    [SerializeField] public Color[] m_missionTypeColours;
}
