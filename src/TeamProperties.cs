using UnityEngine;

/// <summary>
/// One club (team): its colours and the localisation term of its name.
/// </summary>
public class TeamProperties : ScriptableObject
{
	public Color m_teamBackingColor;
	public Color m_largeButtonColor;
	public string m_teamName;
}
