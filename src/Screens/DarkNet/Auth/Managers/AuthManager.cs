/*
 * Drives the dark net login and sign-up screen: it validates the input fields, calls
 * NetUserManager, and on success moves to the DarkMenu scene. Both flows show the loading
 * indicator before the network call and hide it in every callback. After that they either refresh
 * the bitcoin balance and change scene, or show errors on the fields or in an error view. The
 * check helpers return true when a field fails and show the message on that field themselves.
 */
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Proyecto26;
using System;
using Common.Managers.Net;
using Common.Managers;
using Screens.DarkNet.Auth.Views;
using Screens.Shop.Managers;

namespace Screens.DarkNet.Auth.Managers
{
    public class AuthManager : MonoBehaviour
    {
        public GameObject loginView;
        public GameObject signUpView;

        public GameObject errorLoginView;

        public Text countBitcoins;

        public LoginInputFieldWithError signInLoginText;
        public LoginInputFieldWithError signInPasswordText;
        public LoginInputFieldWithError signUpLoginText;
        public LoginInputFieldWithError signUpPasswordText;
        public LoginInputFieldWithError signUpEmailText;

        void Start()
        {
            this.updateInfo();

            // GetSceneByName gives buildIndex -1 when MainMenu is not loaded; it is then loaded
            // through Utils.loadScene and deactivated in the completion callback.
            if (SceneManager.GetSceneByName("MainMenu").buildIndex == -1)
            {
                StartCoroutine(Utils.loadScene("MainMenu", true, () =>
                {
                    Utils.deactivateScene(SceneManager.GetSceneByName("MainMenu"), true);
                }));
            }
        }

        void OnEnable()
        {
            this.updateInfo();
        }

        public void openShopClick()
        {
            SoundManager.SharedManager.playClick();

            ShopManager.ShowShop(this, true);
        }

        public void backPressed()
        {
            Utils.changeActiveSceneToSceneWithName("MainMenu", true, true);
            SoundManager.SharedManager.playClick();
        }

        /// <summary>
        /// True shows the login view and false the sign-up view; exactly one is active after the
        /// call.
        /// </summary>
        public void changeVisibleLoginScreen(bool visible)
        {
            this.loginView.SetActive(visible);
            this.signUpView.SetActive(!visible);
        }

        public void loginClick()
        {
            // The || short-circuits, so when the login is empty only that field shows an error and
            // the password is not checked.
            if (this.checkEmptyInputField(this.signInLoginText) || this.checkEmptyInputField(this.signInPasswordText))
            {
                return;
            }

            var login = this.signInLoginText.text;
            var password = this.signInPasswordText.text;
            ProgressIndicatorManager.SharedManager.showLoadingIndicator();

            NetUserManager.SharedManager.login(login, password, () =>
            {
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                this.updateInfo();
                this.showDarkNetMenu();
            }, () =>
            {
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                this.errorLoginView.SetActive(true);
                // Hides the login error view again after a delay of 5, passed to
                // Utils.asyncActionWithDelay.
                StartCoroutine(Utils.asyncActionWithDelay(5, () =>
                {
                    this.errorLoginView.SetActive(false);
                }));
            });
        }

        private void showDarkNetMenu()
        {
            // Switches straight to DarkMenu when it is already loaded; otherwise it loads the
            // scene first and switches in the completion callback.
            if (SceneManager.GetSceneByName("DarkMenu").buildIndex != -1)
            {
                Utils.changeActiveSceneToSceneWithName("DarkMenu", true, true);
            }
            else
            {
                StartCoroutine(Utils.loadScene("DarkMenu", true, () =>
                    {
                        Utils.changeActiveSceneToSceneWithName("DarkMenu", true, true);
                    }));
            }

        }

        public void signUpClick()
        {
            // Checks run in the order login, password, email empty, email format, and stop at the
            // first failure; checkIsEmail returns true for an invalid address.
            if (this.checkEmptyInputField(this.signUpLoginText) || this.checkEmptyInputField(this.signUpPasswordText) || this.checkEmptyInputField(this.signUpEmailText) || this.checkIsEmail(this.signUpEmailText))
            {
                return;
            }

            var login = this.signUpLoginText.text;
            var password = this.signUpPasswordText.text;
            var email = this.signUpEmailText.text;
            ProgressIndicatorManager.SharedManager.showLoadingIndicator();

            NetUserManager.SharedManager.signUp(login, email, password, () =>
            {
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                this.updateInfo();
                this.showDarkNetMenu();

            }, (RequestException err)=>{
                
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                // Status 430 marks a taken username and 431 a taken email, each shown on its own
                // field; any other failure opens the generic server error view.
                if (err.StatusCode == 430L)
                {
                    this.signUpLoginText.showError(LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.auth.error.usernameExist"));
                }
                else if (err.StatusCode == 431L)
                {
                    this.signUpEmailText.showError(LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.auth.error.emailExist"));
                }
                else
                {
                    ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
                }

            });
        }

        private bool checkIsEmail(LoginInputFieldWithError inputField)
        {
            if (this.IsEmail(inputField.text) == false)
            {
                inputField.showError(LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.auth.error.emailNotValid"));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Treats both empty and null text as missing.
        /// </summary>
        private bool checkEmptyInputField(LoginInputFieldWithError inputField)
        {
            if (inputField.text == string.Empty || inputField.text == null)
            {
                inputField.showError(LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.auth.error.emptyfield"));
                return true;
            }

            return false;
        }

        private void updateInfo()
        {
            // Drops the fraction before formatting with group separators: 1234.9 bitcoins show as
            // "1,234" under an English culture.
            this.countBitcoins.text = Math.Truncate(UserManager.SharedManager.currentUser.countBitcoins).ToString("N0");
        }

        private bool IsEmail(string address)
        {
            string[] parts;
            if (address.Split(new Char[] { '@' }).Length == 2)
            {
                parts = address.Split(new Char[] { '@' });
                string[] domainParts = parts[1].Split(new Char[] { '.' });
                if (domainParts.Length >= 2)
                {
                    if (domainParts[domainParts.Length - 1].Length == 0)
                        return false;
                    else
                        return true;
                }
            }
            return false;
        }
    }
}
