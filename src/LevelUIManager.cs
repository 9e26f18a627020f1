/*
 * Drives the in-level HUD and routes minigame results back into the level. Start hooks every
 * minigame window's win, lose and skip events, and trySetup runs each frame until both a
 * LevelManager and Level.CurrentLevel exist; it then subscribes to the level's tick and
 * speed-change delegates. Each tick refreshes the date, infection percentages, money, virus and
 * antivirus strength and the strength bar, and shows the win or lose view once the level ends.
 * Starting a minigame opens a random window from the pool of the selected type. Ending one closes
 * it and briefly blocks house taps, and a loss may animate an antivirus gain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Models;
using HackmeGameUtils;

public class LevelUIManager : MonoBehaviour {
	/// <summary>
	/// Set in Start and cleared in OnDestroy, so it is null before the first Start and after this
	/// object is destroyed.
	/// </summary>
	public static LevelUIManager currentManager;

	/// <summary>
	/// The minigame window now on screen, or null when none is open; changeSpeed relies on that
	/// null to skip forwarding pause and resume.
	/// </summary>
	public GameObject activeMinigameWindow;
	/// <summary>
	/// Pools chosen by selectedType: first is Tapper, second is Logic, third is Electric. Every
	/// entry needs a Minigame component or Start throws.
	/// </summary>
	public List<GameObject> firstMinigames;
	public List<GameObject> secondMinigames;
	public List<GameObject> thirdMinigames;

	public GameObject dateTitle;
	public GameObject winView;
	public GameObject loseView;
	public GameObject moneyTitle;

	public GameObject forceVirusTitle;
	public GameObject forceAntivirusTitle;
	public GameObject progressBarAntivirus;

	public GameObject windowsProgressTitle;
	public GameObject phonesProgressTitle;

	public GameObject codesTimerLabel;
	public GameObject codesView;

	public GameObject pauseButton;
	public GameObject playButton;
	public GameObject speedButton;

	public GameObject chatPanel;
	public GameObject chatText;

	public GameObject secretsView;
	public Text secretsCountTitle;

	/// <summary>
	/// List position sets the type: index 0 is Tapper, 1 is Logic, 2 is Electric. Start selects
	/// element 0, so the list must not be empty.
	/// </summary>
	public List<GameObject> minigameTypeButtons;
	public MinigameType selectedType = MinigameType.Tapper;

	/// <summary>
	/// Becomes true once trySetup has subscribed, so the delegates are attached only once.
	/// </summary>
	private bool isSetuped = false;
	private Level currentLevel;
	private GraphicRaycaster raycaster;

	/// <summary>
	/// True while the coroutine writes the antivirus label, so tick leaves that label alone.
	/// </summary>
	private bool isAnimatedAntivirusForce = false;

	void Start () {
		LevelUIManager.currentManager = this;

		// A skip goes straight to endGame, so skipping neither infects a window nor adds a
		// penalty.
		foreach (GameObject gm in this.firstMinigames) {
			gm.GetComponent<Minigame>().loseMinigame += loseMinigame;
			gm.GetComponent<Minigame>().winMinigame += winMinigame;
			gm.GetComponent<Minigame>().skipMinigame += endGame;
		}
		foreach (GameObject gm in this.secondMinigames) {
			gm.GetComponent<Minigame>().loseMinigame += loseMinigame;
			gm.GetComponent<Minigame>().winMinigame += winMinigame;
			gm.GetComponent<Minigame>().skipMinigame += endGame;
		}
		foreach (GameObject gm in this.thirdMinigames) {
			gm.GetComponent<Minigame>().loseMinigame += loseMinigame;
			gm.GetComponent<Minigame>().winMinigame += winMinigame;
			gm.GetComponent<Minigame>().skipMinigame += endGame;
		}

		this.selectTypeMinigameButton(this.minigameTypeButtons[0]);
		this.trySetup();
		// The GraphicRaycaster is taken from the parent object, which must carry one.
		raycaster = this.gameObject.transform.parent.gameObject.GetComponent<GraphicRaycaster>();
		SceneManager.activeSceneChanged += activeSceneChanged;
	}

	void OnDisable() {
		SceneManager.activeSceneChanged -= activeSceneChanged;
	}

	void OnDestroy() {
		LevelUIManager.currentManager = null;
		SceneManager.activeSceneChanged -= activeSceneChanged;
	}

	void Update () {
		// Retried every frame because LevelManager or the level may not exist yet when Start runs;
		// after setup succeeds the call does nothing.
		this.trySetup();
	}

	public void showSecretsView(string countSecretsString) {
		this.secretsView.SetActive(true);
		this.secretsCountTitle.text = countSecretsString;
		// The hide is scheduled by method name after 2 seconds; each call schedules its own hide.
		this.Invoke("hideSecretsView", 2f);
	}

	public void showUpSumLabel(double sum) {
		// The clone copies the money title's look. worldPositionStays false keeps its local layout
		// under the same parent. A sum of 150 shows "+150$".
		GameObject upLabel = GameObject.Instantiate(this.moneyTitle);
		upLabel.GetComponent<Text>().text = "+" + sum + "$";
		upLabel.transform.SetParent(this.moneyTitle.transform.parent, false);
		upLabel.GetComponent<Animator>().SetTrigger("isLifting");
		upLabel.GetComponent<MovingUpLabel>().isClone = true;
	}

	public void startMinigameInHouse(GameObject house) {
		List <GameObject> currentMinigames = null;
		if (this.selectedType == MinigameType.Tapper) {
			currentMinigames = this.firstMinigames;
		} else if (this.selectedType == MinigameType.Logic) {
			currentMinigames = this.secondMinigames;
		} else if (this.selectedType == MinigameType.Electric) {
			currentMinigames = this.thirdMinigames;
		}

		// A selectedType matching none of the three pools starts nothing.
		if (currentMinigames == null) {
			return;
		}

		// The integer Random.Range excludes its upper bound, so a pool of 3 yields index 0, 1 or
		// 2; an empty pool throws.
		this.activeMinigameWindow = currentMinigames[Random.Range (0, currentMinigames.Count)];
		this.activeMinigameWindow.SetActive(true);
		this.activeMinigameWindow.GetComponent<Minigame>().resetGame(house);
	}

	public void selectMinigameButton() {
		// The clicked button is read from the EventSystem, so this must be called from a UI button
		// event.
		GameObject gm = EventSystem.current.currentSelectedGameObject;
		this.selectTypeMinigameButton(gm);
	}

	public void clickShopButton() {
		ShopManager.ShowShop(this, false);
	}

	public void clickMenu() {
		SoundManager.SharedManager.playClick();
		Utils.changeActiveSceneToSceneWithName("PauseMenu", false, true);
	}

	public void clickModifications() {
		SoundManager.SharedManager.playClick();
		Utils.changeActiveSceneToSceneWithName("Modification", false, true);
	}

	public void clickChat() {
		SoundManager.SharedManager.playClick();
		chatPanel.GetComponent<Animator>().SetBool("isShowingChat", !chatPanel.GetComponent<Animator>().GetBool("isShowingChat"));
	}

	public void clickPause() {
		SoundManager.SharedManager.playClick();
		LevelManager.currentManager.speedGame = SpeedGame.Pause;
		this.playButton.gameObject.SetActive(true);
		this.pauseButton.gameObject.SetActive(false);
		this.speedButton.gameObject.SetActive(true);
		// Play takes over the pause button's screen slot, so the visible controls keep their
		// places.
		this.playButton.transform.GetComponent<RectTransform>().anchoredPosition = this.pauseButton.transform.GetComponent<RectTransform>().anchoredPosition;
	}

	public void clickNormal() {
		SoundManager.SharedManager.playClick();
		LevelManager.currentManager.speedGame = SpeedGame.Normal;
		this.playButton.gameObject.SetActive(false);
		this.pauseButton.gameObject.SetActive(true);
		this.speedButton.gameObject.SetActive(true);
	}

	public void clickFast() {
		SoundManager.SharedManager.playClick();
		LevelManager.currentManager.speedGame = SpeedGame.Fast;
		this.speedButton.gameObject.SetActive(false);
		this.playButton.gameObject.SetActive(true);
		this.pauseButton.gameObject.SetActive(true);
		// Here play takes over the speed button's slot instead.
		this.playButton.transform.GetComponent<RectTransform>().anchoredPosition = this.speedButton.transform.GetComponent<RectTransform>().anchoredPosition;
	}


	//MARK: - MINIGAME DELEGATE
	private void winMinigame(GameObject house, MinigameType type) {
		// The window is closed first, and only then is a window in the house infected.
		this.endGame(house, type);
		LevelHouseManager.currentManager.infectWindowInHouse(house, false, type);
	}
	
	private void endGame(GameObject house, MinigameType type) {
		// With a null house the minigame window stays open and taps are not blocked.
		if (house == null) {
			return;
		}
		house.GetComponent<Animator>().SetBool("isSelected", false);
		this.activeMinigameWindow.SetActive(false);
		this.activeMinigameWindow = null;
		// Blocks taps on houses for 0.85 seconds after any minigame ends.
		LevelManager.currentManager.disableTapHouse(0.85f);
	}
	
	private void loseMinigame(GameObject house, MinigameType type) {
		endGame(house, type);

		// Tapper losses add nothing; Electric adds 2 and Logic adds 1 to antivirus strength.
		if (type == MinigameType.Electric) {
			this.showIncreaseAntivirusLabel(2);
		} 
        else if (type == MinigameType.Logic) {
			this.showIncreaseAntivirusLabel(1);
		}
	}

	public void showIncreaseAntivirusLabel(int count, bool force = false, float duration = 1f) {
		// Without the level's losing penalty, only forced calls animate.
		if (this.currentLevel.penaltyAntivirusAfterLosingMinigame == false && force == false) {
			return ;
		}
		this.StopCoroutine("animateAntivirusLabel");
		StartCoroutine(this.animateAntivirusLabel(count, duration, force));
	}

	private IEnumerator animateAntivirusLabel(int count, float duration, bool force = false) {
		// Antivirus strength is lerped from its current value to start + count over duration
		// seconds. The bar's right offset is -(virus / (antivirus + virus)) * parent width. With
		// virus 30, antivirus 10, count 2 and width 200, the offset moves from -150 to about
		// -142.9.
		int start = this.currentLevel.forceAntivirus();
		int forceVirus = this.currentLevel.forceVirus();
		int target = start + count;

		this.isAnimatedAntivirusForce = true;
		float width = this.progressBarAntivirus.transform.parent.GetComponent<RectTransform>().rect.width;
		for (float timer = 0; timer < duration; timer += Time.deltaTime) {
			float progress = timer / duration;
			float curProgress = Mathf.Lerp(start, target, progress);
			this.progressBarAntivirus.GetComponent<RectTransform>().offsetMax = new Vector2(-((float)forceVirus / (curProgress + forceVirus) * width), 0);
			
			// During the animation the label shows one decimal place; tick uses whole numbers.
			this.forceAntivirusTitle.GetComponent<Text>().text = curProgress.ToString("N1");
			
			yield return null;
		}

		// Cleared so tick resumes writing the antivirus label.
		this.isAnimatedAntivirusForce = false;
		if (force == false) {
			// Only unforced gains extend the antivirus lifetime, using count / 2 + 0.1: 1.1 for
			// count 2 and 0.6 for count 1.
			this.currentLevel.ticksLivingAntivirus += this.currentLevel.ticksByForceAntivirus((double)count / 2d + 0.1);
		}
		yield break;
	}

	//MARK: - HIDE METHODS
	private void hideSecretsView() {
		this.secretsView.SetActive(false);
	}

	//MARK: - HANDLE
	void selectTypeMinigameButton(GameObject button) {
		// A button missing from the list gets IndexOf -1: it is still marked selected, but
		// selectedType stays unchanged.
		button.GetComponent<TypeMinigameButton>().IsSelected = true;
		foreach (GameObject gm in this.minigameTypeButtons) {
			if (gm != button) {
				gm.GetComponent<TypeMinigameButton>().IsSelected = false;
			}
		}

		int index = this.minigameTypeButtons.IndexOf(button);

		if (index == 0) {
			this.selectedType = MinigameType.Tapper;
		}
		else if (index == 1) {
			this.selectedType = MinigameType.Logic;
		}
		else if (index == 2) {
			this.selectedType = MinigameType.Electric;
		}
	}

	void activeSceneChanged(Scene from, Scene to) {
		// UI clicks reach this HUD only while its own scene is the active scene.
		this.raycaster.enabled = (this.gameObject.scene == to);
	}

	public void trySetup() {
		// Setup waits until the manager and the current level both exist; isSetuped makes it run
		// once.
		if (this.isSetuped == false && LevelManager.currentManager != null && Level.CurrentLevel != null) {
			this.isSetuped = true;
			LevelManager.currentManager.tickDelegate += tick;
			LevelManager.currentManager.changeSpeedDelegate += changeSpeed;
			this.currentLevel = Level.CurrentLevel;
			// The chat is loaded once with the level's chapter and level ids.
			this.chatText.GetComponent<Chat>().initDataMessages(currentLevel.chapterId, currentLevel.levelId);
		}
	}

	private void changeSpeed(bool toPaused) {
		if (this.activeMinigameWindow == null) {
			return ;
		}

		if (toPaused == true) {
			this.activeMinigameWindow.GetComponent<Minigame>().pauseMinigame();
		} else {
			this.activeMinigameWindow.GetComponent<Minigame>().continueMinigame();
		}
	}
	

	private void tick() {
		if (this.isSetuped == false) {
			return ;
		}

		// After the level is won or lost, each tick only asks for the result view; showWinOrLose
		// ignores repeat calls.
		if (currentLevel.isWin || currentLevel.isLose) {
			this.showWinOrLose(currentLevel.isWin);
			return ;
		}

		//MARK: CODES TITLE
		if (currentLevel.virus.lastCodeTime() > 0) {
			this.codesTimerLabel.GetComponent<Text>().text = currentLevel.virus.lastCodeTime().ToString();
			this.codesView.SetActive(true);
		} else {
			this.codesTimerLabel.GetComponent<Text>().text = "--:--";
			this.codesView.SetActive(false);
		}
		
		//MARK: - TITLES
		this.dateTitle.GetComponent<Text>().text = currentLevel.countDays.ToString("D");
		//Phones
		if (currentLevel.countPhones == 0) {
			this.phonesProgressTitle.GetComponent<Text>().text = "---";
		}
		else {
			this.phonesProgressTitle.GetComponent<Text>().text = currentLevel.procentPhonesInfected().ToString() + "%";
		}
		
		//Windows
		if (currentLevel.countWindows == 0) {
			// With no windows, the minigame type buttons are hidden as well as the percentage.
			this.windowsProgressTitle.GetComponent<Text>().text = "---";

			foreach (GameObject gm in this.minigameTypeButtons) {
				gm.SetActive(false);
			}
		}
		else {
			foreach (GameObject gm in this.minigameTypeButtons) {
				gm.SetActive(true);
			}
			this.windowsProgressTitle.GetComponent<Text>().text = currentLevel.procentWindowsInfected().ToString() + "%";
		}

		//Money
		moneyTitle.GetComponent<Text>().text = currentLevel.countMoney.ToString("n0") + "$";

		//Antivirus and forceVirus
		int forceVir = currentLevel.forceVirus();
		int forceAnt = currentLevel.forceAntivirus();

		forceVirusTitle.GetComponent<Text>().text = forceVir.ToString("n0");
		if (this.isAnimatedAntivirusForce == false) {
			forceAntivirusTitle.GetComponent<Text>().text = forceAnt.ToString("n0");
		}

		float width = this.progressBarAntivirus.transform.parent.GetComponent<RectTransform>().rect.width;
		// The bar uses the same virus-share formula as the coroutine, with whole-number strengths.
		this.progressBarAntivirus.GetComponent<RectTransform>().offsetMax = new Vector2(-((float)forceVir / (float)(forceAnt + forceVir) * width), 0);

		//Chat message
		if (Random.Range(0, 100) < 18) {
			this.chatText.GetComponent<Chat>().showNewMessage();
		}
	}

	private void showAd() {
		AdManager.SharedManager.showInterstitial();
	}

	public void showWinOrLose(bool isWin) {
		// An already visible result view returns early; without this, each later tick would repeat
		// the rewards, the save and the restartLevel subscription.
		if (winView.activeInHierarchy == true || loseView.activeInHierarchy == true) {
			return;
		}

		// The interstitial ad is shown half a second after the result.
		Invoke ("showAd", 0.5f);
		
		if (isWin) {
			// On a win the number of days is reported as the leaderboard score.
			SocialStatisticManager.SharedManager.reportScore(currentLevel.countDays, currentLevel.leaderboardId);
			SoundManager.SharedManager.playWinGame();

			// The next level is unlocked when one exists, and the pass record is kept as
			// lastPassedLevelData.
			Models.OpenLevelData openLevelData = Models.OpenLevelData.getNextLevelDataByLevel(currentLevel);
			if (openLevelData != null) {
				UserManager.SharedManager.currentUser.addOpenLevel(openLevelData);
			}
			Models.PassedLevelData passedLevelData = UserManager.SharedManager.currentUser.addPassedLevel(new Models.PassedLevelData(currentLevel));
			UserManager.SharedManager.lastPassedLevelData = passedLevelData;
			
			winView.SetActive(true);
			winView.GetComponent<WinLoseView>().Level = currentLevel;
			winView.GetComponent<WinLoseView>().restartLevel += LevelManager.currentManager.restartLevel;
			
		} else {
			SoundManager.SharedManager.playLoseGame();
			loseView.SetActive(true);
			loseView.GetComponent<WinLoseView>().Level = currentLevel;
			loseView.GetComponent<WinLoseView>().restartLevel += LevelManager.currentManager.restartLevel;
		}
		
		// The user is saved after either outcome.
		UserManager.SharedManager.saveCurrentUser();
	}
}
