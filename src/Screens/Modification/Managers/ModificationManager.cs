/*
 * Runs the virus-upgrade screen for the current level, using the level's virus as the upgraded
 * object and the level itself as the wallet. Start binds these, builds the tab, button and mask
 * maps from the config by reflection, and then opens the first tab, which selects an ability and
 * fills its card. Selection state (selectedNameTab, selectedNameAbility, selectedAbility) is
 * shared by every redraw method and by buyClick, which reads selectedAbility as set by
 * updateCardInfo. A purchase takes money and stores a timed ProgressingAbility, which a per-second
 * InvokeRepeating poll watches until makeProgressingAbility returns true. Scene-change events
 * redraw the screen when its scene becomes active again and stop the poll when it is left.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using HackmeGameUtils;
using Common.Managers;
using Screens.Shop.Managers;
using Screens.LevelMenu.Views;

namespace Screens.Modification.Managers {
/// <summary>
/// Screen that buys virus upgrades with level money; one upgrade progresses at a time and can be
/// skipped for bitcoins (boostDevPrice, 2 here). UserModificationManager runs the same flow on the
/// player's own upgrades with bitcoins.
/// </summary>
public class ModificationManager : MonoBehaviour {
    /// <summary>
    /// Key of the codes tab, compared with lower-cased config field and tab names; code buttons
    /// appear only when the level lists them as available, and a fully used code shows "used"
    /// instead of "maximum".
    /// </summary>
    private const string codesName = "codes";

    /// <summary>
    /// The in-level screen, set when it starts; the level 1 tutorial drives it through this.
    /// </summary>
    public static ModificationManager currentManager;
    /// <summary>
    /// Set by a level's tutorial; the next screen that starts shows it once, then clears it.
    /// </summary>
    public static GameObject currentTutorialModificationPrefab;

    public GameObject virusPanel;
    public List<GameObject> tabButtons;
    public GameObject examplesPanel;
    public GameObject cardPanel;
    public GameObject timerPanel;
    public GameObject durationLabel;
    public GameObject titleAbility;
    public GameObject descriptionAbility;
    public GameObject priceAbility;
    public GameObject profitAbility;
    public GameObject profitTitleAbility;
    public GameObject durationAbility;
    public GameObject priceTitleAbility;
    public GameObject durationTitleAbility;
    public GameObject forceVirusTitle;
    public GameObject forceAntivirusTitle;
    public GameObject progressBarAntivirus;
    public GameObject maximumView;
    public GameObject bitcoinsLabel;
    public GameObject nameTabLabel;
    public GameObject sumLabel;
    public string sceneLevelName;
    public GameObject priceSkipDevLabel;
    public Animator shopAlertAnimator;
    public GameObject buyButton;
    public GameObject continueButton;
    public GameObject tutorialObject;
    public RewardForVideoView videoRewardView;

    /// <summary>
    /// Keyed by lower-cased config part name; updateAbilitesSelecting finds a button's mask at that
    /// button's own index in buttonAbilities, so these lists are read by position.
    /// </summary>
    private Dictionary<string, GameObject> panelAbilities = new Dictionary<string, GameObject>();
    protected Dictionary<string, List<GameObject>> buttonAbilities = new Dictionary<string, List<GameObject>>();
    private Dictionary<string, List<GameObject>> abilityImageMasks = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Assigned only by updateCardInfo, and only when the shown ability is below its maximum level;
    /// buyClick takes prices and durations from it.
    /// </summary>
    protected Config.Ability selectedAbility;
    protected string selectedNameAbility;
    /// <summary>
    /// Start replaces this default at once by selecting the first tab button.
    /// </summary>
    protected string selectedNameTab = "propagation";
    /// <summary>
    /// Prices, profits and durations: the virus part of Config/modification here.
    /// </summary>
    protected Config.ModificationInterface config;
    /// <summary>
    /// What is upgraded and what pays for it: the level's virus and money here.
    /// </summary>
    protected Common.Models.ModificationInterface currentModificationObject;
    protected Common.Models.ObjectWithMoneyInterface objectWithMoney;
    /// <summary>
    /// Bitcoins to skip the running upgrade when it has no priceSkip of its own.
    /// </summary>
    protected double boostDevPrice = 2;
    /// <summary>
    /// Appends "$" to prices on the card and the level views; the money total always gets "$".
    /// </summary>
    protected bool useDollarSuffix = true;
    /// <summary>
    /// Guards InvokeRepeating so that only one per-second poll runs; updateMainInfo sets it, and
    /// finishing an upgrade or leaving the scene clears it.
    /// </summary>
    protected bool timerActive;

    public Dictionary<string, List<GameObject>> ButtonAbilities {
        get { return buttonAbilities; }
    }

    public Config.Ability SelectedAbility {
        get { return selectedAbility; }
    }

    // Use this for initialization
    void Start () {
        // Order matters: the config and model must be bound before initValuesFromConfig reflects
        // over them, and the maps must exist before selectTab reads them. updateMainInfo also
        // restarts the poll if an upgrade was already running.
        currentManager = this;
        config = Config.Modification.SharedConfig.virus;
        currentModificationObject = Common.Models.Level.CurrentLevel.virus;
        objectWithMoney = Common.Models.Level.CurrentLevel;
        initValuesFromConfig();
        updateMainInfo();
        cardPanel.SetActive(false);
        selectTab(tabButtons[0]);
        updateCurrentExample();

        // SceneManager's event is static, so the handler is removed in OnDestroy; otherwise it
        // would still be called for this destroyed screen.
        SceneManager.activeSceneChanged += activeSceneChanged;
        showAbilitiesForLevel();
        priceSkipDevLabel.GetComponent<Text>().text = boostDevPrice.ToString("N0");

        if (currentTutorialModificationPrefab != null) {
            Instantiate(currentTutorialModificationPrefab, transform);
            currentTutorialModificationPrefab = null;
        }
    }

    void OnDestroy() {
        SceneManager.activeSceneChanged -= activeSceneChanged;
    }

    /// <summary>
    /// When this screen's scene becomes active again, everything is redrawn from the model, which
    /// may have changed while it was away. When another scene becomes active, the poll stops, and
    /// updateMainInfo starts it again on return.
    /// </summary>
    private void activeSceneChanged(Scene from, Scene to) {
        if (gameObject.scene == to) {
            updateMainInfo();
            showAbilitiesForLevel();
            updateCurrentPanelAbilities();
            if (selectedNameAbility != null) {
                updateCardInfo(selectedNameAbility);
            }
            AdManager.SharedManager.hideBanner();
        } else if (timerActive) {
            timerActive = false;
            CancelInvoke("updateTimerInfo");
        }
    }

    /// <summary>
    /// Called by name through InvokeRepeating and CancelInvoke, so renaming it breaks both string
    /// calls.
    /// </summary>
    private void updateTimerInfo () {
        if (currentModificationObject.ProgressingAbility == null) {
            return;
        }

        // Update duration label
        updateLastTimeLabel();

        if (currentModificationObject.makeProgressingAbility ()) {
            cancelTimerAfterProgressingAbility ();
            return;
        }
    }

    protected virtual void updateLastTimeLabel () {
        // Whole seconds left, truncated by the int cast: 12.8 s shows "12", and -0.4 s shows "0".
        var timeSpan = currentModificationObject.ProgressingAbility.dateFinish - System.DateTime.Now;
        durationLabel.GetComponent<Text>().text = ((int)timeSpan.TotalSeconds).ToString("D");
    }

    /// <summary>
    /// timerActive is cleared before updateMainInfo, so the poll restarts only if the model still
    /// holds a running upgrade.
    /// </summary>
    private void cancelTimerAfterProgressingAbility () {
        CancelInvoke ("updateTimerInfo");
        timerActive = false;

        updateMainInfo ();
        updateCurrentPanelAbilities ();
        if (selectedNameAbility != null) {
            updateCardInfo (selectedNameAbility);
        }
    }
    
    // Update is called once per frame
    void Update () {
    }

    public void clickShopButton() {
        SoundManager.SharedManager.playClick();
        ShopManager.ShowShop(this, true);
    }

    public void clickContinue() {
        SoundManager.SharedManager.playClick();
        Utils.changeActiveSceneToSceneWithName(sceneLevelName, true, true);
    }

    public void tapAbility() {
        SoundManager.SharedManager.playClick();

        // The clicked button's GameObject name is used as the ability name; later lookups
        // lower-case it.
        selectAbility(EventSystem.current.currentSelectedGameObject.name);
    }

    /// <summary>
    /// The card must be filled before buyClick runs, because updateCardInfo is what sets
    /// selectedAbility.
    /// </summary>
    public void selectAbility(string name) {
        selectedNameAbility = name;

        updateAbilitesSelecting();

        cardPanel.SetActive(true);
        updateCardInfo(selectedNameAbility);
        updateCurrentExample();
    }

    /// <summary>
    /// Uncovers only the selected button's image and masks all others, every one when none is
    /// selected; a button missing from the list would throw on the mask index.
    /// </summary>
    protected void updateAbilitesSelecting() {
        foreach (var b in buttonAbilities[selectedNameTab]) {
            if (selectedNameAbility != null && b.name.ToLower() == selectedNameAbility.ToLower()) {
                abilityImageMasks[selectedNameTab][buttonAbilities[selectedNameTab].IndexOf(b)].SetActive(false);
            } else {
                abilityImageMasks[selectedNameTab][buttonAbilities[selectedNameTab].IndexOf(b)].SetActive(true);
            }
        }
    }

    public void tapTab() {
        SoundManager.SharedManager.playClick();
        selectTab(EventSystem.current.currentSelectedGameObject);
    }

    /// <summary>
    /// Example: the running upgrade has priceSkip 0, so the price is boostDevPrice 2; a balance of
    /// 3 bitcoins becomes 1, while a balance of 1.5 only flashes the label.
    /// </summary>
    public void boostTimeTab() {
        // The running upgrade's own priceSkip if it has one, else boostDevPrice.
        double price = boostDevPrice;
        if (currentModificationObject.ProgressingAbility != null && currentModificationObject.ProgressingAbility.priceSkip > 0) {
            price = currentModificationObject.ProgressingAbility.priceSkip;
        }
        // Needs at least the price in bitcoins; otherwise the balance label flashes and nothing is
        // spent.
        if (UserManager.SharedManager.currentUser.countBitcoins >= price) {
            // The bitcoins are taken and the user saved after the model call;
            // cancelTimerAfterProgressingAbility then stops the poll and redraws the levels and
            // the card.
            currentModificationObject.makeProgressingAbility(true);

            UserManager.SharedManager.currentUser.countBitcoins -= price;
            UserManager.SharedManager.saveCurrentUser();
            cancelTimerAfterProgressingAbility();
        } else {
            bitcoinsLabel.GetComponent<Animation>().Play();
        }

        // Runs on both paths so the bitcoin label and timer panel match the model.
        updateMainInfo();
    }

    public virtual void buyClick() {
        // One upgrade progresses at a time: nothing is bought while another one runs.
        if (selectedAbility == null || currentModificationObject.ProgressingAbility != null) {
            return;
        }

        var ability = currentModificationObject.getAbilityByName(selectedNameTab, selectedNameAbility);
        // The price is indexed by the current level: at level 2, prices[2] is the cost of the next
        // step. If money is short, the IsInvoking check keeps repeated taps from stacking alerts,
        // so the shop alert hides 2 s after the first one.
        if(objectWithMoney.CountMoney < selectedAbility.prices[ability.currentLevel]) {
            sumLabel.GetComponent<Animation>().Play();
            if(!IsInvoking("hideShopAlert")) {
                shopAlertAnimator.SetBool("showAlert", true);
                Invoke("hideShopAlert", 2.0f);
            }
            return;
        }

        if (ability.currentLevel >= selectedAbility.maxLevel) {
            return;
        }
        
        sendAnalytics(selectedAbility.prices[ability.currentLevel]);

        objectWithMoney.CountMoney -= selectedAbility.prices[ability.currentLevel];
        // The money is spent now, and the upgrade is due at now plus duration[currentLevel]
        // seconds, e.g. 30 s for duration[2] = 30. While it is set, buyClick refuses every other
        // purchase.
        currentModificationObject.ProgressingAbility = new Common.Models.ProgressingAbility(selectedNameTab, selectedNameAbility, DateTime.Now.AddSeconds(selectedAbility.duration[ability.currentLevel]));

        // With ProgressingAbility now set, updateMainInfo shows the timer panel and starts the
        // poll.
        updateMainInfo();
        updateCurrentPanelAbilities();
        updateCardInfo(selectedNameAbility);
        UserManager.SharedManager.saveCurrentUser();
        SoundManager.SharedManager.playBuyModification ();
    }

    protected void hideShopAlert() {
        shopAlertAnimator.SetBool("showAlert", false);
    }

    /// <summary>
    /// nameAbility overrides the reported ability name; when null, the selected one is sent.
    /// </summary>
    protected virtual void sendAnalytics(int price, string nameAbility = null) {
        AnalyticsManager.SharedManager.didBuyModificationEvent(
            selectedNameTab,
            nameAbility == null ? selectedNameAbility : nameAbility,
            price);
    }

    #region Private

    /// <summary>
    /// The lower-cased tab name becomes the key into every map, so it must equal a config field
    /// name; the heading text is chosen by the tab's position instead.
    /// </summary>
    public void selectTab (GameObject tab) {
        selectedNameTab = tab.gameObject.name.ToLower();

        // Position 1 gives functions, 2 gives codes, and any other position, including a tab
        // missing from the list, gives propagation.
        var localizedKey = "modifscreen.propagation";
        var tabIndex = tabButtons.IndexOf(tab);
        if (tabIndex == 1) {
            localizedKey = "modifscreen.functions";
        } else if (tabIndex == 2) {
            localizedKey = "modifscreen.codes";
        }

        foreach (var button in tabButtons) {
            if (button == tab) {
                // Only the chosen tab shows its child objects and takes the blue tint; the obj !=
                // button test keeps each tab object itself active.
                Utils.childrenGameObjects (button).ForEach (delegate(GameObject obj) {
                    if(obj != button) {
                        obj.SetActive(true);
                    }
                });
                button.GetComponent<Image> ().color = Colors.ModificationBlueImproved;
            } else {
                Utils.childrenGameObjects (button).ForEach (delegate(GameObject obj) {
                    if(obj != button) {
                        obj.SetActive(false);
                    }
                });
                button.GetComponent<Image> ().color = Color.white;
            }
        }

        foreach (var panel in panelAbilities.Keys) {
            if (panel == selectedNameTab) {
                panelAbilities[panel].SetActive (true);
            } else {
                panelAbilities [panel].SetActive (false);    
            }
        }

        nameTabLabel.GetComponent<Text>().text = LocalizationManager.SharedManager.getLocalizeStringByKey(localizedKey).ToUpper();
        updateCurrentPanelAbilities();
        // The card is closed and the name cleared first, so a tab where nothing qualifies opens
        // with no card and no selection.
        cardPanel.SetActive(false);

        selectedNameAbility = null;

        selectFirstAvailableAbility();
    }

    /// <summary>
    /// A tab opens with one ability selected: the first visible one if the first is hidden, the
    /// first available code on the codes tab, else the first button. When none qualifies, the
    /// tab opens with none selected.
    /// </summary>
    protected virtual void selectFirstAvailableAbility () {
        // Only the first button's hidden state decides which branch runs.
        if (Common.Models.Level.CurrentLevel.hiddenAbilities.Contains (buttonAbilities[selectedNameTab] [0].name.ToLower ())) {
            GameObject b = buttonAbilities[selectedNameTab].Find(obj => Common.Models.Level.CurrentLevel.hiddenAbilities.Contains(obj.name.ToLower()) == false);
            if (b != null) {
                selectAbility(b.name);
            }
        } else if (selectedNameTab == codesName) {
            GameObject b = buttonAbilities[selectedNameTab].Find(obj => Common.Models.Level.CurrentLevel.availableCodes.Contains(obj.name.ToLower()));
            if (b != null) {
                selectAbility(b.name);
            }
        } else {
            selectAbility(buttonAbilities[selectedNameTab] [0].name);
        }
    }

    protected virtual void updateCurrentExample () {
        foreach (Transform example in examplesPanel.transform) {
            // Examples are matched to the ability by name, ignoring case; none is shown when
            // nothing is selected.
            if (selectedNameAbility != null && selectedNameAbility.ToLower() == example.gameObject.name.ToLower()) {
                example.gameObject.SetActive(true);
            } else {
                example.gameObject.SetActive(false);
            }
        }
    }

    protected void updateCurrentPanelAbilities() {
        if (!buttonAbilities.ContainsKey(selectedNameTab)) {
            return;
        }

        List<GameObject> buttons = buttonAbilities[selectedNameTab];
        foreach (GameObject button in buttons) {
            Transform statesTransform = button.transform.Find("States");
            if (statesTransform == null) {
                continue;
            }
            GameObject abilityItemView = statesTransform.gameObject;

            List<GameObject> children = Utils.childrenGameObjects(abilityItemView);

            // Both lookups use the lower-cased button name, so the button names must match the
            // ability names in the config and the model.
            int maxLevel = config.getAbilityByName(selectedNameTab, button.name.ToLower()).maxLevel;
            int level = currentModificationObject.getAbilityByName(selectedNameTab, button.name.ToLower()).currentLevel;
            // Example: maxLevel 5 and level 2 colour views 1 and 2 blue, view 3 white as the next
            // purchase, and views 4 and 5 gray; views without an "N" child are skipped.
            for (int i = 0; i < maxLevel; ++i) {
                GameObject childWithLevelNumName = children.Find(obj => obj.name == (i + 1).ToString());
                if (childWithLevelNumName != null) {
                    var color = Color.white;
                    if (i < level) {
                        color = Colors.ModificationBlueImproved;
                    } else if (i > level) {
                        color = Colors.ModificationGrayNotAvailable;
                    }
                    childWithLevelNumName.transform.Find("Image").gameObject.GetComponent<Image> ().color = color;
                }
            }
        }
    }

    protected virtual void updateMainInfo () {
        timerPanel.SetActive (currentModificationObject.ProgressingAbility != null);
        // Bitcoins are shown with one decimal, level money with none.
        bitcoinsLabel.GetComponent<Text>().text = UserManager.SharedManager.currentUser.countBitcoins.ToString("N1");
        sumLabel.GetComponent<Text>().text = objectWithMoney.CountMoney.ToString("n0") + "$";

        // The first tick runs at once, then one tick every second.
        if (!timerActive && currentModificationObject.ProgressingAbility != null) {
            timerActive = true;
            InvokeRepeating ("updateTimerInfo", 0.0f, 1.0f);
        }

        int forceVirus = Common.Models.Level.CurrentLevel.forceVirus();
        int forceAntivirus = Common.Models.Level.CurrentLevel.forceAntivirus();
        forceVirusTitle.GetComponent<Text>().text = forceVirus.ToString("n0");
        forceAntivirusTitle.GetComponent<Text>().text = forceAntivirus.ToString("n0");

        var progressWidth = progressBarAntivirus.transform.parent.gameObject.GetComponent<RectTransform>().rect.width;
        // Pulls the bar's right edge in by the virus share of the parent width: virus 30,
        // antivirus 70 and width 400 give -0.3 × 400 = -120, so the antivirus bar covers 280,
        // which is 70%.
        progressBarAntivirus.GetComponent<RectTransform>().offsetMax = new Vector2(-((float)forceVirus / (forceAntivirus + forceVirus)) * progressWidth, 0.0f);
    }

    /// <summary>
    /// At maximum level, the card shows the maximum (or used) view and returns before
    /// selectedAbility is assigned; otherwise it shows the next step's price, profit and duration.
    /// </summary>
    protected void updateCardInfo (string nameAbility) {
        var ability = currentModificationObject.getAbilityByName(selectedNameTab, nameAbility);
        var configAbility = this.config.getAbilityByName(selectedNameTab, nameAbility);

        titleAbility.GetComponent<Text>().text = LocalizationManager.SharedManager.getLocalizeStringByKey(configAbility.title);
        descriptionAbility.GetComponent<Text>().text = LocalizationManager.SharedManager.getLocalizeStringByKey(configAbility.descriptionKey);

        if (ability.currentLevel >= configAbility.maxLevel) {
            showHideMaximum(true);
            string maximumStr = "modifscreen.maximum";
            if(selectedNameTab == codesName) {
                maximumStr = "modifscreen.used";
            }
            maximumView.transform.Find("Text").gameObject.GetComponent<Text>().text = LocalizationManager.SharedManager.getLocalizeStringByKey(maximumStr).ToUpper ();
            return;
        }
        showHideMaximum(false);

        priceAbility.GetComponent<Text>().text = configAbility.prices[ability.currentLevel].ToString () + (useDollarSuffix ? "$" : "");
        profitAbility.GetComponent<Text>().text = configAbility.profit (ability.currentLevel);
        profitTitleAbility.GetComponent<Text>().text = LocalizationManager.SharedManager.getLocalizeStringByKey(configAbility.profitKey);
        updateDuration(configAbility.duration [ability.currentLevel]);

        selectedAbility = configAbility;
    }

    /// <summary>
    /// Seconds followed by the localized suffix, e.g. "30 sec".
    /// </summary>
    protected virtual void updateDuration (int countSeconds) {
        durationAbility.GetComponent<Text>().text = countSeconds.ToString() + " " + LocalizationManager.SharedManager.getLocalizeStringByKey("modifscreen.sec");
    }

    /// <summary>
    /// The maximum view and the purchase controls are toggled as opposites: buy, price, duration
    /// and profit with their titles.
    /// </summary>
    protected void showHideMaximum(bool show) {
        maximumView.SetActive (show);

        buyButton.SetActive(!show);
        priceAbility.SetActive (!show);
        priceTitleAbility.SetActive (!show);
        durationAbility.SetActive (!show);
        durationTitleAbility.SetActive (!show);
        profitAbility.SetActive (!show);
        profitTitleAbility.SetActive (!show);
    }

    /// <summary>
    /// Code buttons are shown only when the level lists them as available. Hidden abilities on
    /// every tab stay visible but show their Unavailable overlay and image, and can't be clicked;
    /// nothing here turns those back on.
    /// </summary>
    private void showAbilitiesForLevel () {
        // show codes
        List<GameObject> buttons = buttonAbilities[codesName];
        List<string> codes = Common.Models.Level.CurrentLevel.availableCodes;
        foreach (var button in buttons) {
            if (codes.Contains (button.name.ToLower ())) {
                button.SetActive (true);
            } else {
                button.SetActive (false);
            }
        }

        // hide modification
        foreach (var key in buttonAbilities.Keys) {
            List<GameObject> panel = buttonAbilities[key];
            foreach (var button in panel) {
                if (Common.Models.Level.CurrentLevel.hiddenAbilities.Contains(button.name.ToLower()) == false) {
                    continue;
                }

                List<GameObject> children = Utils.childrenGameObjects(button);

                children.Find(obj => obj.name == "Unavailable").SetActive(true);
                children.Find(obj => obj.name == "Image").SetActive(true);
                button.GetComponent<Button>().interactable = false;
            }
        }
    }

    /// <summary>
    /// Builds the maps by reflection: each public field of the config is a part whose panel is
    /// matched by lower-case name, and each Config.Ability field inside it needs a matching button;
    /// other fields (the skins list of the player's config) are skipped. Any mismatch throws, so
    /// scene names and config fields must agree.
    /// </summary>
    protected void initValuesFromConfig () {
        // Clearing makes a rebuild start from empty maps instead of throwing on duplicate keys.
        buttonAbilities.Clear();
        abilityImageMasks.Clear();
        panelAbilities.Clear();

        FieldInfo[] partVirusProps = config.GetType().GetFields();
        List<GameObject> partPanels = Utils.childrenGameObjects(virusPanel);

        foreach (FieldInfo partVirusProp in partVirusProps) {
            string partName = partVirusProp.Name.ToLower();
            GameObject partPanel = partPanels.Find(panel => panel.name.ToLower() == partName);
            if (partPanel == null) {
                throw new Exception("Panel with config name " + partName + " Not found");
            }
            panelAbilities.Add(partName, partPanel);

            List<GameObject> abilityPanels = Utils.childrenGameObjects(partPanel);
            object partValue = partVirusProp.GetValue(config);
            FieldInfo[] abilityProps = partValue.GetType().GetFields();
            buttonAbilities.Add(partName, new List<GameObject>());
            abilityImageMasks.Add(partName, new List<GameObject>());

            foreach (FieldInfo abilityProp in abilityProps) {
                if (!typeof(Config.Ability).IsAssignableFrom(abilityProp.FieldType)) {
                    continue;
                }
                Config.Ability abilityConfig = abilityProp.GetValue(partValue) as Config.Ability;
                if (abilityConfig == null) {
                    throw new Exception(abilityProp.Name + " not ability type!");
                }

                string abilityName = abilityProp.Name.ToLower();
                GameObject abilityButton = abilityPanels.Find(panel => panel.name.ToLower() == abilityName);
                if (abilityButton == null) {
                    throw new Exception("Panel " + abilityProp.Name + " not exist!");
                }
                buttonAbilities[partName].Add(abilityButton);

                // Only the first direct child named "Image" is taken as the button's mask.
                foreach (Transform child in abilityButton.transform) {
                    if (child.gameObject.name == "Image") {
                        abilityImageMasks[partName].Add(child.gameObject);
                        break;
                    }
                }

                // Title and States children are optional; a button without States gets no
                // per-level views.
                Transform titleTransform = abilityButton.transform.Find("Name/Title");
                if (titleTransform != null) {
                    titleTransform.GetComponent<Text>().text = LocalizationManager.SharedManager.getLocalizeStringByKey(abilityConfig.title).ToUpper();
                }

                Transform statesTransform = abilityButton.transform.Find("States");
                if (statesTransform == null) {
                    continue;
                }
                GameObject abilityItemView = statesTransform.gameObject;

                List<GameObject> levelViews = Utils.childrenGameObjects(abilityItemView);
                // Level views are named "1" to maxLevel; view "3" gets profit(2) and prices[2],
                // matching the level indexes used on the card.
                for (int i = 0; i < abilityConfig.maxLevel; ++i) {
                    GameObject levelView = levelViews.Find(obj => obj.name == (i + 1).ToString());
                    if (levelView != null) {
                        levelView.transform.Find("Profit").gameObject.GetComponent<Text>().text = abilityConfig.profit(i);
                        levelView.transform.Find("Price").gameObject.GetComponent<Text>().text = abilityConfig.prices[i].ToString() + (useDollarSuffix ? "$" : "");
                    }
                }
            }
        }
    }

    #endregion
}
}
