/*
 * Shows a button's selected state by switching between two child glow objects and tinting its
 * text, image and button colors. setSelected can be called before Start: the value is stored and
 * applied once Start has found the children named "white" and "lumen" and the components.
 */
using UnityEngine;
using UnityEngine.UI;
using HackmeGameUtils;
using Common.Managers;

namespace Common.Views
{
    public class ButtonWithLumen : MonoBehaviour
    {
        GameObject whiteLumen;
        GameObject blueLumen;

        public Text text;
        private Image image;
        private Button button;
        bool isSetuped = false;
        bool lastSelected = false;

        void Start()
        {
            var goChildrenGameObjects = Utils.childrenGameObjects(this.gameObject);

            this.whiteLumen = goChildrenGameObjects.Find(delegate (GameObject obj) { return obj.name == "white"; });
            this.blueLumen = goChildrenGameObjects.Find(delegate (GameObject obj) { return obj.name == "lumen"; });

            if (this.text == null)
            {
                this.text = this.GetComponent<Text>();
            }

            this.image = this.GetComponent<Image>();
            this.button = this.GetComponent<Button>();

            this.isSetuped = true;

            this.setSelected(this.lastSelected);
        }

        /// <summary>
        /// Selected shows the "lumen" child with blue tints; unselected shows the "white" child
        /// with white tints. Text and image are optional, but both lumen children and the Button
        /// must exist.
        /// </summary>
        public void setSelected(bool selected)
        {
            if (this.isSetuped == false)
            {
                this.lastSelected = selected;

                return;
            }

            this.blueLumen.SetActive(selected);
            this.whiteLumen.SetActive(!selected);

            if (this.text != null)
            {
                this.text.color = selected == true ? Colors.ModificationBlueImproved : Color.white;
            }

            if (this.image != null)
            {
                this.image.color = selected == true ? Colors.ModificationBlueImproved : Color.white;
            }

            // ColorBlock is a struct, so it is copied, changed and assigned back for the new
            // normal color to take effect.
            ColorBlock cb = this.button.colors;
            cb.normalColor = selected == true ? Colors.ModificationBlueImproved : Color.white;
            this.button.GetComponent<Button>().colors = cb;
        }
    }
}
