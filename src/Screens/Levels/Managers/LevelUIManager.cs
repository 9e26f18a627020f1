/*
 * Runs the level's on-screen interface. It hooks every minigame window's win, lose and skip events
 * to its handlers. When a house is tapped, it opens a random window from the pool that matches the
 * selected type, and it closes that window when the game ends. Update retries trySetup each frame
 * until LevelManager and the current Level are ready; trySetup then subscribes tick and
 * changeSpeed to LevelManager. Each tick refreshes the counters, percentages and antivirus bar.
 * When the level reports a win or a loss, showWinOrLose records progress, shows one result view,
 * saves the user and queues an ad.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Common.Models;
using Common.Managers;
using Screens.Levels.Models;
using Screens.Levels.Views.UI;
using Screens.Shop.Managers;
using Random = UnityEngine.Random;
using HackmeGameUtils;

namespace Screens.Levels.Managers
{
	public class LevelUIManager : MonoBehaviour
	{
		/// <summary>
		/// Static handle that is set at the end of Start and cleared in OnDestroy. Other scripts,
		/// such as the tutorial, reach the minigame pools and the selected type through it, so it
		/// is null until Start has run.
		/// </summary>
		public static LevelUIManager currentManager;

		/// <summary>
		/// The window opened by startMinigameInHouse. endGame hides it and clears it, and
		/// changeSpeed pauses or resumes only this window.
		/// </summary>
		public GameObject 		activeMinigameWindow;
		/// <summary>
		/// Window pools for Tapper, Logic and Electric, in that order. startMinigameInHouse picks
		/// one pool from selectedType, and the tutorial may replace the Logic pool at runtime.
		/// </summary>
		public List<GameObject> firstMinigames;
		public List<GameObject> secondMinigames;
		public List<GameObject> thirdMinigames;
		public GameObject 		dateTitle;
		public GameObject 		winView;
		public GameObject 		loseView;
		public GameObject 		moneyTitle;
		public GameObject 		forceVirusTitle;
		public GameObject 		forceAntivirusTitle;
		public GameObject 		progressBarAntivirus;

		public GameObject 		windowsProgressTitle;
		public GameObject 		phonesProgressTitle;
		public GameObject 		codesTimerLabel;
		public GameObject 		codesView;
		public GameObject 		pauseButton;
		public GameObject 		playButton;
		public GameObject 		speedButton;
		public GameObject 		chatPanel;
		public GameObject 		chatText;

		public GameObject 		secretsView;
		public Text 			secretsCountTitle;

		/// <summary>
		/// A button's index in this list sets the type: 0 is Tapper, 1 is Logic and 2 is Electric
		/// (see selectTypeMinigameButton).
		/// </summary>
		public List<GameObject> minigameTypeButtons;
		public MinigameType 	selectedType;
		public bool 			showChat = true;

		/// <summary>
		/// Becomes true once trySetup succeeds, so tick and changeSpeed are subscribed only once.
		/// </summary>
		private bool isSetuped;
		/// <summary>
		/// True while animateAntivirusLabel is running, so tick leaves the animated antivirus
		/// number alone.
		/// </summary>
		private bool isAnimatedAntivirusForce;

		protected Level currentLevel;

		private GraphicRaycaster m_raycaster;


		void Start ()
		{
			// Every window in the pools must carry a Minigame component. Skip goes straight to
			// endGame, so a skipped game closes its window with no infection and no penalty.
			foreach (GameObject minigame in firstMinigames)
			{
				minigame.GetComponent<Minigame> ().loseMinigame += loseMinigame;
				minigame.GetComponent<Minigame> ().winMinigame += winMinigame;
				minigame.GetComponent<Minigame> ().skipMinigame += endGame;
			}
			foreach (GameObject minigame in secondMinigames)
			{
				minigame.GetComponent<Minigame> ().loseMinigame += loseMinigame;
				minigame.GetComponent<Minigame> ().winMinigame += winMinigame;
				minigame.GetComponent<Minigame> ().skipMinigame += endGame;
			}
			foreach (GameObject minigame in thirdMinigames)
			{
				minigame.GetComponent<Minigame> ().loseMinigame += loseMinigame;
				minigame.GetComponent<Minigame> ().winMinigame += winMinigame;
				minigame.GetComponent<Minigame> ().skipMinigame += endGame;
			}

			// Selects the first type button, which makes Tapper the default. minigameTypeButtons
			// must hold at least one button.
			selectTypeMinigameButton(minigameTypeButtons[0]);

			// Tried here and then every frame from Update, because LevelManager or the Level may
			// not be ready yet.
			trySetup();

			// The raycaster sits on the parent object, and activeSceneChanged switches it on or
			// off.
			m_raycaster = gameObject.transform.parent.gameObject.GetComponent<GraphicRaycaster>();

			SceneManager.activeSceneChanged += activeSceneChanged;

			currentManager = this;
		}

		void OnDisable ()
		{
			SceneManager.activeSceneChanged -= activeSceneChanged;
		}

		void OnDestroy ()
		{
			currentManager = null;

			SceneManager.activeSceneChanged -= activeSceneChanged;
		}

		void Update ()
		{
			trySetup ();
		}

		public void showSecretsView(string countSecretsString)
		{
			secretsView.SetActive (true);
			secretsCountTitle.text = countSecretsString;
			// Invoke looks up hideSecretsView by name and hides the panel 2 seconds later.
			Invoke ("hideSecretsView", 2);
		}


		public void showUpSumLabel(double sum)
		{
			// Clones the money title into a floating label under the same parent. For example, a
			// sum of 150 reads "+150$".
			var newMoneyTitle = Instantiate (moneyTitle);
			newMoneyTitle.GetComponent<Text> ().text = "+" + sum + "$";
			newMoneyTitle.transform.SetParent(moneyTitle.transform.parent, false);
			newMoneyTitle.GetComponent <Animator>().SetTrigger ("isLifting");
			newMoneyTitle.GetComponent<MovingUpLabel> ().isClone = true;
		}

        public void startMinigameInHouse(GameObject house)
		{
			List<GameObject> minigames = null;

			// Only these three types map to a pool. Any other type leaves minigames null and opens
			// nothing.
			if (selectedType == MinigameType.Tapper)
				minigames = firstMinigames;
			else if (selectedType == MinigameType.Logic)
				minigames = secondMinigames;
			else if (selectedType == MinigameType.Electric)
				minigames = thirdMinigames;

			if (minigames == null)
				return;
			
			AnalyticsManager.SharedManager.didPlayMinigameType (selectedType);

			// The int overload of Random.Range excludes its upper bound, so the index runs from 0
			// to Count-1.
			activeMinigameWindow = minigames [Random.Range (0, minigames.Count)];
			activeMinigameWindow.SetActive (true);
			// The window gets the tapped house, and its win, lose and skip events pass that house
			// back to the handlers below.
			activeMinigameWindow.GetComponent<Minigame>().resetGame(house);

		}

		public void selectMinigameButton()
		{
			// Button callback: the button that was just clicked is the EventSystem's selected
			// object.
			selectTypeMinigameButton(EventSystem.current.currentSelectedGameObject);
		}

		public void clickShopButton()
		{
			ShopManager.ShowShop (this, false);
		}

		public void clickMenu()
		{
			SoundManager.SharedManager.playClick ();

			Utils.changeActiveSceneToSceneWithName ("PauseMenu", false, true);
		}

		public void clickModifications()
		{
			SoundManager.SharedManager.playClick ();

			Utils.changeActiveSceneToSceneWithName ("Modification", false, true);
		}

		public void clickChat()
		{
			SoundManager.SharedManager.playClick ();
			
			// Toggles the chat panel by flipping the Animator's current bool.
			chatPanel.GetComponent<Animator>().SetBool ("isShowingChat", !chatPanel.GetComponent<Animator>().GetBool("isShowingChat"));
		}

		public void clickPause()
		{
			SoundManager.SharedManager.playClick ();
			
			LevelManager.currentManager.speedGame = SpeedGame.Pause;
			
			playButton.SetActive (true);
			pauseButton.SetActive (false);
			speedButton.SetActive (true);

			// The play button takes the place of the hidden pause button. clickFast moves it into
			// the place of the hidden speed button in the same way.
			playButton.GetComponent<RectTransform>().anchoredPosition = pauseButton.GetComponent<RectTransform>().anchoredPosition;
		}

		public void clickNormal()
		{
			SoundManager.SharedManager.playClick ();
			
			LevelManager.currentManager.speedGame = SpeedGame.Normal;

			playButton.SetActive (false);
			pauseButton.SetActive (true);
			speedButton.SetActive (true);
		}

		public void clickFast()
		{
			SoundManager.SharedManager.playClick ();
			
			LevelManager.currentManager.speedGame = SpeedGame.Fast;
			
			speedButton.SetActive (false);
			playButton.SetActive (true);
			pauseButton.SetActive (true);
			
			playButton.GetComponent<RectTransform>().anchoredPosition = speedButton.GetComponent<RectTransform>().anchoredPosition;
		}

		void winMinigame(GameObject house, MinigameType type)
		{
			// Closes the window first and then passes the house and type to
			// LevelHouseManager.infectWindowInHouse.
			endGame (house, type);

			LevelHouseManager.currentManager.infectWindowInHouse (house, false, type);
		}

		void endGame(GameObject house, MinigameType type)
		{
			// With a null house nothing is closed: the window stays active and
			// activeMinigameWindow keeps its value.
			if (house == null)
				return;

			house.GetComponent<Animator>().SetBool ("isSelected", false);

			activeMinigameWindow.SetActive (false);
			activeMinigameWindow = null;

			LevelManager.currentManager.disableTapHouse (0.35f);
		}

		void loseMinigame(GameObject house, MinigameType type)
		{
			endGame (house, type);

			// Penalty by type: losing Electric adds 2 to antivirus force, losing Logic adds 1 and
			// losing Tapper adds nothing.
			if (type == MinigameType.Electric)
				showIncreaseAntivirusLabel (2);
			else if (type == MinigameType.Logic)
				showIncreaseAntivirusLabel (1);
		}

		public void showIncreaseAntivirusLabel(int count, bool force = false, float duration = 1f)
		{
			// Without force, the label is shown only if the level has the losing penalty turned
			// on. Force skips this check and also skips the tick increase at the end of the
			// animation.
			if (!currentLevel.penaltyAntivirusAfterLosingMinigame && !force)
				return;
			
			StopCoroutine("animateAntivirusLabel");
			StartCoroutine(animateAntivirusLabel (count, duration, force));
		}

		/// <summary>
		/// Counts the displayed antivirus force from its current value up to that value plus count
		/// over duration seconds, and redraws the bar each frame.
		/// </summary>
		IEnumerator animateAntivirusLabel(int count, float duration, bool force = false)
		{
			var start = currentLevel.forceAntivirus ();
			var forceVirus = currentLevel.forceVirus ();
			var target = start + count;

			isAnimatedAntivirusForce = true;

			// The parent's width is the full length of the bar.
			float width = progressBarAntivirus.transform.parent.gameObject.GetComponent<RectTransform> ().rect.width;

			for (float timer = 0; timer < duration; timer += Time.deltaTime)
			{
				float progress = timer / duration;
				float curProgress = Mathf.Lerp (start, target, progress);

				// Pulls the bar's right edge in by the virus share of the width. For example, with
				// forceVirus 30, curProgress 10 and width 400, the offset is -(30/40*400) = -300,
				// which leaves 100 for antivirus.
				progressBarAntivirus.GetComponent<RectTransform> ().offsetMax = new Vector2 (-((forceVirus / (curProgress + forceVirus)) * width), 0);
				forceAntivirusTitle.GetComponent<Text> ().text = curProgress.ToString ("N1");

				yield return null;
			}

			isAnimatedAntivirusForce = false;

			// The level gains extra antivirus ticks only once the animation has finished, computed
			// from count plus 0.1.
			if (!force)
				currentLevel.ticksLivingAntivirus += currentLevel.ticksByForceAntivirus (count + 0.1);
		}

		void hideSecretsView()
		{
			secretsView.SetActive (false);
		}

		void activeSceneChanged(Scene from, Scene to)
		{
			// This canvas takes clicks only while its own scene is active. For example, it stops
			// after clickMenu makes the PauseMenu scene active.
			m_raycaster.enabled = gameObject.scene == to;
		}

		public void trySetup()
		{
			// All four conditions must hold. If any fails, Update tries again on the next frame.
			if (isSetuped || LevelManager.currentManager == null || Level.CurrentLevel == null || !Level.CurrentLevel.isSetup)
				return;

			isSetuped = true;

			LevelManager.currentManager.tickDelegate += tick;
			LevelManager.currentManager.changeSpeedDelegate += changeSpeed;

			currentLevel = Level.CurrentLevel;

			chatText.GetComponent<Chat> ().initDataMessages (currentLevel.chapterId, currentLevel.levelId);
		}

		void changeSpeed(bool toPaused)
		{
			// With no open window there is nothing to pause or resume.
			if (activeMinigameWindow == null)
				return;

			if (toPaused)
				activeMinigameWindow.GetComponent<Minigame> ().pauseMinigame ();
			else
				activeMinigameWindow.GetComponent<Minigame> ().continueMinigame ();
		}

		protected void showAd()
		{
			if (UserManager.SharedManager.currentUser.disableAds || currentLevel.disableAllAds)
				return;

			// A won or endless level gets showAdForPurchase, except in the scene named "Level_1".
			// A lost level, or any result in "Level_1", gets an interstitial.
			if ((currentLevel.isWin || currentLevel.isEndless) && gameObject.scene.name != "Level_1")
				AdManager.SharedManager.showAdForPurchase (null);
			else
				AdManager.SharedManager.showInterstitial ();
		}

		public virtual void showWinOrLose(bool isWin)
		{
			// tick keeps calling this on every tick after the level ends, so this check makes the
			// rest run once.
			if (winView.activeInHierarchy || loseView.activeInHierarchy)
				return;

			if (isWin)
			{
				// When a leaderboard id is set, the score reported is countDays.
				if (!string.IsNullOrEmpty (currentLevel.leaderboardId))
					SocialStatisticManager.SharedManager.reportScore (currentLevel.countDays, currentLevel.leaderboardId);

				SoundManager.SharedManager.playWinGame ();

				OpenLevelData nextLevelData = OpenLevelData.getNextLevelDataByLevel (currentLevel);
				if (nextLevelData != null)
					UserManager.SharedManager.currentUser.addOpenLevel (nextLevelData);

				PassedLevelData passedLevelData = UserManager.SharedManager.currentUser.addPassedLevel (new PassedLevelData (currentLevel));
				UserManager.SharedManager.lastPassedLevelData = passedLevelData;

				winView.SetActive (true);
				winView.GetComponent<WinLoseView> ().Level = currentLevel;
				// restartLevel is added once per result, because the guard above stops repeat
				// calls.
				winView.GetComponent<WinLoseView> ().restartLevel += LevelManager.currentManager.restartLevel;
			}
			else
			{
				SoundManager.SharedManager.playLoseGame ();

				loseView.SetActive (true);
				loseView.GetComponent<WinLoseView> ().Level = currentLevel;
				loseView.GetComponent<WinLoseView> ().restartLevel += LevelManager.currentManager.restartLevel;
			}

			UserManager.SharedManager.saveCurrentUser ();

			// Invoke finds showAd by name, so the ad appears 0.5 seconds after the result view.
			Invoke ("showAd", 0.5f);
		}

		/* ::::::::::::::::  Methods TypeMinigames Buttons  :::::::::::::::: */
		#region Methods TypeMinigames Buttons

		void selectTypeMinigameButton(GameObject button)
		{
			// Exactly one button in the list ends up selected.
			button.GetComponent <TypeMinigameButton>().IsSelected = true;

			foreach (GameObject minigameButton in minigameTypeButtons)
				if (minigameButton != button)
					minigameButton.GetComponent <TypeMinigameButton>().IsSelected = false;

			// An index above 2, or -1 for a button that is not in the list, leaves selectedType
			// unchanged.
			int index = minigameTypeButtons.IndexOf (button);
			if (index == 0)
				selectedType = MinigameType.Tapper;
			else if (index == 1)
				selectedType = MinigameType.Logic;
			else if (index == 2)
				selectedType = MinigameType.Electric;
		}

		#endregion

		/* ::::::::::::::::  Methods Tick Actions  :::::::::::::::: */
		#region Methods Tick Actions

		void tick()
		{
			if (!isSetuped)
				return;

			// A finished level is handed to showWinOrLose, and the HUD update is skipped.
			if (currentLevel.isWin || currentLevel.isLose)
			{
				showWinOrLose (currentLevel.isWin);
				return;
			}

			// A positive lastCodeTime shows the codes view with that value. Otherwise the view
			// shows "--:--" and is hidden.
			if (currentLevel.virus.lastCodeTime () > 0)
			{
				codesTimerLabel.GetComponent<Text> ().text = currentLevel.virus.lastCodeTime ().ToString ();
				codesView.SetActive (true);
			}
			else
			{
				codesTimerLabel.GetComponent<Text> ().text = "--:--";
				codesView.SetActive (false);
			}

			dateTitle.GetComponent<Text> ().text = currentLevel.countDays.ToString ("D");

			// Zero phones shows "---". The percentage is capped at 100, so 112 shows "100%".
			if (currentLevel.countPhones == 0)
				phonesProgressTitle.GetComponent<Text> ().text = "---";
			else
			{
				int phonesProcent = currentLevel.procentPhonesInfected ();
				if (phonesProcent > 100)
					phonesProcent = 100;

				phonesProgressTitle.GetComponent<Text> ().text = phonesProcent + "%";
			}

			// With no windows in the level, the minigame type buttons are hidden. Otherwise they
			// are shown again on each tick.
			if (currentLevel.countWindows == 0)
			{
				windowsProgressTitle.GetComponent<Text> ().text = "---";

				foreach (GameObject minigameButton in minigameTypeButtons)
					minigameButton.SetActive (false);
			}
			else
			{
				foreach (GameObject minigameButton in minigameTypeButtons)
					minigameButton.SetActive (true);

				int windowsProcent = currentLevel.procentWindowsInfected ();
				if (windowsProcent > 100)
					windowsProcent = 100;

				windowsProgressTitle.GetComponent<Text> ().text = windowsProcent + "%";
			}

			moneyTitle.GetComponent<Text> ().text = currentLevel.countMoney.ToString ("n0") + "$";

			int forceVirus = currentLevel.forceVirus ();
			int forceAntivirus = currentLevel.forceAntivirus ();

			forceVirusTitle.GetComponent<Text> ().text = forceVirus.ToString ("n0");
			if (!isAnimatedAntivirusForce)
				forceAntivirusTitle.GetComponent<Text> ().text = forceAntivirus.ToString ("n0");

			float width = progressBarAntivirus.transform.parent.gameObject.GetComponent<RectTransform> ().rect.width;
			// Same formula as in animateAntivirusLabel, with the ints cast to float. For example,
			// virus 20, antivirus 60 and width 320 give -(20/80*320) = -80.
			progressBarAntivirus.GetComponent<RectTransform> ().offsetMax = new Vector2 (-((float)forceVirus / (float)(forceAntivirus + forceVirus) * width), 0);

			// Range(0, 100) returns 0 to 99, so a new chat message appears on about 18% of ticks
			// while showChat is on.
			if (Random.Range (0, 100) < 18 && showChat)
				chatText.GetComponent<Chat> ().showNewMessage ();
		}

		#endregion
	}
}
