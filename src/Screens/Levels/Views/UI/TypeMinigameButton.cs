/*
 * Toggle button whose selected state is shown by tinting its child icon and nudging the button 5
 * units up when selected or down when deselected. The setter records whether the value actually
 * changed, so repeating the same value moves nothing; if the last set before Start was a change,
 * Start applies it once it finds the icon.
 */
using UnityEngine.UI;
using UnityEngine;
using Common.Managers;

namespace Screens.Levels.Views.UI
{
    public class TypeMinigameButton : MonoBehaviour
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                needToChange = !(isSelected == value);
                isSelected = value;
                updateView();
            }
        }

        bool needToChange = false;

        GameObject icon;
        
        // Use this for initialization
        void Start()
        {
            icon = transform.Find("icon").gameObject;
            updateView();
            
        }

        void updateView()
        {
            if (icon == null) return;
            if (needToChange)
            {
                icon.GetComponent<Image>().color = isSelected ? Colors.ModificationBlueImproved : Color.white;
                RectTransform tr = GetComponent<RectTransform>();
                tr.localPosition = tr.localPosition + (isSelected ? new Vector3(0, 5) : new Vector3(0, -5));
            }
        }
    }
}
