/*
 * Fills a four-slot masked field one character at a time from the Text label of the currently
 * selected button, invokes the unlock delegate when the field matches the target string, and sets
 * the Animator's lose flag once every slot is filled with anything else.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_8
{
    public class PasswordKeyboard : MonoBehaviour
    {
        public Text passwordText;
        public PasswordKeyboardDelegate unlock;

        private Animator animator;

        // Start is called before the first frame update
        void Start()
        {
            animator = GetComponent<Animator>();
        }

        public void closeDown() {
            gameObject.SetActive(false);
        }

        void OnEnable()
        {
            // Resets the mask on every enable, so reopening after closeDown or
            // stopWinLoseAnimations starts empty.
            passwordText.text = "****";
        }

        public void buttonDown() {
            // Example: with "2***", index is 1, so the new text is "2" + label + "**".
            var index = passwordText.text.IndexOf("*");
            if(index == -1) {
                return;
            }

            var substring = passwordText.text.Substring(0, index);
            passwordText.text = substring +
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Text>().text +
                passwordText.text.Substring(index+1, passwordText.text.Length-index-1);
            if (passwordText.text == "20!8") {
                unlock.Invoke();
            }
            else if (!passwordText.text.Contains("*")) {
                animator.SetBool("isLose", true);
            }
        }

        /// <summary>
        /// Clears both flags before hiding the keyboard.
        /// </summary>
        public void stopWinLoseAnimations() {
            animator.SetBool("isWin", false);
            animator.SetBool("isLose", false);
            gameObject.SetActive(false);
        }
    }
}
