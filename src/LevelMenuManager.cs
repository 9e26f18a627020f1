/*
 * Drives the level-select screen. It binds one button per configured level inside the chapter
 * panels and marks which levels the user has unlocked or finished. For the chosen level it shows
 * either a purchase panel or a level card. Start first builds the lowercase chapter-to-buttons map
 * that the later button lookups index, then applies open and passed state in that order, credits
 * any reward from the last finished level, and keeps the main menu scene loaded. Buying a level
 * spends bitcoins and saves the user; playing one loads its scene and hands it the level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Config;
using System.Linq;
using Models;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.EventSystems;
using HackmeGameUtils;

public class LevelMenuManager : MonoBehaviour, IPointerDownHandler  {
	
	/// <summary>
	/// Its direct children are chapter panels whose names must equal chapter ids, ignoring case;
	/// their children in turn are level buttons named by level id.
	/// </summary>
	public GameObject chaptersPanel;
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

	private ChapterConfig config;
	private Config.Level selectedLevel;
	private Chapter selectedChapter;
	/// <summary>
	/// Maps each chapter id in lowercase to the child objects of that chapter's panel, filled by
	/// initValuesFromConfig; the update methods throw KeyNotFoundException for a chapter id with no
	/// entry.
	/// </summary>
	Dictionary<string, List<GameObject>> buttonLevels = new Dictionary<string, List<GameObject>>();

	void Start () {
		config = ChapterConfig.SharedConfig;
		// initValuesFromConfig must run first: it resets every button to the locked look and fills
		// buttonLevels, which showOpenLevels indexes.
		initValuesFromConfig ();
		showOpenLevels (); 

		// The reward of the level just finished is added once and the pending data cleared, so a
		// later Start does not credit it again.
		if (UserManager.SharedManager.lastPassedLevelData != null) {
			PassedLevelData lastPassedLevelData = UserManager.SharedManager.lastPassedLevelData;
			Config.Level lastLevel = Config.ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds(lastPassedLevelData.chapterId,lastPassedLevelData.levelId);
			UserManager.SharedManager.currentUser.countBitcoins += lastLevel.profit;
			UserManager.SharedManager.lastPassedLevelData = null;
		}
		// Runs after showOpenLevels because it turns TextDisabled back off and TextEnabled on for
		// finished levels.
		showPassedLevels ();
		cardPanel.SetActive(false); 

		// A buildIndex of -1 means no loaded scene has that name, so the main menu is loaded and
		// then deactivated, ready for backPressed to switch to it.
		if (SceneManager.GetSceneByName("MainMenu").buildIndex == -1) {
			StartCoroutine(Utils.loadScene("MainMenu", true, () =>{
				Utils.deactivateScene(SceneManager.GetSceneByName("MainMenu"), true);
			}));
		}
		updateMainInfo ();

		SceneManager.activeSceneChanged += activeSceneChanged;
		AdManager.SharedManager.hideBanner();
	}


	void OnDestroy(){
		SceneManager.activeSceneChanged -= activeSceneChanged;
	}

	/// <summary>
	/// Runs on every active-scene switch; only a switch into this object's scene refreshes the
	/// balance label, so changes made while another scene was active show on return.
	/// </summary>
	private void activeSceneChanged(Scene from, Scene to){
		if (this.gameObject.scene == to) {
			updateMainInfo ();
		}
	}

	private void updateMainInfo(){
		// N0 formats with group separators and no decimals, e.g. 12345 as 12,345 in an English
		// culture.
		bitcoinsLabel.text =  UserManager.SharedManager.currentUser.countBitcoins.ToString("N0");
	}

	void Update () {	
	}

	public void clickBackground() {
		cardPanel.SetActive(false);
		buyLevelPanel.SetActive (false);
	}

	public void clickShop() {
		SoundManager.SharedManager.playClick ();
		ShopManager.ShowShop ( this, true);
	}

	/// <summary>
	/// Both difficulty buttons load the same selected level; clickLevel must have set
	/// selectedChapter and selectedLevel first.
	/// </summary>
	public void clickHard() {
		loadSelectedLevel ();
		SoundManager.SharedManager.playClick ();
	}

	public void clickNormal() {
		loadSelectedLevel ();
		SoundManager.SharedManager.playClick ();
	}

	public void backPressed() {
		Utils.changeActiveSceneToSceneWithName ("MainMenu",true,true);
		SoundManager.SharedManager.playClick ();
	}

	/// <summary>
	/// Any pointer press that reaches this component closes both the card and the purchase panel.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData){
		clickBackground ();
	}

	public void clickOpenLevelForMoney() {
		// A price equal to the balance is allowed: with 100 held and a price of 100 the purchase
		// goes through and leaves 0.
		if (selectedLevel.priceBitcoins > UserManager.SharedManager.currentUser.countBitcoins ) {
			bitcoinsLabel.gameObject.GetComponent<Animation> ().Play ();
			// IsInvoking keeps repeated failed taps from stacking hide calls, so the alert stays
			// up for two seconds from the first tap.
			if(!IsInvoking("hideShopAlert")){
				alertAnimator.SetBool ("showAlert", true);
				Invoke ("hideShopAlert", 2);
			}
			return;
		}
		// On success the order is: spend, refresh the label, record the level as open, switch its
		// button to the open look, rebuild the card (which now finds the level open and shows the
		// card panel), then save.
		UserManager.SharedManager.currentUser.countBitcoins -= selectedLevel.priceBitcoins;
		updateMainInfo ();
		UserManager.SharedManager.currentUser.addOpenLevel (new OpenLevelData (selectedChapter.id, selectedLevel.id));
		updateOpenLevel (selectedChapter.id, selectedLevel.id);
		updateCardInfo ();
		UserManager.SharedManager.saveCurrentUser ();
	}

	private void hideShopAlert(){
		alertAnimator.SetBool ("showAlert", false);
	}

	private void loadSelectedLevel() {
		Models.Level level =  Models.Level.initFromConfigLevel (selectedChapter.id, selectedLevel);
		// Keeps this object alive across the scene load so the coroutine running on it can finish;
		// the callback destroys it once the level is set up.
		GameObject.DontDestroyOnLoad (this.gameObject);
		StartCoroutine(Utils.loadScene(level.nameScene, false, () =>{
			Scene loadedLevel = SceneManager.GetSceneByName(level.nameScene);
			// First throws if no root object of the loaded scene has a LevelManager.
			LevelManager lMan = loadedLevel.GetRootGameObjects().First(obj => obj.GetComponent<LevelManager>() != null).GetComponent<LevelManager>();
			lMan.setupLevel(level);
			Destroy(this.gameObject);
		}));
	}

	private void clickLevel() {
		SoundManager.SharedManager.playClick ();
		// The pressed button's name gives the level id and its parent's name the chapter id; both
		// are compared with config ids ignoring case, matching how initValuesFromConfig found the
		// buttons.
		string levelId = EventSystem.current.currentSelectedGameObject.name.ToLower();
		string chapterId = EventSystem.current.currentSelectedGameObject.transform.parent.gameObject.name.ToLower();
		selectedChapter = config.chapters.Find(ch => ch.id.ToLower() == chapterId);
		selectedLevel = selectedChapter.levels.Find(lev => lev.id.ToLower() == levelId);
		updateCardInfo ();
	}

	private void updateCardInfo() {
		// A level counts as unlocked only if the user's openLevels holds an entry with the same
		// chapter and level ids, compared exactly.
		OpenLevelData oLevel = UserManager.SharedManager.currentUser.openLevels.Find(lev => lev.chapterId == selectedChapter.id &&
			lev.levelId == selectedLevel.id);
		// Both panels are hidden first so only one shows afterwards: the purchase panel with the
		// price for a locked level, otherwise the card with localized title, description and
		// reward.
		cardPanel.SetActive(false); 
		buyLevelPanel.SetActive(false); 
		if (oLevel == null) {
			buyLevelPanel.SetActive(true);			
			priceOpenLevelLabel.text =  selectedLevel.priceBitcoins.ToString("n0");
		} else {			
			cardPanel.SetActive(true); 
			titleLevelLabel.GetComponent<LocalizableText> ().key = selectedLevel.name;
			titleLevelLabel.GetComponent<LocalizableText> ().updateText (); 
			rewardLevelLabel.GetComponent <Text > ().text =  selectedLevel.profit.ToString("n0");
			normalButton.SetActive (oLevel != null);
			hardButton.SetActive (oLevel != null);
			descriptionLevelLabel.GetComponent<LocalizableText> ().key = selectedLevel.description;
			descriptionLevelLabel.GetComponent<LocalizableText> ().updateText (); 
		}
	}

	private void showPassedLevels() {
		List<PassedLevelData> passedLvl = UserManager.SharedManager.currentUser.passedLevels;
		foreach (PassedLevelData pLevelData in passedLvl) {
			updatePassedLevel (pLevelData.chapterId, pLevelData.levelId, pLevelData);
		}
	}

	private void updatePassedLevel(string chapterId, string levelId, PassedLevelData levelData){
		GameObject butOpenLevel = buttonLevels[chapterId.ToLower()].Find(but => but.name.ToLower() == levelId.ToLower());
		List<GameObject> objButton = butOpenLevel.childrenGameObjects ();
		objButton.Find (obj => obj.name == "TextEnabled").SetActive (true);
		objButton.Find (obj => obj.name == "TextDisabled").SetActive (false);
		// Shows opened achievements over total, e.g. 2 opened of 3 gives 2/3, replacing the
		// 0/secrets text set at startup.
		objButton.Find (obj => obj.name == "SecretNumb").GetComponent <Text > ().text = 
			levelData.achivements.FindAll (lev => lev.isOpened).Count +"/"+ levelData.achivements.Count; 
	}

	private void showOpenLevels() {
		List<OpenLevelData> openLvl = UserManager.SharedManager.currentUser.openLevels;
		foreach (OpenLevelData oLevelData in openLvl) {
			updateOpenLevel (oLevelData.chapterId, oLevelData.levelId);
		}
	}

	private void updateOpenLevel(string chapterId, string levelId) {
		GameObject butOpenLevel = buttonLevels[chapterId.ToLower()].Find(but => but.name.ToLower() == levelId.ToLower());
		// A missing button is only logged, so an open level with no button in the scene is
		// skipped.
		if (butOpenLevel == null) {
			Debug.Log("Level "+levelId+" is empty");
			return;
		}
		List<GameObject> objButton 	= butOpenLevel .childrenGameObjects ();	
		objButton.Find (obj => obj.name == "PlayIcon").SetActive(true); 
		objButton.Find (obj => obj.name == "TextLevelUnavailable").SetActive(false); 
		objButton.Find (obj => obj.name == "TextDisabled").SetActive(true); 
		objButton.Find (obj => obj.name == "TextLevel").SetActive(true); 
		objButton.Find (obj => obj.name == "SecretNumb").SetActive(true); 
		objButton.Find (obj => obj.name == "Secret").SetActive(true); 
	}

	private void initValuesFromConfig() {
		// Cleared first because Add throws on a repeated key.
		buttonLevels.Clear ();
		List<Chapter> chapters = config.chapters;
		List<GameObject> chaptersPanels = chaptersPanel.childrenGameObjects ();
		foreach (Chapter chapter in chapters) {
			// Every configured chapter needs a panel and every level a button with a matching
			// name, ignoring case; otherwise an exception stops setup.
			GameObject chapterPanel = chaptersPanels.Find(pan => pan.name.ToLower() == chapter.id.ToLower()); 
			if (chapterPanel == null) {
				throw new Exception("Panel with chapter id "+chapter.id.ToLower()+ " Not found");
			}
			List<GameObject>  butLevels = chapterPanel.childrenGameObjects ();
			buttonLevels.Add (chapter.id.ToLower(),butLevels);
			foreach (Config.Level level in chapter.levels) {
				GameObject butLevel = butLevels.Find (obj => obj.name.ToLower() == level.id.ToLower());
				if (butLevel == null) {
					throw new Exception("Button with level id "+level.id.ToLower()+ " Not found");
				}
				// Each button calls clickLevel, which reads the pressed button from the event
				// system.
				butLevel.GetComponent<Button> ().onClick.AddListener(clickLevel);
				List<GameObject>objButton = butLevel.childrenGameObjects (); 

				objButton.Find (obj => obj.name == "TextLevel").GetComponent<LocalizableText> ().key = level.name;
				// The prefix is the level's 1-based position in its chapter, so the third level
				// shows as 3. before its name.
				objButton.Find (obj => obj.name == "TextLevel").GetComponent<LocalizableText>().prefix = (chapter.levels.IndexOf(level) + 1).ToString("N0") + ". ";

				// Every button starts in the locked look: title hidden, unavailable text shown,
				// play icon and secret counter hidden, counter reading 0 over the level's secret
				// count; showOpenLevels and showPassedLevels then switch parts of this on.
				objButton.Find (obj => obj.name == "TextLevel").SetActive (false);
				objButton.Find (obj => obj.name == "TextLevel").GetComponent<LocalizableText>().updateText ();

				objButton.Find (obj => obj.name == "TextEnabled").SetActive (false); 
				objButton.Find (obj => obj.name == "TextDisabled").SetActive (false); 
				objButton.Find (obj => obj.name == "TextLevelUnavailable").SetActive (true); 
				objButton.Find (obj => obj.name == "PlayIcon").SetActive (false); 
				objButton.Find (obj => obj.name == "SecretNumb").GetComponent <Text > ().text = "0/" + level.secrets; 

				objButton.Find (obj => obj.name == "SecretNumb").SetActive (false); 
				objButton.Find (obj => obj.name == "Secret").SetActive (false); 

			}
		}
	}


}
