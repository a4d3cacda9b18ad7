using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Facebook.MiniJSON;

/// <summary>
/// Holds the jewel pack catalog and drives Unity IAP. It tracks one purchase at a time through
/// purchaseResult, which WaitForMacketPurchse polls.
/// </summary>
public class RiverPurchaseManager : Singleton<RiverPurchaseManager>, IStoreListener
{
    public const string START_PACK_ITEM_NAME = "start_pack";
    public const string EXTRA_PACK_ITEM_NAME = "extra_pack";
    public const string BRONZE_PACK_ITEM_NAME = "bronze_pack";
    public const string SILVER_PACK_ITEM_NAME = "silver_pack";
    public const string ION_PACK_ITEM_NAME = "iron_pack";
    public const string GOLD_PACK_ITEM_NAME = "gold_pack";
    public const string PLATINUM_PACK_ITEM_NAME = "plantinum_pack";
    public const string UNLIMITED_PACK_ITEM_NAME = "unlimited_pack";
    private const string HEART_UNLIMITED_ITEM_ID = "pack_unlimited_hearts";

    private IStoreController m_Controller;          // The Unity Purchasing system.
    private IAppleExtensions m_StoreExtensionProvider;  // The store-specific Purchasing subsystems.

    private PurchaseResult purchaseResult = PurchaseResult.None;
    private CrossPlatformValidator validator;

    /// <summary>
    /// Sets which packs are registered as consumables and in what order. Every name here must be a
    /// key in purchaseList, or Initialize throws KeyNotFoundException. The unlimited pack is in
    /// neither collection and is registered on its own.
    /// </summary>
    private List<string> purchaseNameList;
    private Dictionary<string, IAPItem> purchaseList;
    private IAPItem currentIAP;

