using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the catalogue price of one item. The price is read when the object is enabled, so a
/// caller that changes m_itemID switches the object off and on again.
/// </summary>
public class UIGetPrice : MonoBehaviour
{
    /// <summary>
    /// Each name is a catalogue item ID. The car chests are named CHESTCAR + shop category + V3;
    /// the coin packs bought with gems are COINPACK1 to COINPACK3.
    /// </summary>
    public enum ItemID
    {
        CHESTCARCompactV3,
        CHESTCARSedanV3,
        CHESTCARUtilityV3,
        CHESTCAROldSchoolV3,
        CHESTCARSportsV3,
        CHESTCAREmergencyV3,
        CHESTCARRaceV3,
        UPGRADECAR_C,
        UPGRADECAR_S,
        UPGRADECAR_R,
        COINPACK1,
        COINPACK2,
        COINPACK3
    }

    public ItemID m_itemID;

    [SerializeField] private Text m_priceText;

    /// <summary>
    /// An item missing from the catalogue leaves the text as it was.
    /// </summary>
    private void OnEnable()
    {
        if (Bootstrap.Instance == null)
        {
            return;
        }

        string currency;
        uint price;
        if (Bootstrap.Instance.PlayfabManager.GetPriceForItem(m_itemID.ToString(), out currency, out price))
        {
            m_priceText.text = string.Format("{0:n0}", price);
        }
    }
}
