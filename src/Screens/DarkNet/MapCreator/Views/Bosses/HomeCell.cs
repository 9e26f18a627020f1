/*
 * Table cell for one home entry, labelled with its row number and reused under the id
 * "HomeCellId"; its delete button forwards the row and the cell to the delegate set by the table's
 * owner.
 */
using Assets.Scripts.TableView;
using Common.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Screens.DarkNet.MapCreator.Views.Bosses
{
    public class HomeCell : TableViewCell
    {
        public TableCellActionDelegate deleteCell;
        public Text text;

        // Use this for initialization
        void Start()
        {

        }

        override public string ReuseIdentifier
        {
            get { return "HomeCellId"; }
        }

        public override void SetSelected()
        {
        }

        public override void Display()
        {
			// "N0" formats the row with group separators and no decimals according to the current
			// culture, so row 1234 shows as "Home 1,234" under English settings.
			text.text = "Home " + RowNumber.ToString("N0");
        }

        public override void SetHighlighted()
        {
        }

        /// <summary>
        /// Does nothing when no delegate is set.
        /// </summary>
        public void deleteClick() {
            if (this.deleteCell != null) {
                this.deleteCell(this.RowNumber, this);
            }
        }
    }
}
