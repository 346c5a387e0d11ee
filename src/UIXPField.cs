using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's level and the bar of progress through it. A field marked m_useOverride shows the
/// level and progress put in the overrides instead (another account's, when linking finds one).
/// </summary>
public class UIXPField : MonoBehaviour
{
	public static int m_overrideLevel;
	public static float m_overrideProgress;

	[SerializeField] private Text m_levelText = null;
	[SerializeField] private Image m_barFill = null;
	[SerializeField] private bool m_useOverride = false;
	// Seconds for the bar to fill from empty to full.
	[SerializeField] private float m_fillTime = 1f;

	private void OnEnable()
	{
		if (m_useOverride)
		{
			Show(m_overrideLevel, m_overrideProgress);
		}
		else if (Bootstrap.Instance != null)
		{
			Show(Bootstrap.Instance.PlayfabManager.XPLevel, Bootstrap.Instance.PlayfabManager.XPProgress);
		}
	}

	/// <summary>
	/// Runs the bar from the level and progress before the last XP was added to the ones now, one
	/// level at a time: the bar fills, the level goes up and the bar starts again from empty.
	/// </summary>
	public void AnimateBarFill()
	{
		StopAllCoroutines();
		StartCoroutine(FillBar(Bootstrap.Instance.PlayfabManager.XPPreviousLevel, Bootstrap.Instance.PlayfabManager.XPPreviousProgress,
			Bootstrap.Instance.PlayfabManager.XPLevel, Bootstrap.Instance.PlayfabManager.XPProgress));
	}

	private IEnumerator FillBar(int level, float progress, int endLevel, float endProgress)
	{
		while (level < endLevel || progress < endProgress)
		{
			float target = level < endLevel ? 1f : endProgress;
			progress = Mathf.MoveTowards(progress, target, m_fillTime > 0f ? Time.deltaTime / m_fillTime : 1f);
			Show(level, progress);

			if (progress >= 1f && level < endLevel)
			{
				level++;
				progress = 0f;
			}
			yield return null;
		}
		Show(endLevel, endProgress);
	}

	private void Show(int level, float progress)
	{
		m_levelText.text = level.ToString();
		m_barFill.fillAmount = progress;
	}
}
