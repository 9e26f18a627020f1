/*
 * Table cell that shows one rate: the author's name, the stars and the comment. Its spam button
 * passes the row number to spamDelegate. A static height measurement lays a comment out on a given
 * instance, which FeedbackView uses on its hidden cell.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.TableView;
using Screens.DarkNet.CustomMap.Models;
using Screens.LevelMenu.Views;

namespace Screens.DarkNet.Menu.Views {
    public class RateCell : TableViewCell {
        public override string ReuseIdentifier { get { return "RateCellReuseIdentifier"; } }

        public StarView starView;
        public Text nameLabel;
        public Text descriptionLabel;
		public ArchiveCellDelegate spamDelegate;

		protected RectTransform rectTransform;

        public override void SetHighlighted() {

        }

        public override void SetSelected() {

        }

        public override void Display() {

        }

        public virtual void updateContent(Rate rate) {
            this.nameLabel.text = rate.user.username;
            this.starView.Stars = rate.stars;
            this.descriptionLabel.text = rate.comment;
        }

		protected void setup(){
			rectTransform = this.GetComponent<RectTransform>();
		}

		/// <summary>
		/// Activates the cell, puts the comment into it, forces an immediate layout rebuild, reads
		/// the height and deactivates it again. Only the comment is set, so the height follows the
		/// comment's length, and the cell is left inactive holding it.
		/// </summary>
		public static float heightOfContent(Rate rate, RateCell cell) {
			cell.gameObject.SetActive(true);

			// The RectTransform is cached on the first measurement.
			if(cell.rectTransform == null){
				cell.setup();
			}

			cell.descriptionLabel.text = rate.comment;

			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)cell.transform);

			float h = cell.rectTransform.sizeDelta.y;

			cell.gameObject.SetActive(false);

            return h;
        }

        /// <summary>
        /// Does nothing when no delegate is assigned.
        /// </summary>
        public void spamClick() {
			if (this.spamDelegate != null) {
				this.spamDelegate(this.RowNumber);
			}
        }
    }
}
