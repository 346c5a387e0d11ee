/*
 * Fills the stats screen's text fields from the PlayfabManager's per-run maximum and lifetime
 * total statistics each time the screen is enabled. Nothing updates while it stays open, so values
 * are those read at the moment it was shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStatsScreen : MonoBehaviour
{
	[SerializeField]
	private Text m_highScore;
	[SerializeField]
	private Text m_maxWrecked;
	[SerializeField]
	private Text m_maxDistance;
	[SerializeField]
	private Text m_totalScore;
	[SerializeField]
	private Text m_totalWrecked;
	[SerializeField]
	private Text m_totalDistance;
	[SerializeField]
	private Text m_tokenCollected;
	[SerializeField]
	private Text m_tokenSpent;
	[SerializeField]
	private Text m_missionsFinished;

	private void OnEnable()
	{
		m_highScore.text = string.Format("{0:n0}",
			Bootstrap.Instance.PlayfabManager.GetMaxStatistic(PlayfabManager.Statistics.Score));
		m_maxWrecked.text = string.Format("{0:n0}",
			Bootstrap.Instance.PlayfabManager.GetMaxStatistic(PlayfabManager.Statistics.Kills));
		// Distance is divided by 200 and labelled as miles. The figure is already a string from
		// ToString("F2"), so the "{0:n0}" format passes it through unchanged: a raw 1000 shows as
		// "5.00 mi." with no thousands separators.
		m_maxDistance.text = string.Format("{0:n0}",
			(Bootstrap.Instance.PlayfabManager.GetMaxStatistic(PlayfabManager.Statistics.Distance)/200f)
				.ToString("F2")) + " mi.";
		m_missionsFinished.text = Bootstrap.Instance.PlayfabManager.MissionsFinished.ToString("n0");

		m_totalScore.text = string.Format("{0:n0}",
			Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.Score));
		m_totalWrecked.text = string.Format("{0:n0}",
			Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.Kills));
		// Same conversion as the best-run distance, applied to the lifetime total.
		m_totalDistance.text = string.Format("{0:n0}",
			(Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.Distance)/200f)
				.ToString("F2")) + " mi.";
		m_tokenCollected.text = string.Format("{0:n0}",
			Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.TokensCollected));
		m_tokenSpent.text = string.Format("{0:n0}",
			Bootstrap.Instance.PlayfabManager.GetTotalStatistic(PlayfabManager.Statistics.TokensSpent));
	}
}
