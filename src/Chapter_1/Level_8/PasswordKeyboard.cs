/*
 * Fills a four-slot display one character per button press, taking each character from the Text on
 * the currently selected UI object; a full match calls the unlock delegate, and a filled mismatch
 * sets the animator's lose flag. OnEnable resets the slots whenever the object is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Chapter_1.Level_8
{
    public class PasswordKeyboard : MonoBehaviour
    {
        public Text passwordText;

        public PasswordKeyboardDelegate unlock;

        private Animator animator;

        void Start()
        {
            animator = GetComponent<Animator>();
        }

        public void closeDown()
        {
            gameObject.SetActive(false);
        }

        void OnEnable()
        {
            passwordText.text = "****";
        }

        public void buttonDown()
        {
            // Finds the first unfilled slot; once none is left, presses are ignored.
            int slotIndex = passwordText.text.IndexOf("*");
            if(slotIndex == -1)
                return;

            string enteredPart = passwordText.text.Substring(0, slotIndex);

            // Replaces only that asterisk, e.g. "2***" plus "0" gives "20**".
            passwordText.text =  enteredPart + EventSystem.current.currentSelectedGameObject.GetComponent<Text>().text
                + passwordText.text.Substring(slotIndex+1, passwordText.text.Length-slotIndex-1);

            if(passwordText.text == "20!8")
            {
                unlock();
            }
            else if(!passwordText.text.Contains("*"))
            {
                // Reached only when every slot is filled without matching.
                animator.SetBool("isLose", true);
            }
        }

        public void stopWinLoseAnimations()
        {
            animator.SetBool("isWin", false);
            animator.SetBool("isLose", false);

            gameObject.SetActive(false);
        }
    }
}
