/*
 * Table cell for one route in the map creator, reused under the id "MarshruteCellId".
 * updateSelected switches its label between the orange color used for selection and dark gray, and
 * the delete button forwards the row and the cell to the delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.TableView;
using Screens.Levels.Managers;
using UnityEngine.EventSystems;
using HackmeGameUtils;
using Common.Managers;

namespace Screens.DarkNet.MapCreator.Views {
    public class MarshruteCell : TableViewCell
    {
        public Text text;
        public TableCellActionDelegate delegateDelete;

        // Use this for initialization
        void Start()
        {

        }

        override public string ReuseIdentifier
        {
            get { return "MarshruteCellId"; }
        }

        public override void SetSelected()
        {
        }

        public override void Display()
        {
        }

        public void updateSelected(bool isSelected)
        {
            if (isSelected) {
                this.text.color = Colors.ManOrangeVirus;
            } else {
                // Opaque dark gray (50, 50, 50) marks the unselected state.
                this.text.color = new Color32(50, 50, 50, 255);
            }
        }

        public override void SetHighlighted()
        {
        }

        public void clickDelete() {
            // Does nothing when no delegate is set.
            if (this.delegateDelete != null){
                this.delegateDelete(this.RowNumber, this);
            }
        }
    }
}
