/*
 * Runs the chapter 1 level menu. It merges each configured level with the player's saved progress,
 * shows them as table rows with a trailing "soon" row, and lets the player buy, inspect and start
 * levels. Clicking a row's image stores the selected level and chapter, and all later actions on
 * the card or buy panel read that selection. On start it credits the reward for a level just
 * finished. Unlocking a level through level_02 of chapter_1 triggers the one-time darknet notice,
 * the push registration and the rating prompt. Subclasses can change the chapters, the cell prefab
 * and the reward text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.TableView;
using Common.Managers;
using Common.Managers.Net;
using Common.Models;
using Config;
using HackmeGameUtils;
using Screens.Levels.Managers;
using Screens.LevelMenu.Models;
using Screens.LevelMenu.Views;
using Screens.Shop.Managers;
using Screens.UserModification.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils = HackmeGameUtils.Utils;
using LevelDescription = Screens.LevelMenu.Models.LevelDescription;

namespace Screens.LevelMenu.Managers
{
	public class LevelMenuManager : MonoBehaviour, IPointerDownHandler, Assets.Scripts.TableView.ITableViewDataSource, Assets.Scripts.TableView.ITableViewDelegate
	{
		/// <summary>
		/// Static, so it lives for the whole app run and stops the rating prompt from opening twice
		/// in one session.
		/// </summary>
		private static bool isRated;

		public GameObject cardPanel;
		public GameObject buyLevelPanel;

		public Text bitcoinsLabel;
		public Text priceOpenLevelLabel;

		public GameObject titleLevelLabel;
		public GameObject rewardLevelLabel;
		public GameObject descriptionLevelLabel;

		public GameObject normalButton;
		public GameObject hardButton;

		public Animator alertAnimator;

		public RewardForVideoView videoRewardView;

		public CanvasGroup rateView;

		public TableView tableView;

		public GameObject openDarknetView;

		protected ChapterConfig config;
		protected Config.LevelDescription selectedLevel;
		protected Chapter selectedChapter;

		/// <summary>
		/// Holds one entry per configured level, in config order; the table adds one extra row
		/// after them.
		/// </summary>
		protected List<LevelDescription> levels = new List<LevelDescription> ();

		/// <summary>
		/// Whatever prefab is loaded here is registered under the LevelDescriptionCellId reuse id.
		/// </summary>
		protected string pathToCellPrefab = "Prefabs/Screens/LevelMenu/LevelDescriptionCell";

		protected virtual void Start ()
		{
			videoRewardView.action = () => {
				updateMainInfo ();
			};

			config = ChapterConfig.SharedConfig;

			// config must be assigned first, and levels must be filled before the table gets this
			// object as its data source.
			initValuesFromConfig ();

			GameObject prefab =  Resources.Load (pathToCellPrefab) as GameObject;
			tableView.RegisterPrefabForCellReuseIdentifier (prefab, "LevelDescriptionCellId");

			GameObject prefabSoon =  Resources.Load ("Prefabs/Screens/LevelMenu/SoonCell") as GameObject;
			tableView.RegisterPrefabForCellReuseIdentifier (prefabSoon, "SoonCellId");

			tableView.Delegate = this;
			tableView.DataSource = this;

			// The stored result is cleared and saved before the network call, so reopening the
			// menu does not credit it again. The failure callback only hides the indicator.
			if (UserManager.SharedManager.lastPassedLevelData != null) {
				PassedLevelData passedLevelData = UserManager.SharedManager.lastPassedLevelData;
				Config.LevelDescription passedLevel = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds (passedLevelData.chapterId, passedLevelData.levelId);

				UserManager.SharedManager.lastPassedLevelData = null;
				UserManager.SharedManager.saveCurrentUser ();

				ProgressIndicatorManager.SharedManager.showLoadingIndicator (null);

				NetUserManager.SharedManager.updateUserMoney (passedLevel.profit, () => {
					updateMainInfo ();
					ProgressIndicatorManager.SharedManager.hideLoadingIndicator (null);
					UserManager.SharedManager.saveCurrentUser ();
				}, () => {
					ProgressIndicatorManager.SharedManager.hideLoadingIndicator (null);
				});

				enablePushNotifications();
				showAvailableDarknetAndSurvival ();
			}

			cardPanel.SetActive (false);

            // MainMenu is loaded in the background and then deactivated, so it exists when
            // backPressed switches to it.
            if (SceneManager.GetSceneByName("MainMenu").buildIndex == -1)
            {
	            StartCoroutine(Utils.loadScene("MainMenu", true, () => {
		            Utils.deactivateScene(SceneManager.GetSceneByName("MainMenu"), true);
	            }));
            }
            
			updateMainInfo ();
			// Removed again in OnDestroy, so a destroyed menu does not receive scene events.
			SceneManager.activeSceneChanged += activeSceneChanged;

			AdManager.SharedManager.hideBanner ();

			UserManager.SharedManager.currentUser.modification.makeProgressingAbility (false);
		}

		private void showAvailableDarknetAndSurvival()
		{
			// The PlayerPrefs flag makes the darknet notice appear only once across app runs,
			// after chapter_1 level_02 is passed.
			bool isShown = PlayerPrefs.GetInt ("isShownDarknetAndSurvival", 0) != 0;
			PassedLevelData currentPassed = UserManager.SharedManager.currentUser.passedLevels.Find (obj => obj.chapterId == "chapter_1" && obj.levelId == "level_02");

			if (currentPassed != null && !isShown)
			{
				openDarknetView.SetActive (true);
				PlayerPrefs.SetInt ("isShownDarknetAndSurvival", 1);
			}
		}

		public void hideDarknetView()
		{
			openDarknetView.SetActive (false);
		}

		public void clickRecords()
		{
			SoundManager.SharedManager.playClick ();

			SocialStatisticManager.SharedManager.showLeaderboards ();
		}

		private void enablePushNotifications()
		{
			PassedLevelData currentPassed = UserManager.SharedManager.currentUser.passedLevels.Find (obj => obj.chapterId == "chapter_1" && obj.levelId == "level_02");
			bool isRegistered = PlayerPrefs.GetInt ("isRegisterPushNotifications", 0) != 0;

			Debug.Log ("enable push notifications");

			if (currentPassed != null && !isRegistered)
			{
				PlayerPrefs.SetInt ("isRegisterPushNotifications", 1);

				// Uses id 1, first fires after one minute and then repeats every day. It is
				// registered only once, thanks to the PlayerPrefs flag.
				LocalNotification.SendRepeatingNotification (
					1,
					new TimeSpan (0, 1, 0),
					new TimeSpan (1, 0, 0, 0),
					LocalizationManager.SharedManager.getLocalizeStringByKey("common.notification.title"),
					LocalizationManager.SharedManager.getLocalizeStringByKey("common.notification.message"),
					new Color32 (0, 0, 0, 0),
					true,
					true,
					true,
					string.Empty,
					null,
					"default",
					new LocalNotification.Action[0]);
			}
		}

		void OnEnable ()
		{
			showRateViewIfNeed ();

			hideShopAlert ();
		}
			
		/// <summary>
		/// A missing or unparsable date leaves DateTime.MinValue, so the first check passes at
		/// once. Otherwise at least two whole days must have passed; for example, a prompt shown
		/// three days ago gives Days 3. The prompt also needs the level passed, no "rated" pref
		/// equal to 1, and no earlier prompt this run.
		/// </summary>
		private void showRateViewIfNeed()
		{
			string stringDate = PlayerPrefs.GetString ("lastDate", string.Empty);
			DateTime date = DateTime.MinValue;
			if (stringDate != string.Empty) 
			{
				DateTime.TryParse (stringDate, out date);
			}

			bool havePassedLevels = UserManager.SharedManager.currentUser.passedLevels.Find (obj => obj.chapterId == "chapter_1" && obj.levelId == "level_02") != null;

			if (!isRated && PlayerPrefs.GetInt ("rated", -1) != 1) 
			{
				if (DateTime.Now.Subtract (date).Days >= 2 && havePassedLevels) 
				{
					isRated = true;

					// The date is stored with the current culture's format, the same one TryParse
					// reads it back with.
					PlayerPrefs.SetString ("lastDate", DateTime.Now.ToString ());
					rateView.gameObject.SetActive (true);

					StartCoroutine (Utils.changeActiveWithFadeCanvasGroup (rateView, 0.5f, true));
				}
			}
		}

		void OnDestroy ()
		{
			SceneManager.activeSceneChanged -= activeSceneChanged;
		}

		/// <summary>
		/// Refreshes the balance when the menu's own scene becomes active again, for example after
		/// returning from the shop.
		/// </summary>
		void activeSceneChanged(Scene from, Scene to)
		{
			if (gameObject.scene == to) {
				updateMainInfo ();
			}
		}

		private void updateMainInfo()
		{
			// Truncate drops the fraction rather than rounding, e.g. 1234.9 shows "1,234".
			bitcoinsLabel.text = Math.Truncate(UserManager.SharedManager.currentUser.countBitcoins).ToString ("N0");
		}

		void Update ()
		{
		}

		public void clickBackground()
		{
			cardPanel.SetActive (false);
			buyLevelPanel.SetActive (false);
		}

		public void clickUserModification()
		{
			SoundManager.SharedManager.playClick ();

			UserModificationManager.Show (this, true);
		}
		public void clickShop()
		{
			SoundManager.SharedManager.playClick ();

			ShopManager.ShowShop (this, true);
		}

		public void clickHard()
		{
			loadSelectedLevel (true);

			SoundManager.SharedManager.playClick ();
		}

		public void clickNormal()
		{
			loadSelectedLevel ();

			SoundManager.SharedManager.playClick ();
		}

		public void backPressed()
		{
			Utils.changeActiveSceneToSceneWithName ("MainMenu", true, true);

			SoundManager.SharedManager.playClick ();
		}

		public void OnPointerDown (PointerEventData eventData)
		{
			clickBackground ();
		}

		public void clickOpenLevelForMoney()
		{
			// With fewer bitcoins than the price the level stays closed.
			if (selectedLevel.priceBitcoins > UserManager.SharedManager.currentUser.countBitcoins)
			{
				return;
			}

			// selectedLevel comes from a row click, so a cell must have been clicked before this
			// runs.
			UserManager.SharedManager.currentUser.countBitcoins -= selectedLevel.priceBitcoins;

			updateMainInfo ();

			UserManager.SharedManager.currentUser.addOpenLevel (new OpenLevelData (selectedChapter.id, selectedLevel.id));
			((LevelDescription)selectedLevel).isOpened = true;
			tableView.ReloadData ();
			// The level is now in openLevels, so this switches from the buy panel to the level
			// card.
			updateCardInfo ();

			UserManager.SharedManager.saveCurrentUser ();
		}

		private void hideShopAlert() 
		{
			if (alertAnimator != null) 
			{
				alertAnimator.SetBool ("showAlert", false);
			}
		}

		/// <summary>
		/// Hard mode swaps in the hard antivirus threshold and coefficient from the same level.
		/// </summary>
		private void loadSelectedLevel(bool isHard = false)
		{
			Level level = Level.initFromConfigLevel (selectedChapter.id, selectedLevel);
			if (isHard)
			{
				level.difficult = LevelDifficult.Hard;
				level.procentForActivateAntivirus = level.procentHardForActivateAntivirus;
				level.coefAntivirus = level.coefHardAntivirus;
			}

			// Read before DontDestroyOnLoad, because that call moves the object out of the menu
			// scene.
			string oldSceneName = gameObject.scene.name;
			// Keeps this object, and with it the running coroutine, alive while the level scene
			// loads. The callback destroys it once the level is set up.
			DontDestroyOnLoad(gameObject);

			StartCoroutine(Utils.loadScene(level.nameScene, false, () => {
				Scene levelScene = SceneManager.GetSceneByName(level.nameScene);
				// Takes the first root object with a LevelManager; First throws if none exists.
				LevelManager levelManager = levelScene.GetRootGameObjects().First(obj => obj.GetComponent<LevelManager>() != null).GetComponent<LevelManager>();

				levelManager.prevSceneName = oldSceneName;

				levelManager.setupLevel(level);
				Destroy(gameObject);
			}));
		}

		private void updateCardInfo()
		{
			OpenLevelData openLevel = UserManager.SharedManager.currentUser.openLevels.Find (lev => lev.chapterId == selectedChapter.id && lev.levelId == selectedLevel.id);

			// If a panel was already showing, both are hidden and the right one reappears after
			// 0.1 s. Otherwise it appears at once.
			bool isPanelsActive = cardPanel.activeInHierarchy || buyLevelPanel.activeInHierarchy;

			cardPanel.SetActive (false);
			buyLevelPanel.SetActive (false);

			if (openLevel == null) 
			{
				if (isPanelsActive) 
				{
					StartCoroutine(Utils.asyncActionWithDelay(0.1f, () => {
						buyLevelPanel.SetActive (true);
					}));
				} else 
				{
					buyLevelPanel.SetActive (true);
				}

				priceOpenLevelLabel.text = selectedLevel.priceBitcoins.ToString ("n0");
			} else 
			{
				// Hard mode can only be started when the level defines a hard version.
				hardButton.GetComponent<Button> ().interactable = selectedLevel.existHardLevel;

				if (isPanelsActive) 
				{
					StartCoroutine(Utils.asyncActionWithDelay(0.1f, () => {
						cardPanel.SetActive (true);
					}));
				} else 
				{
					cardPanel.SetActive (true);
				}

				titleLevelLabel.GetComponent<LocalizableText> ().key = selectedLevel.name;
				titleLevelLabel.GetComponent<LocalizableText> ().updateText ();

				updateRewardLabelAndDescription ();

				normalButton.SetActive (!(openLevel == null));
				hardButton.SetActive (!(openLevel == null));
			}
		}

		protected virtual void updateRewardLabelAndDescription()
		{
			rewardLevelLabel.GetComponent<Text> ().text = selectedLevel.profit.ToString ("n0");
			descriptionLevelLabel.GetComponent<LocalizableText> ().key = selectedLevel.description;
			descriptionLevelLabel.GetComponent<LocalizableText> ().updateText ();
		}

		protected virtual void initValuesFromConfig()
		{
			// Matches the chapter id without regard to case.
			List<Chapter> chapters = config.chapters.FindAll (ch => ch.id.ToLower () == "chapter_1");

			setupArrayLevelsFromChapters (chapters);
		}

		protected void setupArrayLevelsFromChapters(List<Chapter> chapters)
		{
			foreach (Chapter chapter in chapters)
			{
				foreach (Config.LevelDescription level in chapter.levels)
				{
					LevelDescription description = new LevelDescription ();
					// Copies the config fields into the menu model; the progress fields are filled
					// in below.
					CloneObjectWithIL<Config.LevelDescription> (level, description);
					description.chapterId = chapter.id;
					levels.Add (description);

					// Entries are already in levels, so setting fields after Add still changes the
					// listed object.
					description.isOpened = UserManager.SharedManager.currentUser.openLevels.Find (lev => lev.levelId == level.id && lev.chapterId == chapter.id) != null;

					PassedLevelData passedLevel = UserManager.SharedManager.currentUser.passedLevels.Find (lev => lev.levelId == level.id && lev.chapterId == chapter.id);
					if (passedLevel != null) 
					{
						description.isPassed = true;

						// Counts only the achievements marked opened in the saved result.
						description.openedCountSecrets = passedLevel.achivements.FindAll (obj => obj.isOpened).Count;

						description.ticks = passedLevel.ticks;
					}
				}
			}
		}

	//TableViewDelegate

		public void TableViewDidHighlightCellForRow (TableView tableView, int row)
		{

		}

		public void TableViewDidSelectCellForRow (TableView tableView, int row)
		{
			
		}

	//TableViewDataSource

		public int NumberOfRowsInTableView (TableView tableView)
		{
			// The extra row is the "soon" cell, e.g. 10 levels give 11 rows with the soon cell at
			// row 10.
			return levels.Count + 1;
		}

		public float SizeForRowInTableView (TableView tableView, int row)
		{
			// All rows share one fixed height.
			return 256.1f;
		}
			
		public TableViewCell CellForRowInTableView (TableView tableView, int row)
		{
			if (row == levels.Count) 
			{
				TableViewCell cellSoon = tableView.ReusableCellForRow ("SoonCellId", row);
				cellSoon.name = "SoonCell";
			
				return cellSoon;
			}

			LevelDescriptionCell cell =  (LevelDescriptionCell) tableView.ReusableCellForRow ("LevelDescriptionCellId", row);
			// Rows are zero-based but the shown number starts at 1.
			cell.updateCell (levels[row], row + 1);
			cell.clickDelegate = clickImageInRow;
			cell.name = "Cell " + row;

			return cell;
		}

		/// <summary>
		/// rowId indexes levels directly, and the chapter is looked up by the id copied in during
		/// setup.
		/// </summary>
		private void clickImageInRow (int rowId, TableViewCell cell)
		{
			SoundManager.SharedManager.playClick ();

			selectedLevel = levels[rowId];
			selectedChapter = config.chapters.Find (ch => ch.id == levels[rowId].chapterId);

			updateCardInfo ();
		}

		/// <summary>
		/// Shallow copy of public instance fields. Reference fields end up shared between source
		/// and target.
		/// </summary>
		public static void CloneObjectWithIL<T>(T source, T target)
		{
			// Reads fields from typeof(T), not the runtime type, so fields a subclass adds are not
			// copied.
			foreach (var field in typeof(T).GetFields())
			{
				field.SetValue(target, field.GetValue(source));
			}
		}
	}
}
