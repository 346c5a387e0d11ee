using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mission panel of the results screen: what the mission asked, its reward and progress, and a
/// tick that ShowTick brings in.
/// </summary>
public class UIMissionEndGame : MonoBehaviour
{
	[SerializeField] private Text m_description = null;
	[SerializeField] private Text m_rewardAmount = null;
	[SerializeField] private Image m_rewardIcon = null;
	[SerializeField] private Sprite m_coinSprite = null;
	[SerializeField] private Sprite m_gemSprite = null;
	[SerializeField] private Image m_progressFill = null;

	[Header("Tick")]
	[SerializeField] private Transform m_tick = null;
	[SerializeField] private AnimationCurve m_tickScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	[SerializeField] private float m_tickTime = 0.3f;

	/// <summary>
	/// A completed mission shows a full bar; otherwise only the current mission has progress to
	/// show. The tick is hidden until ShowTick.
	/// </summary>
	public void SetMission(MissionManager.Mission mission, bool completed)
	{
		m_description.text = mission.Localisation;
		m_rewardAmount.text = string.Format("{0:n0}", mission.RewardAmount);
		// Rewards are paid in coins ("CN") or gems.
		m_rewardIcon.sprite = mission.RewardType == "CN" ? m_coinSprite : m_gemSprite;
		if (completed || mission.Amount <= 0)
		{
			m_progressFill.fillAmount = 1f;
		}
		else
		{
			m_progressFill.fillAmount = mission == Bootstrap.Instance.MissionManager.CurrentMission ? Bootstrap.Instance.MissionManager.Progress / mission.Amount : 0f;
		}
		m_tick.localScale = Vector3.zero;
	}

	public IEnumerator ShowTick()
	{
		float timer = 0f;
		while (timer < m_tickTime)
		{
			m_tick.localScale = Vector3.one * m_tickScaleCurve.Evaluate(timer / m_tickTime);
			timer += Time.deltaTime;
			yield return null;
		}
		m_tick.localScale = Vector3.one;
	}
}
