/*
 * Shows how four rarity tiers' odds and a price change with a level picked by Increment. Each
 * tier's weight falls off linearly with distance from the level's position on a 0 to 1 scale. The
 * weights are normalised into bar widths and percentage labels, and the price grows triangularly
 * with the level.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITestProbs : MonoBehaviour
{
	[SerializeField]
	private LayoutElement[] m_layouts;
	[SerializeField]
	private Text[] m_texts;
	[SerializeField]
	private MinMax m_range;
	[SerializeField]
	private float m_maxIndividualProb;
	[SerializeField]
	private float m_totalSize;
	[SerializeField]
	private Text m_price;
	[SerializeField]
	private int m_startPrice;
	[SerializeField]
	private int m_priceIncrement;

	/// <summary>
	/// Kept as a float and clamped to m_range, then truncated to int for SetProbs.
	/// </summary>
	private float m_start;

	private void OnEnable()
	{
		m_start = 0f;
		SetProbs(0);
	}

	public void Increment(int i)
	{
		m_start += i;
		m_start = Mathf.Clamp(m_start, m_range.Min, m_range.Max);
		SetProbs((int) m_start);
	}

	private void SetProbs(int level)
	{
		float[] probs = new float[4] {0f, 0f, 0f, 0f};
		float[] probRange = new float[4] {0f, 0.33333f, 0.66666f, 1f};
		// Maps the level onto the same 0 to 1 scale as probRange. Level equal to m_range.Max lands
		// on the last tier.
		float start = (float)level/m_range.Max;
		float total = 0f;
		for (int j = 0; j < probs.Length; j++)
		{
			// A weight loses its full value over a distance of about 2/3, then is clamped to 0 to
			// 100. With a max of 50 and start 0, the weights are 50, 25, about 0 and 0 (total 75).
			probs[j] = Mathf.Clamp((float)(m_maxIndividualProb - Mathf.Abs(probRange[j] - start)/0.6666*m_maxIndividualProb),
				0f, 100f);
			total += probs[j];
		}

		for (int j = 0; j < probs.Length; j++)
		{
			print(j + "   " + (probs[j] / total).ToString());
			// Normalised by the sum total, so the bar widths always add up to m_totalSize. With the
			// example above, 2/3 and 1/3 of the width.
			m_layouts[j].preferredWidth = (probs[j] / total)*m_totalSize;
		}
		// The percentages are rounded separately, so the four labels can sum to 99 or 101.
		m_texts[0].text = Mathf.RoundToInt((probs[0] / total) * 100f) + "% Common";
		m_texts[1].text = Mathf.RoundToInt((probs[1] / total) * 100f) + "% Special";
		m_texts[2].text = Mathf.RoundToInt((probs[2] / total) * 100f) + "% Rare";
		m_texts[3].text = Mathf.RoundToInt((probs[3] / total) * 100f) + "% Legendary";

		int price = m_startPrice;
		// Triangular growth: price = start + increment * level(level+1)/2, so level 3 with increment 10
		// adds 60.
		for (int j = 0; j < level; j++)
		{
			price += m_priceIncrement * (j + 1);
		}

		m_price.text = price.ToString();
		print(level);
	}
}