    public RiverPurchaseManager()
    {
        purchaseNameList = new List<string>()
        {
            START_PACK_ITEM_NAME,
            EXTRA_PACK_ITEM_NAME,
            BRONZE_PACK_ITEM_NAME,
            SILVER_PACK_ITEM_NAME,
            ION_PACK_ITEM_NAME,
            GOLD_PACK_ITEM_NAME,
            PLATINUM_PACK_ITEM_NAME
        };

        // ItemId equals the key and is the generic product id passed to products.WithID. ProductId
        // is the store-specific id mapped for Google Play only.
        purchaseList = new Dictionary<string, IAPItem>()
        {
            { START_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = START_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.start_pack",
                    Jewels = 50,
                    Price = 4.99f
                }
            },
            { EXTRA_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = EXTRA_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.extra_pack",
                    Jewels = 10,
                    Price = 0.99f
                }
            },
            { BRONZE_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = BRONZE_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.bronze_pack",
                    Jewels = 55,
                    Price = 4.99f
                }
            },
            { SILVER_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = SILVER_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.silver_pack",
                    Jewels = 115,
                    Price = 9.99f
                }
            },
            { ION_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = ION_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.iron_pack",
                    Jewels = 235,
                    Price = 19.99f
                }
            },
            { GOLD_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = GOLD_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.gold_pack",
                    Jewels = 370,
                    Price = 29.99f
                }
            },
            { PLATINUM_PACK_ITEM_NAME, new IAPItem
                {
                    ItemId = PLATINUM_PACK_ITEM_NAME,
                    ProductId = "com.river.jellyjellycrush2.plantinum_pack",
                    Jewels = 650,
                    Price = 49.99f
                }
            }
        };
    }

    public void Initialize()
    {
        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        StandardPurchasingModule.Instance().useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_LICENSE_KEY");

        for (var i = 0; i < purchaseNameList.Count; i++)
        {
            var productName = purchaseNameList[i];
            var productId = purchaseList[productName].ProductId;

            // The generic id is what WithID looks up. Stores without an entry in IDs use the
            // generic id itself.
            builder.AddProduct(productName, ProductType.Consumable, new IDs
            {
                { productId, GooglePlay.Name },
            });
        }

        // Non-consumable, so ownership shows as a receipt on the product (see
        // IsPurchaedNonComsumable) rather than as a jewel grant.
        builder.AddProduct(UNLIMITED_PACK_ITEM_NAME, ProductType.NonConsumable, new IDs
        {
            { HEART_UNLIMITED_ITEM_ID, GooglePlay.Name },
        });

        // Receipts are checked against this tangle data and the app's bundle identifier. A receipt
        // for another bundle fails validation.
        validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        SelvezaLogger.Log("m_Controller = " + m_Controller);
        SelvezaLogger.Log("m_StoreExtensionProvider = " + m_StoreExtensionProvider);

        // Only say we are initialized if both the Purchasing references are set.
        return m_Controller != null && m_StoreExtensionProvider != null;
    }

    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            SelvezaLogger.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            SelvezaLogger.Log("RestorePurchases started ...");

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            m_StoreExtensionProvider.RestoreTransactions(OnTransactionsRestored);
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            SelvezaLogger.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// Called when Unity IAP is ready to make purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Overall Purchasing system, configured with products for this application.
        m_Controller = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions.GetExtension<IAppleExtensions>();

        SelvezaLogger.Log("m_Controller = " + m_Controller);
        SelvezaLogger.Log("m_StoreExtensionProvider = " + m_StoreExtensionProvider);

        m_StoreExtensionProvider.RegisterPurchaseDeferredListener(OnDeferred);

        SelvezaLogger.Log("Available items:");

        // A purchase still marked Proccessing when initialization completes is started again with
        // currentIAP.
        if (purchaseResult == PurchaseResult.Proccessing)
        {
            BuyProductID(currentIAP);
        }
    }

    public void OnTransactionsRestored(bool success)
    {
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        SelvezaLogger.Log("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                SelvezaLogger.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                // Ask the user if billing is disabled in device settings.
                SelvezaLogger.Log("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                // Developer configuration error; check product metadata.
                SelvezaLogger.Log("No products available for purchase!");
                break;
        }
    }

    void BuyProductID(IAPItem iap)
    {
        // Only the InitiatePurchase path returns with the state still Proccessing. Not
        // initialized, product missing or unavailable, and any exception all fall through to
        // UnknownError, so a waiting caller stops.
        purchaseResult = PurchaseResult.Proccessing;
        currentIAP = iap;

        SelvezaLogger.Log("IAPItem = " + iap.ProductId);

        try
        {
            // If the stores throw an unexpected exception, use try..catch to protect my logic here.
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_Controller.products.WithID(iap.ItemId);
                
                SelvezaLogger.Log("product = " + product);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    SelvezaLogger.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_Controller.InitiatePurchase(product);
                    return;
                }
                else
                {
                    // ... report the product look-up failure situation  
                    SelvezaLogger.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                // Starts a new initialization, but this call still ends as UnknownError and does
                // not wait for it.
                Initialize();
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.
                SelvezaLogger.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            // ... report the unexpected exception
            SelvezaLogger.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
        purchaseResult = PurchaseResult.UnknownError;
    }

    public bool IsPurchaedNonComsumable()
    {
        if (m_Controller != null)
        {
            Product product = m_Controller.products.WithID(UNLIMITED_PACK_ITEM_NAME);
            if (product != null && product.hasReceipt)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This is called when a purchase [<paramref name="e"/>] is successfully processed.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Receipts are validated only on Android, iPhone and macOS players. Elsewhere, including
        // the editor, a purchase goes straight to Complete.
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            try
            {
                // Validate throws IAPSecurityException for a receipt that fails the check. One
                // receipt can hold several entries, and each Google or Apple entry is reported
                // separately.
                var result = validator.Validate(e.purchasedProduct.receipt);
                SelvezaLogger.Log("Receipt is valid. Contents:");
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                    if (null != google)
                    {
                        SelvezaLogger.Log(google.purchaseState);

                        Dictionary<string, string> dicReceiptObj = new Dictionary<string, string>();
                        dicReceiptObj.Add("purchaseState", google.purchaseState.ToString());
                        dicReceiptObj.Add("purchaseToken", google.purchaseToken);

                        Singleton<JalsaVia>.Instance.UserTracking("receipt", google.productID, Json.Serialize(dicReceiptObj));
                    }

                    AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                    if (null != apple)
                    {
                        Dictionary<string, string> dicReceiptObj = new Dictionary<string, string>();
                        dicReceiptObj.Add("originalTransactionIdentifier", apple.originalTransactionIdentifier);
                        dicReceiptObj.Add("cancellationDate", apple.cancellationDate.ToString());
                        dicReceiptObj.Add("quantity", apple.quantity.ToString());

                        Singleton<JalsaVia>.Instance.UserTracking("receipt", apple.productID, Json.Serialize(dicReceiptObj));
                    }
                }
            }
            catch (IAPSecurityException)
            {
                purchaseResult = PurchaseResult.SecurityError;

                Dictionary<string, string> dicReceiptObj = new Dictionary<string, string>();
                dicReceiptObj.Add("receipt", e.purchasedProduct.receipt);
                Singleton<JalsaVia>.Instance.UserTracking("receipt_fake", e.purchasedProduct.definition.id, Json.Serialize(dicReceiptObj));

                // Complete tells the store the transaction is finished, so it is not delivered
                // again. The SecurityError state still ends the caller's wait.
                return PurchaseProcessingResult.Complete;
            }
        }
        // Nothing is granted here. The outcome is exposed only through purchaseResult.
        purchaseResult = PurchaseResult.Complete;

        return PurchaseProcessingResult.Complete;
    }
    /// <summary>
    /// This is called when a purchase fails.
    /// </summary>
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        SelvezaLogger.Log("Purchase failed: " + item.definition.id);
        SelvezaLogger.Log(r);
        // Fail counts as done in IsDone, which ends WaitForMacketPurchse.
        purchaseResult = PurchaseResult.Fail;

        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
    }

    /// <summary>
    /// A deferred purchase leaves the state at Proccessing, so any wait continues until a final
    /// result arrives.
    /// </summary>
    private void OnDeferred(Product item)
    {
        SelvezaLogger.Log("Purchase deferred: " + item.definition.id);
    }

    /// <summary>
    /// The state is reset to None first, so a result left from an earlier purchase cannot end this
    /// wait at once. It polls every frame for as long as the state stays Proccessing.
    /// </summary>
    public IEnumerator WaitForMacketPurchse(IAPItem virtualpack)
    {
        purchaseResult = PurchaseResult.None;
        BuyProductID(virtualpack);
        while (!IsDone())
        {
            yield return null;
        }

        SelvezaLogger.Log("purchaseResult = " + purchaseResult);
    }

    public void SetState(PurchaseResult _result)
    {
        purchaseResult = _result;
    }

    public PurchaseResult GetState()
    {
        return purchaseResult;
    }

    /// <summary>
    /// Returns null for unknown names, including the unlimited pack, which has no catalog entry.
    /// </summary>
    public IAPItem GetIAPItem(string name)
    {
        if (purchaseList.ContainsKey(name) == true)
        {
            return purchaseList[name];
        }
        return null;
    }

    /// <summary>
    /// Only None and Proccessing count as pending. Every other result, success or failure, counts
    /// as done.
    /// </summary>
    public bool IsDone()
    {
        switch (purchaseResult)
        {
            case PurchaseResult.None:
            case PurchaseResult.Proccessing:
                return false;
            default:
                return true;
        }
    }
}
