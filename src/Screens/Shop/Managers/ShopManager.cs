/*
 * Runs in-app purchases through Unity IAP. Start registers the seven bitcoin packs and the no-ads
 * item, purchases are started by product id, and the store then calls back into ProcessPurchase or
 * OnPurchaseFailed. A bought product is credited only after the server accepts its store receipt;
 * the user is then saved and the listeners are notified. The store controller and extension
 * provider are static, so a ShopManager started after the store is ready skips initialization and
 * only marks itself set up. The pending callback in lastAction receives (completeError,
 * serverError): (true, false) on a store failure, (false, true) on a rejected or failed check, and
 * (false, false) after crediting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using HackmeGameUtils;
using System.Linq;
using UnityEngine.SceneManagement;
using Common.Managers;
using Common.Managers.Net;

namespace Screens.Shop.Managers {
public class ShopManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// The string values are the product ids registered with the store, and ProcessPurchase matches
    /// incoming ids against them to find the enum key.
    /// </summary>
    public static readonly Dictionary<ConsumablePurchase, string> consumableIds = new Dictionary<ConsumablePurchase, string>
    {
        { ConsumablePurchase.bitcoins30, "bitcoins30" },
        { ConsumablePurchase.bitcoins110, "bitcoins110" },
        { ConsumablePurchase.bitcoins240, "bitcoins240" },
        { ConsumablePurchase.bitcoins500, "bitcoins500" },
        { ConsumablePurchase.bitcoins1000, "bitcoins1000" },
        { ConsumablePurchase.bitcoins2000, "bitcoins2000" },
        { ConsumablePurchase.bitcoins5000, "bitcoins5000" },
    };

    public static readonly Dictionary<NonConsumablePurchase, string> nonConsumableIds = new Dictionary<NonConsumablePurchase, string>
    {
        { NonConsumablePurchase.noAds, "noads" }
    };

    /// <summary>
    /// Becomes true once a store controller exists, either through OnInitialized or in Start when
    /// the static controller is already set; UI code polls it.
    /// </summary>
    public bool isSetuped;
    public ShopManagerDidPurchase purchaseDelegate;

    // Called with (completeError, serverError) once a purchase ends.
    private System.Action<bool, bool> lastAction;

    /// <summary>
    /// Static, so the initialized store outlives this component across scene changes, and other
    /// classes read products from it directly.
    /// </summary>
    public static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
        else
        {
            isSetuped = true;
        }
    }

    /// <summary>
    /// The current scene name is stored first so the shop's back button can return to it.
    /// GetSceneByName only finds a scene that is loaded; otherwise its buildIndex is -1 and the
    /// Market scene is loaded through a coroutine run on creator, because this static method has no
    /// MonoBehaviour of its own.
    /// </summary>
    public static void ShowShop(MonoBehaviour creator, bool disactiveCurrentScene = true)
    {
        var scene = SceneManager.GetSceneByName("Market");
        ShopUIManager.prevSceneName = SceneManager.GetActiveScene().name;
        if (scene.buildIndex != -1)
        {
            Utils.changeActiveSceneToSceneWithName("Market", disactiveCurrentScene);
        }
        else
        {
            creator.StartCoroutine(Utils.loadScene("Market", true, () =>
            {
                Utils.changeActiveSceneToSceneWithName("Market", disactiveCurrentScene);
            }));
        }

    }

    /// <summary>
    /// Initialization is asynchronous: the result arrives in OnInitialized or OnInitializeFailed,
    /// and until then IsInitialized stays false.
    /// </summary>
    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var key in consumableIds.Keys)
        {
            builder.AddProduct(consumableIds[key], ProductType.Consumable);
        }

        foreach (var key in nonConsumableIds.Keys)
        {
            builder.AddProduct(nonConsumableIds[key], ProductType.NonConsumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }
    
    /// <summary>
    /// Starting a purchase replaces any callback still pending from an earlier one.
    /// </summary>
    public void BuyConsumable(ConsumablePurchase type, System.Action<bool, bool> action = null)
    {
        this.lastAction = action;
        BuyProductID(consumableIds[type]);
    }

    public void BuyNonConsumable(NonConsumablePurchase type, System.Action<bool, bool> action = null)
    {
        this.lastAction = action;
        BuyProductID(nonConsumableIds[type]);
    }

    /// <summary>
    /// A missing store, an unknown product or a product not available for purchase is only logged.
    /// </summary>
    private void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    /// <summary>
    /// Only Apple platforms are handled. In Unity IAP, restored transactions come back through
    /// ProcessPurchase, so they pass the same receipt check as new purchases.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// The pack's coins are added and the user is saved before purchaseDelegate and lastAction are
    /// called, so listeners that redraw see the new balance. The callback is cleared afterwards so
    /// it cannot fire twice.
    /// </summary>
    void completeConsumable(ConsumablePurchase type)
    {
        Debug.Log("Complete consumable");
        AnalyticsManager.SharedManager.didBuyPurchase(consumableIds[type]);
        switch (type)
        {
            case ConsumablePurchase.bitcoins30:
                UserManager.SharedManager.currentUser.countBitcoins += 30;
                break;
            case ConsumablePurchase.bitcoins110:
                UserManager.SharedManager.currentUser.countBitcoins += 110;
                break;
            case ConsumablePurchase.bitcoins240:
                UserManager.SharedManager.currentUser.countBitcoins += 250;
                break;
            case ConsumablePurchase.bitcoins500:
                UserManager.SharedManager.currentUser.countBitcoins += 500;
                break;
            case ConsumablePurchase.bitcoins1000:
                UserManager.SharedManager.currentUser.countBitcoins += 1000;
                break;
            case ConsumablePurchase.bitcoins2000:
                UserManager.SharedManager.currentUser.countBitcoins += 2000;
                break;
            case ConsumablePurchase.bitcoins5000:
                UserManager.SharedManager.currentUser.countBitcoins += 5000;
                break;
            default:
                break;
        }

        UserManager.SharedManager.saveCurrentUser();
        purchaseDelegate?.Invoke();
        lastAction?.Invoke(false, false);
        lastAction = null;
    }

    /// <summary>
    /// Buying no-ads sets disableAds and saves it; other values are only reported to analytics
    /// before the listeners are notified.
    /// </summary>
    void completeNonConsumable(NonConsumablePurchase type)
    {
        AnalyticsManager.SharedManager.didBuyPurchase(nonConsumableIds[type]);
        if (type == NonConsumablePurchase.noAds)
        {
            UserManager.SharedManager.currentUser.disableAds = true;
            UserManager.SharedManager.saveCurrentUser();
        }

        purchaseDelegate?.Invoke();
        lastAction?.Invoke(false, false);
        lastAction = null;
    }

    // The server checks the store's receipt; only a purchase it accepts is completed.
    void checkReceipt(Product product, System.Action complete)
    {
        // The complete action runs only on a success response. A rejected receipt and a network
        // error both report (false, true) and clear the callback.
        NetPurchaseManager.SharedManager.checkPurchase(product.receipt, response =>
        {
            if (response.success)
            {
                complete();
            }
            else
            {
                lastAction?.Invoke(false, true);
                lastAction = null;
            }
        }, error =>
        {
            lastAction?.Invoke(false, true);
            lastAction = null;
        });
    }

    /// <summary>
    /// Keeps the controller and provider in the static fields, which makes IsInitialized true and
    /// lets the UI leave its waiting state.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        isSetuped = true;
    }


    /// <summary>
    /// isSetuped stays false here, so anything polling it keeps waiting.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// The purchased id is matched with an ordinal comparison against both tables. FirstOrDefault
    /// on a dictionary yields a default pair whose Value is null when nothing matches, which is
    /// what the null test checks. Complete is returned at once, and crediting happens later in the
    /// server check's callback.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (consumableIds.FirstOrDefault(x => string.Equals(args.purchasedProduct.definition.id, x.Value, StringComparison.Ordinal)).Value != null)
        {
            var keyPair = consumableIds.First(x => x.Value == args.purchasedProduct.definition.id);
            checkReceipt(args.purchasedProduct, () => completeConsumable(keyPair.Key));
        }
        else if (nonConsumableIds.FirstOrDefault(x => string.Equals(args.purchasedProduct.definition.id, x.Value, StringComparison.Ordinal)).Value != null)
        {
            var keyPair = nonConsumableIds.First(x => x.Value == args.purchasedProduct.definition.id);
            checkReceipt(args.purchasedProduct, () => completeNonConsumable(keyPair.Key));
        }
        else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Reports (true, false) to the pending callback and clears it before logging.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        lastAction?.Invoke(true, false);
        lastAction = null;
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
}
