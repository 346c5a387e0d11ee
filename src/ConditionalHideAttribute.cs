using System;
using UnityEngine;

/// <summary>
/// Editor hint: the field shows only while another field (a bool, or an enum at a given index)
/// enables it; with m_hideInInspector it is hidden rather than greyed out.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class ConditionalHideAttribute : PropertyAttribute
{
	public string m_conditionalSourceField;
	public string m_conditionalSourceField2;
	public int m_enumIndex = -1;
	public bool m_hideInInspector;

	public ConditionalHideAttribute(string conditionalSourceField, int enumIndex, bool hideInInspector = false)
	{
		m_conditionalSourceField = conditionalSourceField;
		m_enumIndex = enumIndex;
		m_hideInInspector = hideInInspector;
	}

	public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
	{
		m_conditionalSourceField = conditionalSourceField;
		m_hideInInspector = hideInInspector;
	}

	public ConditionalHideAttribute(string conditionalSourceField, string conditionalSourceField2, bool hideInInspector)
	{
		m_conditionalSourceField = conditionalSourceField;
		m_conditionalSourceField2 = conditionalSourceField2;
		m_hideInInspector = hideInInspector;
	}
}
