using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using HackmeGameUtils;
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class ShopUIManager : MonoBehaviour
{
    public GameObject shopManagerObject;

    public static DateTime lastDateVideoBitcoin = DateTime.Now;
    public static DateTime lastDateVideoMoney = DateTime.Now;

    public List<GameObject> bitcoinPriceLabels;
    public List<GameObject> bitcoinButtons;
    public GameObject bitcoinsLabel;

    public List<GameObject> bitcoinToMoneyObjects;
    public Text priceBitcoinToMoneyLabel;
    public Text countMoneyAfterTransferLabel;
    public Text moneyLabel;

    public GameObject progressIndicator;
    public Button noAdsButton;
    public GameObject noAdsMasking;

    public Button bitcoinVideoReward;
    public Button moneyVideoReward;
    public Image moneyVideoRewardCam;
    public Image bitcoinVideoRewardCam;
    public Text bitcoinVideoRewardLastTime;
    public Text moneyVideoRewardLastTime;

    private bool isSetuped;
    private ShopManager shopManager;

    private double priceBitcoinTransfer = 10;
    private double countMoneyTransfer = 500;

    void Start()
    {
        shopManager = shopManagerObject.GetComponent<ShopManager>();
        shopManager.purchaseDelegate += didPurchase;
        updateUI();
        progressIndicator.SetActive(true);
        priceBitcoinToMoneyLabel.text = priceBitcoinTransfer.ToString("N0");
        countMoneyAfterTransferLabel.text = countMoneyTransfer.ToString("N0") + "$";
    }

    void Update()
    {
        if (shopManager.isSetuped && !isSetuped)
        {
            setupUI();
            isSetuped = true;
            progressIndicator.SetActive(false);
        }
        // While a video reward waits out its time, its minutes count down and its button comes
        // back when the time is over.
        if (!bitcoinVideoReward.interactable || !moneyVideoReward.interactable)
        {
            updateUI();
        }
    }

    public void restorePurchases()
    {
        var product = ShopManager.m_StoreController.products.WithID(ShopManager.nonConsumableIds[NonConsumablePurchase.noAds]);
        UserManager.SharedManager.currentUser.disableAds = !(product.transactionID == null);
        shopManager.RestorePurchases();
    }

    public void clickBitcoinButton()
    {
        var purchase = (ConsumablePurchase)bitcoinButtons.IndexOf(EventSystem.current.currentSelectedGameObject);
        progressIndicator.SetActive(true);
        shopManager.BuyConsumable(purchase, () =>
        {
            progressIndicator.SetActive(false);
        });
        SoundManager.SharedManager.playClick();
    }

    public void clickBitcoinVideoReward()
    {
        var lastMuted = SoundManager.SharedManager.Muted;
        SoundManager.SharedManager.Muted = true;
        AdManager.SharedManager.showAdForPurchase((bool finished) =>
        {
            SoundManager.SharedManager.Muted = lastMuted;
            if (finished)
            {
                UserManager.SharedManager.currentUser.countBitcoins += 10;
                UserManager.SharedManager.saveCurrentUser();
                lastDateVideoBitcoin = DateTime.Now.AddMinutes(20);
                updateUI();
            }
        });
    }

    public void clickNoAdsButton()
    {
        progressIndicator.SetActive(true);
        shopManager.BuyNonConsumable(NonConsumablePurchase.noAds, () =>
        {
            progressIndicator.SetActive(false);
        });
    }

    public void clickMoneyVideoReward()
    {
        var lastMuted = SoundManager.SharedManager.Muted;
        SoundManager.SharedManager.Muted = true;
        AdManager.SharedManager.showAdForPurchase((bool finished) =>
        {
            SoundManager.SharedManager.Muted = lastMuted;
            if (finished)
            {
                Models.Level.CurrentLevel.countMoney += 500;
                UserManager.SharedManager.saveCurrentUser();
                lastDateVideoMoney = DateTime.Now.AddMinutes(20);
                updateUI();
            }
        });
    }

    public void clickBitcoinToMoneyButton()
    {
        if (UserManager.SharedManager.currentUser.countBitcoins >= priceBitcoinTransfer)
        {
            UserManager.SharedManager.currentUser.countBitcoins -= priceBitcoinTransfer;
            Models.Level.CurrentLevel.countMoney += countMoneyTransfer;
            UserManager.SharedManager.saveCurrentUser();
            updateUI();
        }
        else
        {
            bitcoinsLabel.GetComponent<Animation>().Play();
        }
    }

    public static string prevSceneName;
    public void clickBackButton()
    {
        Utils.changeActiveSceneToSceneWithName(prevSceneName);
        SoundManager.SharedManager.playClick();
    }

    void didPurchase()
    {
        updateUI();
    }

    void setupUI()
    {
        updateBitcoinButtonPrices();
        updateUI();
        foreach (var object_ in bitcoinToMoneyObjects)
        {
            object_.SetActive(Models.Level.CurrentLevel != null);
        }
    }

    void updateUI()
    {
        noAdsButton.interactable = !(UserManager.SharedManager.currentUser.disableAds);
        noAdsMasking.SetActive(!noAdsButton.interactable);

        if (Models.Level.CurrentLevel != null)
        {
            moneyLabel.text = Models.Level.CurrentLevel.countMoney.ToString("N0") + "$";
        }
        else
        {
            moneyLabel.text = string.Empty;
        }
        bitcoinsLabel.GetComponent<Text>().text = UserManager.SharedManager.currentUser.countBitcoins.ToString("N0");

        if (DateTime.Now < lastDateVideoBitcoin)
        {
            bitcoinVideoReward.interactable = false;
            bitcoinVideoRewardCam.enabled = false;
            bitcoinVideoRewardLastTime.text = string.Format("{0} min.", lastDateVideoBitcoin.Subtract(DateTime.Now).Minutes);
        }
        else
        {
            bitcoinVideoRewardCam.enabled = true;
            bitcoinVideoRewardLastTime.text = string.Empty;
            bitcoinVideoReward.interactable = true;
        }

        if (DateTime.Now < lastDateVideoMoney)
        {
            moneyVideoReward.interactable = false;
            moneyVideoRewardCam.enabled = false;
            moneyVideoRewardLastTime.text = string.Format("{0} min.", lastDateVideoMoney.Subtract(DateTime.Now).Minutes);
        }
        else
        {
            moneyVideoRewardLastTime.text = string.Empty;
            moneyVideoReward.interactable = true;
            moneyVideoRewardCam.enabled = true;
        }
    }

    void updateBitcoinButtonPrices()
    {
        for (int i = 0; i < 7; i++)
        {
            var key = (ConsumablePurchase)i;
            var prodId = ShopManager.consumableIds[key];
            var product = ShopManager.m_StoreController.products.WithID(prodId);
            bitcoinPriceLabels[i].GetComponent<Text>().text = product.metadata.localizedPriceString;
        }
    }
}
