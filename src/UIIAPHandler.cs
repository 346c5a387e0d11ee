/*
 * Runs the store flow for one in-app product ID. StartPurchase first checks that a pack's items
 * would fit within the slot limit, then shows a loading blocker and asks the purchaser to buy. A
 * completed receipt goes to PlayFab for validation along with the item's GM reward. On success, CN
 * and GM rewards are added and, when a pack script is set, that script runs and its callback
 * closes the blocker. Any failure along the way closes the blocker and shows a generic
 * purchase-failed message.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UIIAPHandler : MonoBehaviour
{
    [SerializeField] private string m_id;
    [SerializeField] private Text m_priceText = null;
    [SerializeField] private int m_itemsInPack = 0;
    [SerializeField] private int m_maxTotalSlots = 0;
    [SerializeField] private UIBlockingMessageManager m_blockingMessageManager = null;
    [SerializeField] private UIMenuGenericMessagePopUp m_notEnoughSlotsMessage = null;
    [SerializeField] private CanvasController m_gotoCanvas = null;
    [SerializeField] private UnityEvent m_successEvent = null;

    [SerializeField] private string m_packCloudscript;

    [SerializeField] private string m_formatString = string.Empty;

    public void StartPurchase()
    {
        // Packs with no items skip the slot check. When free slots run short, the shortfall must
        // still fit under m_maxTotalSlots, e.g. 2 free, 5 items, 18 car slots and a max of 20
        // gives 18 + 3 = 21, and the purchase is refused.
        if (m_itemsInPack != 0)
        {
            int freeSlots = Bootstrap.Instance.InventoryManager.FreeSlots;
            if (freeSlots < m_itemsInPack)
            {
                int needed = m_itemsInPack - freeSlots;
                if (Bootstrap.Instance.InventoryManager.CarSlots + needed > m_maxTotalSlots)
                {
                    m_blockingMessageManager.CreatePrefilledMessage(m_notEnoughSlotsMessage);
                    return;
                }
            }
        }
        // The loading blocker stays up until OnSuccess, PackCallback, Failed or OnError dismisses
        // it.
        m_blockingMessageManager.CreatePrefilledMessage(m_blockingMessageManager.m_loadingSwirlMessageTemplate);
        Bootstrap.Instance.Purchaser.BuyProductID(m_id, FinishedReceipt, Failed);
    }

    private void VisualDismissBlocker()
    {
        m_blockingMessageManager.DismissMessage(false);
    }

    void Failed()
    {
        VisualDismissBlocker();
        m_blockingMessageManager.CreateGenericMessage("Purchase", "Error", "Purchase Failed", "OK", null, null);
    }

    void OnEnable()
    {
        if ((Bootstrap.Instance) && (Bootstrap.Instance.Purchaser.IsInitialized()) && (m_priceText != null))
        {
            // An empty format string shows the bare localised price; otherwise the price fills in
            // the localised format.
            if (m_formatString == string.Empty)
                m_priceText.text = Bootstrap.Instance.Purchaser.GetLocalisedPrice(m_id);
            else
                m_priceText.text = I2.Loc.ScriptLocalization.GetFormat(m_formatString, Bootstrap.Instance.Purchaser.GetLocalisedPrice(m_id));
        }
    }

    void FinishedReceipt(Product result)
    {
        Bootstrap.Instance.PlayfabManager.ValidateReceipt(result.receipt,
                                                          result.metadata.isoCurrencyCode,
                                                          result.metadata.localizedPrice,
                                                          (int)Bootstrap.Instance.PlayfabManager.GetCurrencyRewardOfTypeForItem(m_id, "GM"), 
                                                          OnSuccess, OnError, null);
    }

    void OnSuccess(object notUsed)
    {
        // Without a pack script the purchase ends here; with one, closing the blocker and moving
        // to the next screen wait for PackCallback.
        if (string.IsNullOrEmpty(m_packCloudscript))
        {
            VisualDismissBlocker();
            m_blockingMessageManager.ClearErrorMessages();

            if (m_gotoCanvas != null)
                WallController.instance.GoToWallByMenu(m_gotoCanvas);
        }

        // Currency is granted for every validated purchase, before any pack script runs, and zero
        // amounts are skipped.
        int amount = (int)Bootstrap.Instance.PlayfabManager.GetCurrencyRewardOfTypeForItem(m_id, "CN");
        if (amount != 0)
            Bootstrap.Instance.PlayfabManager.AddCurrency("CN", amount);

        amount = (int)Bootstrap.Instance.PlayfabManager.GetCurrencyRewardOfTypeForItem(m_id, "GM");
        if (amount != 0)
            Bootstrap.Instance.PlayfabManager.AddCurrency("GM", amount);

        // Hacky unlock scripts
        if (m_id.Equals("com.drasatec.crashclub.starterpack"))
        {
            PlayerPrefs.SetString("StarterPackAvailable", string.Empty);
            PlayerPrefs.Save();
        }

        if (!string.IsNullOrEmpty(m_packCloudscript))
        {
            Bootstrap.Instance.PlayfabManager.CallPackUnpack(m_packCloudscript, PackCallback);
        }
    }

    private void PackCallback(bool success)
    {
        VisualDismissBlocker();
        m_blockingMessageManager.ClearErrorMessages();

        if (success)
        {
            if (m_gotoCanvas != null)
                WallController.instance.GoToWallByMenu(m_gotoCanvas);
        }
        else
        {
            m_blockingMessageManager.CreateGenericMessage("Purchase", "Error", "Purchase Failed", "OK", null, null);
        }
    }

    public void OnError(object notUsed, PlayFabError error)
    {
        VisualDismissBlocker();
        m_blockingMessageManager.CreateGenericMessage("Purchase", "Error", "Purchase Failed", "OK", null, null);
    }
}
