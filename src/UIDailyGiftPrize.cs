/*
 * Styles one daily reward tile from its reward type, choosing the backing colour, the icon and the
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDailyGiftPrize : MonoBehaviour 
{
    [SerializeField] private Image m_backingImage;
    [SerializeField] private Image m_icon;
    [SerializeField] private Text m_text;
    [SerializeField] public Image m_glow;
    [SerializeField] private Color[] m_prizeColours;
    [SerializeField] private Sprite[] m_prizeIcons;
    [SerializeField] private CarCategories m_carCategoryList;



    /// <summary>
    /// Coin, gem and drop-table rewards use entries 0, 1 and 2 of m_prizeColours, and coins and
    /// gems also use entries 0 and 1 of m_prizeIcons, so those arrays need that order. A car reward
    /// instead looks up its shop category by enum name and uses that category's colour, with its
    /// localised name placed inside the localised box text. Car and drop-table rewards hide the
    /// icon.
    /// </summary>
    public void SetUpPrize(DailyRewardManager.Reward theReward)
	{
		if (theReward.Type == DailyRewardManager.Reward.RewardType.Coins)
		{
			m_backingImage.color = m_prizeColours[0];
			m_icon.sprite = m_prizeIcons[0];
			m_text.text = string.Format("{0:n0}" , theReward.CoinOrGemValue);
		}
		else if(theReward.Type == DailyRewardManager.Reward.RewardType.Gems)
		{
			m_backingImage.color = m_prizeColours[1];
			m_icon.sprite = m_prizeIcons[1];
			m_text.text = string.Format("{0:n0}" , theReward.CoinOrGemValue);
		}
		else if(theReward.Type == DailyRewardManager.Reward.RewardType.DropTable)
		{
			m_backingImage.color = m_prizeColours[2];
			m_icon.gameObject.SetActive(false);
			m_text.text = "?????";
		}
		else if(theReward.Type == DailyRewardManager.Reward.RewardType.Car)
		{
			m_icon.gameObject.SetActive(false);

			CarCategoryProperties category = m_carCategoryList.GetCategory(theReward.CarShopCategory.ToString());

			string boxString = I2.Loc.ScriptLocalization.Get("Car Box Contents");

			m_text.text = string.Format(boxString, I2.Loc.ScriptLocalization.Get(category.m_name));

			m_backingImage.color = category.m_categoryColour;
		}

	}
}
