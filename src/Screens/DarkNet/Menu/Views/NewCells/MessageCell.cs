/*
 * News cell that shows a message's title and text, with a static height measurement that lays the
 * message out on a given instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Common.Managers;
using HackmeGameUtils;
using Screens.DarkNet.Menu.Models;

namespace Screens.DarkNet.Menu.Views.NewCells {
    public class MessageCell : NewCell {
        
		public override string ReuseIdentifier { get { return "MessageCellReuseIdentifier"; } }

        public Text textDescription;
		public Text titleDescription;

		public override void updateContent(New currentNew) {
            base.updateContent(currentNew);

            this.textDescription.text = currentNew.data.message;
			this.titleDescription.text = currentNew.data.title;
        }

        /// <summary>
        /// Activates the given cell, puts the message into it, forces an immediate layout rebuild,
        /// reads the height and deactivates it again. Only the message is set, so the height
        /// depends on the message text, and the cell is left holding it.
        /// </summary>
        public static float heightOfContent(New currentNew, MessageCell cell) {
            
            cell.gameObject.SetActive(true);

            // The RectTransform is cached on the first measurement.
            if(cell.rectTransform == null){
                cell.setup();
            }

            cell.textDescription.text = currentNew.data.message;

            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)cell.transform);

            float h = cell.rectTransform.sizeDelta.y;

            cell.gameObject.SetActive(false);

            return h;
        }
    }
}
