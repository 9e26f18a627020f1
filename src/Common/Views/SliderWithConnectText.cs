/*
 * Mirrors a sibling Slider's value into a Text label, formatted with no decimals when the slider
 * uses whole numbers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Common.Views
{
    public class SliderWithConnectText : MonoBehaviour
    {
        public Text text;
        private Slider slider;

        void Start()
        {
            this.slider = this.GetComponent<Slider>();
            this.slider.onValueChanged.AddListener(this.changeSliderValue);
            // Shows the starting value before any change event fires.
            this.changeSliderValue(this.slider.value);
        }

        private void changeSliderValue(float value)
        {
            this.text.text = this.slider.wholeNumbers == false ? value.ToString() : value.ToString("N0");
        }
    }
}
