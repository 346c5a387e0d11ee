using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The car crate showroom: the crate of one shop category with its price, then, once a car is
/// bought or given, the crate bursts open to show it. It also shows a prize car on its own.
/// </summary>
public class UICarSequence : MonoBehaviour
{
    public GameObject m_prePurchaseMenu;

    [Header("Crate")]
    [SerializeField] private Text m_heading;
    [SerializeField] private Image[] m_categoryBackings;
    [SerializeField] private UIGetPrice m_priceTag;
    [SerializeField] private GameObject m_crate;
    [SerializeField] private GameObject m_openPFX;

    [Header("Car")]
    [SerializeField] private Transform m_carHolder;
    [SerializeField] private Text m_rarityText;
    [SerializeField] private Image m_rarityBacking;
    [SerializeField] private GameObject m_postPurchaseMenu;
    [SerializeField] private GameObject m_againButton;
    [SerializeField] private GameObject m_driveButton;

    [Header("Animation")]
    [SerializeField] private Vector3 m_menuOffScreen;
    [SerializeField] private float m_moveTime = 0.4f;
    [SerializeField] private AnimationCurve m_moveCurve;
    [SerializeField] private float m_openDelay = 1f;
    [SerializeField] private UICameraShakeable m_cam;
    [SerializeField] private ForceEffect m_forceEffect;

    [Header("HookUps")]
    [SerializeField] private GameObject m_loadingSwirl;
    [SerializeField] private GameObject m_inputBlocker;
    [SerializeField] private UIShowroomController m_showroom;
    [SerializeField] private UISwitchCars m_switchCars;
    [SerializeField] private UIBlockingMessageManager m_messageManager;
    [SerializeField] private UIMenuGenericMessagePopUp m_noSlotsMessage;

    private CarCategoryProperties m_category;
    private CarInstanceDefinition m_car;
    private Car m_displayCar;
    private GameObject m_pfx;

    /// <summary>
    /// Back to the closed crate with the buy menu in place.
    /// </summary>
    public void Reset()
    {
        StopAllCoroutines();
        ClearCar();
        m_prePurchaseMenu.SetActive(true);
        m_prePurchaseMenu.transform.localPosition = Vector3.zero;
        m_loadingSwirl.SetActive(false);
        m_inputBlocker.SetActive(false);
    }

    public void SetUpScreen(CarCategoryProperties category)
    {
        m_category = category;
        m_heading.text = I2.Loc.ScriptLocalization.Get(category.m_name);
        foreach (Image backing in m_categoryBackings)
        {
            backing.color = category.m_categoryColour;
        }

        m_priceTag.m_itemID = category.m_itemId;
        // Switching the price tag off and on makes it read the new item's price.
        m_priceTag.gameObject.SetActive(false);
        m_priceTag.gameObject.SetActive(true);
    }

    /// <summary>
    /// Buys a car from the crate's category. Too little currency shows the not-enough pop-up
    /// with the shortfall; a full garage shows the no-slots pop-up.
    /// </summary>
    public void Purchase()
    {
        PlayfabManager playfab = Bootstrap.Instance.PlayfabManager;
        string id = m_category.m_itemId.ToString();
        string currency;
        uint price;
        if (!playfab.GetPriceForItem(id, out currency, out price))
        {
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_genericError);
            return;
        }

        if (!playfab.HasCurrency(currency, (int)price))
        {
            bool gems = currency == playfab.CURRENCY_GEMS;
            m_messageManager.m_purchaseShortfall = (int)price - (gems ? playfab.Gems : playfab.Coins);
            m_messageManager.CreatePrefilledMessage(gems ? m_messageManager.m_notEnoughGems : m_messageManager.m_notEnoughCoins);
            return;
        }

        if (Bootstrap.Instance.InventoryManager.FreeSlots <= 0)
        {
            m_messageManager.CreatePrefilledMessage(m_noSlotsMessage);
            return;
        }

        m_inputBlocker.SetActive(true);
        m_loadingSwirl.SetActive(true);
        playfab.PurchaseCarContainer(id, PurchaseResult);
    }

    private void PurchaseResult(PlayfabManager.JSONCarResult result, bool success)
    {
        m_loadingSwirl.SetActive(false);
        if (!success)
        {
            m_inputBlocker.SetActive(false);
            m_messageManager.CreatePrefilledMessage(m_messageManager.m_genericError);
            return;
        }

        StartCoroutine(UnlockSequence(true, false, Bootstrap.Instance.InventoryManager.Find(result.item)));
    }

    /// <summary>
    /// Opens the crate on a car the player now owns. canBuyAgain offers another purchase
    /// afterwards; menuHidden skips sliding the buy menu away, for a caller that has hidden it.
    /// </summary>
    public IEnumerator UnlockSequence(bool canBuyAgain, bool menuHidden, CarInstanceDefinition car)
    {
        m_inputBlocker.SetActive(true);
        ClearCar();

        if (!menuHidden)
        {
            m_prePurchaseMenu.SetActive(true);
            float timer = 0f;
            while (timer < m_moveTime)
            {
                m_prePurchaseMenu.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, m_menuOffScreen, m_moveCurve.Evaluate(timer / m_moveTime));
                timer += Time.deltaTime;
                yield return null;
            }
        }
        m_prePurchaseMenu.SetActive(false);

        yield return new WaitForSeconds(m_openDelay);

        m_crate.SetActive(false);
        m_pfx = Instantiate(m_openPFX, m_carHolder, false);
        m_cam.ApplyForceEffect(m_forceEffect);
        ShowCar(car);

        m_againButton.SetActive(canBuyAgain);
        m_driveButton.SetActive(true);
        m_postPurchaseMenu.SetActive(true);
        m_inputBlocker.SetActive(false);
    }

    /// <summary>
    /// Shows a car the player may not own, with no crate and only the way back.
    /// </summary>
    public void ViewPrizeCar(CarInstanceDefinition car)
    {
        Reset();
        gameObject.SetActive(true);
        m_prePurchaseMenu.SetActive(false);
        m_crate.SetActive(false);
        ShowCar(car);
        m_againButton.SetActive(false);
        m_driveButton.SetActive(false);
        m_postPurchaseMenu.SetActive(true);
    }

    /// <summary>
    /// Leaves the showroom, which brings the car stand back, then makes the car on show the
    /// current car there.
    /// </summary>
    public void Drive()
    {
        Continue();
        m_switchCars.SwitchCar(m_car);
    }

    public void Continue()
    {
        m_showroom.ExitShowroom();
    }

    private void ShowCar(CarInstanceDefinition car)
    {
        m_car = car;
        m_displayCar = car.CreateForUI(m_carHolder);
        RarityProperties rarity = car.Value.m_rarityProperties;
        m_rarityText.text = I2.Loc.ScriptLocalization.Get(rarity.m_name);
        m_rarityBacking.color = rarity.m_color;
    }

    private void ClearCar()
    {
        if (m_displayCar != null)
        {
            Destroy(m_displayCar.gameObject);
        }
        if (m_pfx != null)
        {
            Destroy(m_pfx);
        }
        m_car = null;
        m_postPurchaseMenu.SetActive(false);
        m_crate.SetActive(true);
    }
}
