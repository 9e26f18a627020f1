/*
 * InputField that can show an error: a child named "Mistake" acts as a border and a child named
 * "Advice" holds the message, and both are hidden in Start. Start must run before showError, since
 * it is where these children are found.
 */
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.DarkNet.Auth.Views
{
    public class LoginInputFieldWithError : InputField
    {
        protected GameObject errorBorder;
        protected Text textError;

        protected override void Start()
        {
            base.Start();

            var children = Utils.childrenGameObjects(this.gameObject);
            this.errorBorder = children.Find(delegate (GameObject obj) { return obj.name == "Mistake"; });
            this.errorBorder.SetActive(false);

            this.textError = children.Find(delegate (GameObject obj) { return obj.name == "Advice"; }).GetComponent<Text>();
            this.textError.gameObject.SetActive(false);

            // Any edit to the text hides a shown error.
            this.onValueChanged.AddListener(delegate (string obj)
                 {
                     this.hideErrorIfNeed();
                 });
        }

        public void showError(string error)
        {
            this.errorBorder.SetActive(true);
            this.textError.gameObject.SetActive(true);
            this.textError.text = error;
        }

        private void hideErrorIfNeed()
        {
            // Acts only while the border is active in the hierarchy, so editing a field with no
            // error shown does nothing.
            if (this.errorBorder.activeInHierarchy == true)
            {
                this.errorBorder.SetActive(false);
                this.textError.gameObject.SetActive(false);
            }
        }

        public void changeTypeVisiblePassword()
        {
            if (this.contentType == ContentType.Password)
            {
                this.contentType = ContentType.Standard;
            }
            else {
                this.contentType = ContentType.Password;
            }

            // Gives the field focus again after the content type changes.
            this.Select();
        }
    }
}
