/*
 * Variant of the archive cell for the player's own levels, adding delete, edit and publish buttons
 * whose handlers pass the row number to assigned delegates. After the shared fields are filled,
 * the level's public flag sets four controls together: a public level shows the published marker,
 * hides publish, and disables edit and delete.
 */
using UnityEngine;
using UnityEngine.UI;
using Screens.DarkNet.MapCreator.Models;

namespace Screens.DarkNet.Menu.Views {
    public class MyLevelCell : ArchiveCell {
        public override string ReuseIdentifier { get { return "MyLevelCellReuseIdentifier"; } }

        public ArchiveCellDelegate deleteDelegate;
        public ArchiveCellDelegate editDelegate;
        public ArchiveCellDelegate publishDelegate;

        public Button publishButton;
        public Button deleteButton;
        public Button editButton;

        public GameObject published;

        public override void SetHighlighted() {

        }

        public override void SetSelected() {

        }

        public override void Display() {
            base.Display();
        }

        public override void updateContent(ArchiveLevel archive) {
            // The base fills name, image, author, stars and comment before the publish state is
            // applied.
            base.updateContent(archive);

            this.published.SetActive(archive.isPublic);

            this.publishButton.gameObject.SetActive(!archive.isPublic);
			this.editButton.interactable = !archive.isPublic;

			this.deleteButton.interactable = !archive.isPublic;;
        }

        /// <summary>
        /// Each click handler does nothing when no delegate is assigned.
        /// </summary>
        public void deleteClick() {
            if (this.deleteDelegate != null) {
                this.deleteDelegate(this.RowNumber);
            }
        }

        public void publishClick() {
            if (this.publishDelegate != null) {
                this.publishDelegate(this.RowNumber);
            }
        }

        public void editClick() {
            if (this.editDelegate != null) {
                this.editDelegate(this.RowNumber);
            }
        }
    }
}
