using System;
using UnityEngine;

/// <summary>
/// Editor hint: the sound picker for the field lists only the sound groups on these buses.
/// busGroupNames sets them as one comma-separated string.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MasterAudioBusGroupAttribute : PropertyAttribute
{
	public string[] m_busGroups;

	public MasterAudioBusGroupAttribute(params string[] busGroups)
	{
		m_busGroups = busGroups;
	}

	public string busGroupNames
	{
		get { return string.Join(",", m_busGroups); }
		set { m_busGroups = value.Split(','); }
	}
}
