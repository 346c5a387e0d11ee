/*
 * Stores a serialized list of car category assets and finds one by name. The lookup tries an exact
 * match first, then a match that ignores spaces, and otherwise falls back to the first entry. Each
 * category holds a name, colour, button material, price item id and box chances index.
 */
using System;
using UnityEngine;

public class CarCategories : ScriptableObject
{
    [SerializeField]
    private CarCategoryProperties[] m_carCategories;  

    /// <summary>
    /// Example: "Muscle Car" fails the exact pass against an entry named "MuscleCar" but matches in
    /// the second pass, because both become "MuscleCar". With no match, index 0 is returned, so the
    /// array needs at least one entry.
    /// </summary>
    public CarCategoryProperties GetCategory(string name)
    {
        for (int i = 0; i < m_carCategories.Length; i++)
        {
            if (m_carCategories[i].m_name == name)
                return m_carCategories[i];
        }
        for (int i = 0; i < m_carCategories.Length; i++)
        {
            if (m_carCategories[i].m_name.Replace(" ", string.Empty) == name.Replace(" ", string.Empty))
                return m_carCategories[i];
        }
        Debug.LogError("Could not find car category! Defaulting to 1st entry");
        return m_carCategories[0];
    }

}
public class CarCategoryProperties : ScriptableObject
{
    [SerializeField]
    public string m_name;
    [SerializeField]
    public Color m_categoryColour;
    [SerializeField]
    public Material m_categoryButtonMaterial;
    [SerializeField]
    public UIGetPrice.ItemID m_itemId;
    [SerializeField]
    public int m_boxChancesIndex;
}
