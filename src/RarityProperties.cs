/*
 * Asset describing a rarity tier: display colour, special-UI flag, display and server names, and
 * sell XP value.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityProperties : ScriptableObject
{
    [SerializeField]
    public Color m_color;

    [SerializeField]
    public bool m_hasSpecialUI;

    [SerializeField]
    public string m_name;

    [SerializeField]
    public string m_serverName;

    [SerializeField]
    public int m_sellXPValue;
}
