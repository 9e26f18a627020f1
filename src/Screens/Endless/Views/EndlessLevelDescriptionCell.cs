/*
 * Shows one row of the endless level list: it finds its child widgets by name once Unity runs
 * Start, then fills them from a LevelDescription. updateCell can be called before Start. In that
 * case it stores the level and index, and Start replays them once the widget references exist.
 * Only the most recent early call is kept, because each one overwrites the stored pair.
 */
using System.Collections.Generic;
using HackmeGameUtils;
using Screens.LevelMenu.Models;
using Screens.LevelMenu.Views;
using UnityEngine;

namespace Screens.Endless.Views
{
	public class EndlessLevelDescriptionCell : LevelDescriptionCell
	{
		public EndlessLevelDescriptionCell ()
		{
		}

		public override string ReuseIdentifier {
			get { return "EndlessLevelDescriptionCellId"; }
		}

		public override void SetSelected ()
		{
		}

		public override void Display ()
		{
		}

		public override void SetHighlighted ()
		{
		}

		/// <summary>
		/// Looks up the widgets by exact child name, so renaming a child in the prefab breaks the
		/// lookup. Only after that does it set isSetuped and replay any update that arrived early.
		/// </summary>
		protected override void Start ()
		{
			List<GameObject> children = HackmeGameUtils.Utils.childrenGameObjects (gameObject);
			title = children.Find (obj => obj.name == "TextLevel").GetComponent<LocalizableText> ();
			unavailableLabel = children.Find (obj => obj.name == "TextLevelUnavailable");
			playIcon = children.Find (obj => obj.name == "PlayIcon");

			secretLabel = children.Find (obj => obj.name == "Secret");
			secretsCount = children.Find (obj => obj.name == "SecretNumb").GetComponent<UnityEngine.UI.Text> ();

			image = children.Find (obj => obj.name == "Image").GetComponent<UnityEngine.UI.Image> ();

			isSetuped = true;
			if (objBeforeStart != null) {
				updateCell ((LevelDescription)objBeforeStart, indBeforeStart);
				objBeforeStart = null;
			}
		}

		public override void updateCell (LevelDescription level, int index)
		{
			// Before Start has run, the widget fields are not assigned yet, so the data is kept
			// for Start to apply.
			if (!isSetuped) {
				objBeforeStart = level;
				indBeforeStart = index;

				return;
			}

			title.key = level.name;
			// N0 gives the row number without decimals and with group separators, e.g. 3 becomes
			// "3. ".
			title.prefix = index.ToString ("N0") + ". ";
			title.updateText ();
			title.gameObject.SetActive (level.isOpened);

			unavailableLabel.SetActive (!level.isOpened);

			secretsCount.gameObject.SetActive (level.isOpened);

			playIcon.SetActive (level.isOpened);

			// Integer division drops the remainder, e.g. ticks 30 shows "2".
			secretsCount.text = (level.ticks / 12).ToString ("N0");

			secretLabel.SetActive (level.isOpened);

			image.sprite = ImageCacher.sharedManager.getImageByPath (level.nameImage);
		}
	}
}
