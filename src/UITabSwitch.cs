/*
 * Mirrors a vertical layout's left padding each call; calling it twice restores the original
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabSwitch : MonoBehaviour
{
	[SerializeField]
	private VerticalLayoutGroup m_vertGroup;

	public void ToggleOffset()
	{
		m_vertGroup.padding.left *= -1;
	}
}
