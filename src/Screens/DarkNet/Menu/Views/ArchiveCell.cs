/*
 * Shows one archived level in a table row: its name, thumbnail, author, star rating, the first
 * rate's comment and a 1-based row number. Its three click handlers pass the cell's row number to
 * whichever delegate the owner assigned, so the owner decides what play, reviews and spam do for
 * that row.
 */
using Assets.Scripts.TableView;
using Screens.DarkNet.MapCreator.Models;
using Screens.LevelMenu.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.DarkNet.Menu.Views {
    public class ArchiveCell : TableViewCell {
        public override string ReuseIdentifier { get { return "ArchiveCellReuseIdentifier"; } }

        public StarView starView;
        public Text nameLabel;
        public Image image;

        public ArchiveCellDelegate playDelegate;
        public ArchiveCellDelegate showReviewsDelegate;
        public ArchiveCellDelegate spamDelegate;

		public Text numberLevel;
		public Text textComment;
		public Text nameUser;
        public override void SetHighlighted() {

        }

        public override void SetSelected() {

        }

        public override void Display() {
            if(numberLevel != null) {
                // RowNumber counts from zero, so row 0 shows "#1". The "N0" format adds group
                // separators, so row 1233 shows "#1,234" under an English culture.
                numberLevel.text = "#" + (RowNumber + 1).ToString("N0");
            }
        }




        public virtual void updateContent(ArchiveLevel archive) {
            this.nameLabel.text = archive.name;
            this.image.sprite = archive.ThumnailImage;
			if(nameUser != null){
				nameUser.text = archive.user.username;
			}

			this.starView.Stars = archive.rating;

			// Cleared first so that a reused cell does not keep the previous level's comment when
			// the new level has no rates.
			if(textComment != null){
				textComment.text = string.Empty;
			}
			// Only the first rate in the list is quoted, wrapped in double quotes.
			if(archive.rates != null && archive.rates.Count > 0 && textComment != null){
				textComment.text = "\"" + archive.rates[0].comment +"\"";
			}
        }

        /// <summary>
        /// Each click handler does nothing when no delegate is assigned.
        /// </summary>
        public void playClick() {
            if(playDelegate != null) {
                playDelegate(RowNumber);
            }
        }

        public void showReviewsClick() {
            if (showReviewsDelegate != null) {
                showReviewsDelegate(RowNumber);
            }
        }

        public void spamClick() {
            if (spamDelegate != null) {
                spamDelegate(RowNumber);
            }
        }
    }
}
