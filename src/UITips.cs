/*
 * Rotates through numbered localized tips, advancing one step each time the object is enabled. The
 * last tip index is kept in PlayerPrefs across sessions.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UITips : MonoBehaviour
{
	[SerializeField]
	private int m_maxTips;
	[SerializeField]
	private Text m_tipText;


	private int m_tipToShow;

	private void OnEnable()
	{
		if (!PlayerPrefs.HasKey("LastTipShown"))
		{
			PlayerPrefs.SetInt("LastTipShown", 1);
			m_tipToShow = 1;
		}
		else
		{
			// Wraps 1..m_maxTips: with m_maxTips 5, a stored 5 gives 1 and a stored 2 gives 3.
			m_tipToShow = PlayerPrefs.GetInt("LastTipShown") % m_maxTips + 1;
			PlayerPrefs.SetInt("LastTipShown", m_tipToShow);
		}
		PlayerPrefs.Save();
		// The localization key is "Tips/Tip " plus the number, so entries must exist for 1 through
		// m_maxTips.
		m_tipText.text = ScriptLocalization.Get("Tips/Tip " + m_tipToShow.ToString());
	}
}
