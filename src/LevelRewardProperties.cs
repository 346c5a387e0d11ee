/*
 * Asset holding one level reward's two text fields, a display GameObject and the level at which it
 * unlocks.
 */
using UnityEngine;
using PlayFab.AdminModels;

public class LevelRewardProperties : ScriptableObject
{   
    [SerializeField]
    public string m_description;

    [SerializeField]
    public string m_preUnlockedDesc;

    [SerializeField]
    public GameObject m_mesh;

    [SerializeField]
    public int m_unlocksAtLevel;
}
