using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using HackmeGameUtils;
using System.Linq;
using Muks.Tween;
using UnityEngine.SceneManagement;

public delegate void ShopManagerDidPurchase();
public enum ConsumablePurchase { bitcoins20, bitcoins50, bitcoins110, bitcoins240, bitcoins500, bitcoins750, bitcoins999 };
public enum NonConsumablePurchase { noAds };

public class ShopManager : MonoBehaviour, IStoreListener
{
    public static readonly Dictionary<ConsumablePurchase, string> consumableIds = new Dictionary<ConsumablePurchase, string>
    {
        { ConsumablePurchase.bitcoins20, "bitcoins30" },
        { ConsumablePurchase.bitcoins50, "bitcoins50" },
        { ConsumablePurchase.bitcoins110, "bitcoins110" },
        { ConsumablePurchase.bitcoins240, "bitcoins240" },
        { ConsumablePurchase.bitcoins500, "bitcoins500" },
        { ConsumablePurchase.bitcoins750, "bitcoins750" },
        { ConsumablePurchase.bitcoins999, "bitcoins999" },
    };

    public static readonly Dictionary<NonConsumablePurchase, string> nonConsumableIds = new Dictionary<NonConsumablePurchase, string>
    {
        { NonConsumablePurchase.noAds, "noads" }
    };

    public bool isSetuped;
    public ShopManagerDidPurchase purchaseDelegate;

    private System.Action lastAction;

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
    
    public void BuyConsumable(ConsumablePurchase type, System.Action action = null)
    {
        this.lastAction = action;
        BuyProductID(consumableIds[type]);
    }

    public void BuyNonConsumable(NonConsumablePurchase type, System.Action action = null)
    {
        this.lastAction = action;
        BuyProductID(nonConsumableIds[type]);
    }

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

    void completeConsumable(ConsumablePurchase type)
    {
        Debug.Log("Complete consumable");
        AnalyticsManager.SharedManager.didBuyPurchase(consumableIds[type]);
        switch (type)
        {
            case ConsumablePurchase.bitcoins50:
                UserManager.SharedManager.currentUser.countBitcoins += 50;
                break;
            case ConsumablePurchase.bitcoins20:
                UserManager.SharedManager.currentUser.countBitcoins += 20;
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
            case ConsumablePurchase.bitcoins750:
                UserManager.SharedManager.currentUser.countBitcoins += 750;
                break;
            case ConsumablePurchase.bitcoins999:
                UserManager.SharedManager.currentUser.countBitcoins += 999;
                break;
            default:
                break;
        }

        UserManager.SharedManager.saveCurrentUser();
        purchaseDelegate?.Invoke();
        lastAction?.Invoke();
        lastAction = null;
    }

    void completeNonConsumable(NonConsumablePurchase type)
    {
        AnalyticsManager.SharedManager.didBuyPurchase(nonConsumableIds[type]);
        if (type == NonConsumablePurchase.noAds)
        {
            UserManager.SharedManager.currentUser.disableAds = true;
            UserManager.SharedManager.saveCurrentUser();
        }

        purchaseDelegate?.Invoke();
        lastAction?.Invoke();
        lastAction = null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        isSetuped = true;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (consumableIds.FirstOrDefault(x => string.Equals(args.purchasedProduct.definition.id, x.Value, StringComparison.Ordinal)).Value != null)
        {
            var keyPair = consumableIds.First(x => x.Value == args.purchasedProduct.definition.id);
            completeConsumable(keyPair.Key);
        }
        else if (nonConsumableIds.FirstOrDefault(x => string.Equals(args.purchasedProduct.definition.id, x.Value, StringComparison.Ordinal)).Value != null)
        {
            var keyPair = nonConsumableIds.First(x => x.Value == args.purchasedProduct.definition.id);
            completeNonConsumable(keyPair.Key);
        }
        else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        lastAction?.Invoke();
        lastAction = null;
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
