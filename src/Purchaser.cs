/*
 * Unity IAP store listener. The store controller and extension provider are static, so the
 * purchasing setup is shared by every Purchaser and initialised only once. InitializePurchasing
 * builds products from the default catalog and starts Unity Purchasing, which calls OnInitialized.
 * BuyProductID stores success and fail callbacks per product ID before starting a purchase.
 * ProcessPurchase and OnPurchaseFailed look those callbacks up by the same ID. Receipt refresh and
 * restore go through the Apple extension.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using PlayFab;
using PlayFab.ClientModels;
using System.Xml.Serialization;
using CrashyTownServerData;
using System.Linq;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Both static fields are set together in OnInitialized; Start skips initialisation while the
    /// controller is already set.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    private IAppleConfiguration m_AppleConfiguration;

    private ConfigurationBuilder m_ConfigurationBuilder;

    private Dictionary<string, Action<Product>> m_successActions = new Dictionary<string, Action<Product>>();
    private Dictionary<string, Action> m_failActions = new Dictionary<string, Action>();

    private void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    public static bool IsVipSubscriptionIAP(string iapID)
    {
        return iapID == "com.drasatec.crashclub.vip";
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var catalog = ProductCatalog.LoadDefaultCatalog();

        var module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
        var builder = ConfigurationBuilder.Instance(module);

        foreach (ProductCatalogItem item in catalog.allProducts)
        {
            // Products with store-specific IDs register them per store; otherwise only the catalog
            // ID is registered.
            if (item.allStoreIDs.Count > 0)
            {
                var ids = new IDs();
                foreach (var storeid in item.allStoreIDs)
                {
                    ids.Add(storeid.id, storeid.store);
                }

                builder.AddProduct(item.id, item.type, ids);
            }
            else
            {
                builder.AddProduct(item.id, item.type);
            }
        }

        m_ConfigurationBuilder = builder;
        m_AppleConfiguration = builder.Configure<IAppleConfiguration>();
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Needs OnInitialized to have run first, since m_StoreController is null until then.
    /// </summary>
    public string GetLocalisedPrice(string id)
    {
        return m_StoreController.products.WithID(id).metadata.localizedPriceString;
    }

    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// If the product is missing or not purchasable, the method only logs, and neither callback
    /// runs.
    /// </summary>
    public void BuyProductID(string productId, Action<Product> success, Action fail)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // A later call for the same product ID replaces any stored callbacks, so only the
                // newest pair is invoked.
                if (m_successActions.ContainsKey(productId))
                    m_successActions[productId] = success;
                else
                    m_successActions.Add(productId, success);

                if (m_failActions.ContainsKey(productId))
                    m_failActions[productId] = fail;
                else
                    m_failActions.Add(productId, fail);

                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            // When the store is not initialised, fail is invoked at once, before the log line.
            fail();
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Runs for every purchase the store delivers, including ones not started through BuyProductID.
    /// Returning Complete lets the store finish the transaction. Stored callbacks are left in the
    /// dictionaries after use.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // IMPORTANT NOTE: Use this function to check to see if the user has a VIP subscription AFTER the user has gone through the steps
        // to buy a subscription in the IAP flow.
        Bootstrap.Instance.PlayfabManager.UpdateVipExpiryDateFromReceipt();

        if (m_successActions.ContainsKey(args.purchasedProduct.definition.id))
            m_successActions[args.purchasedProduct.definition.id].Invoke(args.purchasedProduct);
        else
            Debug.Log("IAP Process purchase was called not from a button");

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Returns the zero-tick DateTime without reading any receipt.
    /// </summary>
    public DateTime GetExpiryForVipFromReceipts()
    {
        DateTime expirationDate = new DateTime(0);

        return expirationDate;
    }

    private void OnAppReceiptRefreshSuccess(string receipt)
    {
        Bootstrap.Instance.PlayfabManager.UpdateVipExpiryDateFromReceipt();
    }

    private void OnAppReceiptRefreshFail()
    {

    }

    public void RefreshReceipts()
    {
        // On success the VIP expiry is updated through PlayfabManager; on failure nothing happens.
        m_StoreExtensionProvider.GetExtension<IAppleExtensions>().RefreshAppReceipt(OnAppReceiptRefreshSuccess, OnAppReceiptRefreshFail);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        // Looks up by definition.id, as BuyProductID stored it, not by the storeSpecificId shown
        // in the log.
        if (m_failActions.ContainsKey(product.definition.id))
            m_failActions[product.definition.id].Invoke();
        else
            Debug.Log("IAP Process purchase was called not from a button");
    }

    public void RestorePurchases()
    {
        // The callback only logs; each restored purchase is delivered through ProcessPurchase.
        m_StoreExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((bool result) => { if (result) { Debug.Log("Started Transaction Restore"); } else { Debug.Log("Transaction Restoration Failed"); } });

    }
}
