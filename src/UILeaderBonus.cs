using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The leader's bonus panel: the reward on offer and a timer bar that fills until it is given.
/// </summary>
public class UILeaderBonus : MonoBehaviour
{
	[SerializeField] private GameObject m_panel = null;
	[SerializeField] private Text m_rewardText = null;
	[SerializeField] private Text m_rewardCountText = null;
	[SerializeField] private Image m_timerFill = null;

	private void OnEnable()
	{
		m_panel.SetActive(false);
	}

	/// <summary>
	/// The reward is a localisation term.
	/// </summary>
	public void ShowBonus(string reward, int rewardCount)
	{
		m_rewardText.text = I2.Loc.ScriptLocalization.Get(reward);
		m_rewardCountText.text = "+" + rewardCount;
		m_timerFill.fillAmount = 0f;
		m_panel.SetActive(true);
	}

	public void SetTimerFill(float fill)
	{
		m_timerFill.fillAmount = fill;
	}

	public void GiveBonus()
	{
		m_timerFill.fillAmount = 1f;
		m_panel.SetActive(false);
	}
}
