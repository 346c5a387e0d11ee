/*
 * Sets up a tune-up button for the current car's rarity. It points the price display at that
 * rarity's upgrade item and shows the colour and name of the next rarity from m_rareProps.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITuneUpButton : MonoBehaviour
{
	[SerializeField]
	private UIGetPrice m_price;
	[SerializeField]
	private Image m_nextRarityImage;
	[SerializeField]
	private Text m_nextRarity;
	[SerializeField]
	private Text m_longText;
	[SerializeField]
	private RarityProperties[] m_rareProps;

	private void OnEnable()
	{
		if (Bootstrap.Instance.InventoryManager == null)
		{
			return;
		}
		CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.CurrentCar;

		int index = car.Value.m_rarityIndex;

		// Only rarities 0 to 2 map to an upgrade item; any other index keeps the previously set
		// item ID.
		switch (index)
		{
			case 0:
				m_price.m_itemID = UIGetPrice.ItemID.UPGRADECAR_C;
				break;
			case 1:
				m_price.m_itemID = UIGetPrice.ItemID.UPGRADECAR_S;
				break;
			case 2:
				m_price.m_itemID = UIGetPrice.ItemID.UPGRADECAR_R;
				break;
			default:
				break;
		}

		// Deactivating then reactivating fires the price object's OnDisable and OnEnable again, so
		// it can pick up the new item ID.
		m_price.gameObject.SetActive(false);
		m_price.gameObject.SetActive(true);

		if (m_nextRarityImage != null)
		{
			// Indexes one past the current rarity, so m_rareProps needs an entry for every next
			// rarity reached.
			m_nextRarityImage.color = m_rareProps[index + 1].m_color;
		}
		if (m_nextRarity != null)
		{
			m_nextRarity.text = m_rareProps[index + 1].m_name;
		}
	}
}
