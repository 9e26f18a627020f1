/*
 * Guides the player through the level 1 modification screen by highlighting one button at a time
 * and waiting for a press. In each frame, Update handles the current step: it moves the
 * clickButton listener from the previous button to the next, shows localized text for the
 * highlighted objects, and reports to analytics. clickButton then adds one to step, so the
 * following block runs on a later frame. trySetup takes the buttons from
 * ModificationManager.currentManager, and Update keeps retrying it before calling the base setup.
 * At two steps the level's money is raised to the selected ability's first price, so the purchase
 * step can be completed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_1
{
    /// <summary>
    /// First level tutorial mananger.
    /// </summary>
    public class ModificationTutorialManager : Screens.Levels.Views.UI.TutorialManager
    {
        /// <summary>
        /// Tab and ability buttons, panels and tutorialObject are all copied from the modification
        /// manager in trySetup.
        /// </summary>
        GameObject codesButton;
        GameObject profitButton;
        GameObject propagationButton;
        GameObject cardPanel;

        GameObject ethAbility;
        GameObject wifiAbility;
        GameObject spamAbility;
        GameObject codeAbility;
        GameObject buyButton;
        GameObject continueButton;

        /// <summary>
        /// True once trySetup has found a modification manager; until then Update does nothing
        /// else.
        /// </summary>
        bool isSetupedModificationViews = false;
        bool hideBeforeWifi = false;

        // Use this for initialization
        void Start()
        {
            // Fails quietly if no modification manager exists yet; Update retries it.
            this.trySetup();
        }

        // Update is called once per frame
        void Update()
        {
            if (Common.Models.Level.CurrentLevel == null)
            {
                return;
            }

            // The views are resolved before the base setup, and each happens in its own frame.
            if (!this.isSetupedModificationViews)
            {
                this.trySetup();
                return;
            }

            if (!isSetuped)
            {
                setup();
                return;
            }

            // Step values with no block here, such as 0, 1, 10, 17, 25 and 26, leave Update idle.
            // Step 2 opens the profit tab and points at the propagation tab button; a click raises
            // step from 3 to 4.
            if (step == 2)
            {
                step++;

                var list = new List<GameObject>
                {
                    this.propagationButton
                };

                Screens.Modification.Managers.ModificationManager.currentManager.selectTab(profitButton);
                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.5"), auto: false, objects: list, manual: true);

                propagationButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // The listener moves from the propagation tab to the first propagation ability; a
            // click raises step from 5 to 6.
            if (step == 4)
            {
                step++;
                this.propagationButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                this.ethAbility.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { ethAbility };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.6"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // Highlights the card panel and listens to the buy button; a purchase raises step from
            // 7 to 8.
            if (step == 6)
            {
                step++;
                this.ethAbility.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.cardPanel };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.7"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // The continue click raises step from 9 to 10, a value no block here handles.
            if (step == 8)
            {
                step++;
                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                this.continueButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);


                var list = new List<GameObject> { this.continueButton };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.8"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // Selects the wifi ability in the manager and highlights its button; a click raises
            // step from 12 to 13.
            if (step == 11)
            {
                step++;
                this.wifiAbility.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { wifiAbility };

                Screens.Modification.Managers.ModificationManager.currentManager.selectAbility("wifi");
                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.wifi.1"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            if (step == 13)
            {
                step++;
                this.wifiAbility.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.cardPanel };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.wifi.2"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // Repeats the step 8 text; continue raises step from 16 to 17.
            if (step == 15)
            {
                step++;
                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                this.continueButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.continueButton };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.8"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // Points at the profit tab; a click raises step from 19 to 20.
            if (step == 18)
            {
                step++;
                this.profitButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.profitButton };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.13"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            if (step == 20)
            {
                step++;
                this.profitButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                // Selects spam before its button is highlighted; a click raises step from 21 to
                // 22.
                Screens.Modification.Managers.ModificationManager.currentManager.selectAbility("spam");
                this.spamAbility.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { spamAbility };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.14"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            if (step == 22)
            {
                step++;
                this.spamAbility.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                // Raises money to at least the first price of the selected ability: 20 money with
                // a price of 50 becomes 50, while 80 stays 80. prices must have at least one
                // entry.
                Common.Models.Level.CurrentLevel.countMoney =
                    System.Math.Max(Common.Models.Level.CurrentLevel.countMoney,
                                    Screens.Modification.Managers.ModificationManager.currentManager.SelectedAbility.prices[0]);
                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.cardPanel };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.15"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
            // After the purchase, the text has no highlighted objects and is hidden after 8
            // seconds; step then stays at 25 here.
            if (step == 24)
            {
                step++;
                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.16"), auto: false, objects: null, manual: false);

                doActionWithDelay(8, this.hideTutorialObject);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            // Points at the codes tab; a click raises step from 28 to 29.
            if (step == 27)
            {
                step++;

                this.codesButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.codesButton };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.19"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            if (step == 29)
            {
                step++;
                this.codesButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                // Highlights the first codes ability; a click raises step from 30 to 31.
                this.codeAbility.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.codeAbility };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.20"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            if (step == 31)
            {
                step++;
                this.codeAbility.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                // Same money rule as step 22, applied to whatever ability the manager has selected
                // at this point.
                Common.Models.Level.CurrentLevel.countMoney =
                    System.Math.Max(Common.Models.Level.CurrentLevel.countMoney,
                                    Screens.Modification.Managers.ModificationManager.currentManager.SelectedAbility.prices[0]);

                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.clickButton);

                var list = new List<GameObject> { this.cardPanel };

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.21"), auto: false, objects: list, manual: true);
                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }

            // Final purchase, after which the text hides after 8 seconds and step rests at 34.
            if (step == 33)
            {
                step++;
                this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);

                showTutorialWithText(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("tutorial.level1.22"), auto: false, objects: null, manual: false);

                doActionWithDelay(8, this.hideTutorialObject);

                Common.Managers.AnalyticsManager.SharedManager.didStepLevelTutorial(step - 1, "Level 1");
            }
        }

        /// <summary>
        /// Shared handler for every highlighted button. It always detaches from continue and buy,
        /// so a second press of either cannot add another step; other buttons are detached by the
        /// next step block.
        /// </summary>
        private void clickButton()
        {
            step++;
            this.continueButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);
            this.buyButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveListener(this.clickButton);
        }

        private void trySetup()
        {
            // Tab indices 0, 1 and 2 map to propagation, profit and codes. Ability buttons come
            // from the ButtonAbilities lists under the keys used below.
            if (Screens.Modification.Managers.ModificationManager.currentManager != null)
            {
                var manager = Screens.Modification.Managers.ModificationManager.currentManager;

                this.codesButton = manager.tabButtons[2];
                this.propagationButton = manager.tabButtons[0];
                this.profitButton = manager.tabButtons[1];

                this.ethAbility = manager.ButtonAbilities["propagation"][0];
                this.wifiAbility = manager.ButtonAbilities["propagation"][1];
                this.spamAbility = manager.ButtonAbilities["profit"][1];
                this.codeAbility = manager.ButtonAbilities["codes"][0];

                this.cardPanel = manager.cardPanel;
                this.buyButton = manager.buyButton;
                this.continueButton = manager.continueButton;
                // Replaces the inherited tutorialObject, so the base class works with the
                // modification manager's object.
                this.tutorialObject = manager.tutorialObject;

                this.isSetupedModificationViews = true;
            }
        }
    }
}
