using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The garage screen about one car: maker, name and rarity. It shows the current car whenever it
/// is enabled.
/// </summary>
public class UIYourCarScreen : MonoBehaviour
{
    [SerializeField] private Image m_brandLogo;
    [SerializeField] private Text m_carName;
    [SerializeField] private Text m_rarityText;
    [SerializeField] private Image[] m_rarityBackings;

    private void OnEnable()
    {
        if (Bootstrap.Instance != null)
        {
            SetupScreen(Bootstrap.Instance.InventoryManager.CurrentCar);
        }
    }

    public void SetupScreen(CarInstanceDefinition car)
    {
        m_brandLogo.sprite = car.m_carMakeAndModel.m_brandLogo;

        // The name is one comma-separated part from each of the model's Pre and Post lists, as on
        // the other car screens.
        string[] pre = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + car.m_carMakeAndModel.m_localisationName + " Pre").Split(',');
        string[] post = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + car.m_carMakeAndModel.m_localisationName + " Post").Split(',');
        m_carName.text = pre[car.m_namePart1 % pre.Length] + post[car.m_namePart2 % post.Length];

        RarityProperties rarity = car.Value.m_rarityProperties;
        m_rarityText.text = I2.Loc.ScriptLocalization.Get(rarity.m_name);
        foreach (Image backing in m_rarityBackings)
        {
            backing.color = rarity.m_color;
        }
    }
}
