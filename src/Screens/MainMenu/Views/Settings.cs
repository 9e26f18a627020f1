/*
 * Settings menu. The component's own Button toggles the isSelected animator flag, the language
 * button cycles to the next language, and the sound button flips the global mute. The language
 * label shows the language a tap will switch to, and the speaker sprite is refreshed at Start and
 * after each toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using Common.Managers;

namespace Screens.MainMenu.Views
{
    public class Settings : MonoBehaviour
    {
        public GameObject volumeButton;
        public GameObject langButton;
        public Sprite unmuted;
        public Sprite muted;

        // Use this for initialization
        void Start()
        {
            // The language label and the Button are optional on this object; each is wired only if
            // present.
            if (langButton != null)
            {
                langButton.GetComponent<Text>().text = LocalizationManager.SharedManager.nextLang().ToUpper();
            }

            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().onClick.AddListener(settingsButtonClick);
            }

            updateSoundImage();
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void langClick()
        {
            // Switches to the next language, then asks again for the label, which now names the
            // language after it.
            LocalizationManager.SharedManager.changeLangTo(LocalizationManager.SharedManager.nextLang());
            langButton.GetComponent<Text>().text = LocalizationManager.SharedManager.nextLang().ToUpper();
            SoundManager.SharedManager.playClick();
        }

        public void soundClick()
        {
            SoundManager.SharedManager.Muted = !SoundManager.SharedManager.Muted;
            SoundManager.SharedManager.playClick();
            updateSoundImage();
        }

        void updateSoundImage()
        {
            // Picks the sprite from the mute state: the unmuted field is used while muted, and the
            // muted field otherwise.
            if (SoundManager.SharedManager.Muted)
            {
                volumeButton.GetComponent<Image>().sprite = unmuted;
            }
            else
            {
                volumeButton.GetComponent<Image>().sprite = muted;
            }
        }

        public void settingsButtonClick()
        {
            // Sets the flag to the opposite of its current value, so each tap flips it.
            GetComponent<Animator>().SetBool("isSelected", !GetComponent<Animator>().GetBool("isSelected"));
            SoundManager.SharedManager.playClick();
        }
    }
}
