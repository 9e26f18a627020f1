/*
 * A table cell that shows one level's number and name, pass state, secret count and image, and
 * reports taps to clickDelegate with its row number. Start finds the child objects by name.
 * updateCell may arrive before Start has run, so it stores the level and index, and Start replays
 * them once the references are found. Only the last call made before Start is kept.
 */
using Assets.Scripts.TableView;
using Screens.LevelMenu.Models;
using Screens.Levels.Models;
using HackmeGameUtils;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.LevelMenu.Views
{
	public class LevelDescriptionCell : TableViewCell
	{
		/// <summary>
		/// Receives the row number and this cell on tap; while null, taps are ignored.
		/// </summary>
		public LevelDescriptionCellClickDelegate clickDelegate;
		protected LocalizableText title;
		protected Text secretsCount;
		protected Text status;
		protected Image image;
		protected GameObject secretLabel;
		protected GameObject unavailableLabel;
		protected GameObject textEnabledLabel;
		protected GameObject textDisabledLabel;
		protected GameObject playIcon;

		/// <summary>
		/// Arguments of the most recent updateCell call made before Start, replayed once setup
		/// completes.
		/// </summary>
		protected object objBeforeStart;
		protected int indBeforeStart;

		protected bool isSetuped = false;

		protected virtual void Start()
		{
			var gameObjects = Utils.childrenGameObjects(gameObject);
			// The prefab must have children with exactly these names, because Find gives null for
			// a missing one and the GetComponent call on it then throws.
			title = gameObjects.Find((GameObject obj) => obj.name  == "TextLevel").GetComponent<LocalizableText>();
			textEnabledLabel = gameObjects.Find((GameObject obj) => obj.name == "TextEnabled");
			textDisabledLabel = gameObjects.Find((GameObject obj) => obj.name == "TextDisabled");
			unavailableLabel = gameObjects.Find((GameObject obj) => obj.name == "TextLevelUnavailable");
			playIcon = gameObjects.Find((GameObject obj) => obj.name == "PlayIcon");
			secretLabel = gameObjects.Find((GameObject obj) => obj.name == "Secret");
			secretsCount = gameObjects.Find((GameObject obj) => obj.name == "SecretNumb").GetComponent<Text>();
			image = gameObjects.Find((GameObject obj) => obj.name == "Image").GetComponent<Image>();

			// Set before the replay so that updateCell takes the display branch instead of storing
			// the arguments again.
			isSetuped = true;
			if (objBeforeStart != null)
			{
				updateCell((LevelDescription)objBeforeStart, indBeforeStart);
				// Cleared so the stored level is not applied a second time.
				objBeforeStart = null;
			}
		}

		public override string ReuseIdentifier
		{
			get { return "LevelDescriptionCellId"; }
		}

		public override void SetSelected()
		{

		}

		public override void Display()
		{

		}

		public override void SetHighlighted()
		{

		}

		public void clickImage()
		{
			if (clickDelegate != null)
			{
				clickDelegate(RowNumber, this);
			}
		}

		public virtual void updateCell(LevelDescription level, int index)
		{
			if (!isSetuped)
			{
				objBeforeStart = level;
				indBeforeStart = index;
			}
			else
			{
				title.key = level.name;
				// Gives a prefix such as "3. " for index 3, with digit grouping from the current
				// culture for large numbers.
				title.prefix = index.ToString("N0") + ". ";
				title.updateText();
				// Opened levels show the title, secret count, secret label and play icon, plus the
				// passed or not-passed text; locked levels show only the unavailable label.
				title.gameObject.SetActive(level.isOpened);
				textEnabledLabel.SetActive(level.isOpened && level.isPassed);
				textDisabledLabel.SetActive(level.isOpened && !level.isPassed);
				unavailableLabel.SetActive(!level.isOpened);
				secretsCount.gameObject.SetActive(level.isOpened);
				playIcon.SetActive(level.isOpened);
				// Shows found versus total secrets, for example "2/5".
				secretsCount.text = level.openedCountSecrets.ToString("N0") + "/" + level.secrets.ToString("N0");
				secretLabel.SetActive(level.isOpened);

				image.sprite = ImageCacher.sharedManager.getImageByPath(level.nameImage);
			}
		}
	}
}
