/*
 * A stored car asset whose definition string and perk list are combined into a new
 * CarInstanceDefinition on every read. It also holds AI starting points and weapon, and a starting
 * health limited to 1..100 in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoredCar : ScriptableObject
{
    public string m_definition;

    public CarInstanceDefinition CarInstanceDefinition { get { return new CarInstanceDefinition(m_definition, m_perks); } }
    public List<PerkDefinition> m_perks = new List<PerkDefinition>();
    [Header("AI")]
    public int m_AIStartingPoints;
    public WeaponProperties m_AIStartingWeapon;
    [Range(1, 100)]
    public int m_AIStartingHealth;
}
