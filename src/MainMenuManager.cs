/*
 * Runs the main menu. On start it enables Continue only when a last played level is stored, signs
 * in to the social service once per app run, sets up ads and grants a daily bitcoin. Its buttons
 * open the level menu, reusing it when already loaded, or reload the last played level and pass
 * the stored data to that scene's LevelManager.
 */
using System.Collections.Generic;
using System.Linq;
using HackmeGameUtils;
using Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GooglePlayGames;

public class MainMenuManager : MonoBehaviour {
	public GameObject continueButton;
	public Animator rewardWindowAnimator;
	public GameObject disabledContinueMask;

	/// <summary>
	/// Static, so it survives reloads of this scene and sign-in is attempted only on the first
	/// Start of the app run.
	/// </summary>
	public static bool firstAuthSocial = false;

	void Start () {
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();
		continueButton.GetComponent <Button> ().interactable = (UserManager.SharedManager.currentUser.lastLevelData != null);
		disabledContinueMask.SetActive (!continueButton.GetComponent <Button> ().interactable);
		if (!firstAuthSocial) {
			firstAuthSocial = true;
			SocialStatisticManager.SharedManager.auth (null);	
		}
		AdManager.SharedManager.setup();

        showRewardWindowIfCan();
		AdManager.SharedManager.hideBanner();
	}

	private void showRewardWindowIfCan(){
		// TimeSpan.Days counts whole days, so the reward needs 24 hours since lastDateTimePlay:
		// from 10:00 yesterday to 09:00 today gives 0 and nothing is granted. The timestamp only
		// moves when a reward is given.
		if (System.DateTime.Now.Subtract (UserManager.SharedManager.currentUser.lastDateTimePlay).Days >= 1) {
			UserManager.SharedManager.currentUser.lastDateTimePlay = System.DateTime.Now;
			UserManager.SharedManager.currentUser.countBitcoins++;
			UserManager.SharedManager.saveCurrentUser ();
			rewardWindowAnimator.SetBool("isShow",true);
			// The reward window hides itself after three seconds.
			Invoke("hideRewardWindow", 3f);
		}
	}

	void Update () {	
	}

	public void hideRewardWindow(){
		if( rewardWindowAnimator.GetBool("isShow")){
			rewardWindowAnimator.SetBool("isShow",false);
		}
	}

	public void vkClick(){
		Application.OpenURL("https://vk.com/example-game");
		SoundManager.SharedManager.playClick ();
	}

	public void fbClick(){
		Application.OpenURL("https://www.facebook.com/examplegamepage");
		SoundManager.SharedManager.playClick ();
	}

	public void clickRecords(){
		SocialStatisticManager.SharedManager.showLeaderboards ();
	}

	public void startButtonClick(){
		SoundManager.SharedManager.playClick ();
		// If the level menu scene is already loaded it is just made active; otherwise it is loaded
		// first and made active in the callback.
		if (SceneManager.GetSceneByName ("LevelMenu").buildIndex != -1) {
			Utils.changeActiveSceneToSceneWithName ("LevelMenu",true,true);
		} else {
			StartCoroutine (Utils.loadScene ("LevelMenu", true, () => {
				Utils.changeActiveSceneToSceneWithName ("LevelMenu",true,true);
			}));
		}
	}

	public void continueButtonClick() {
		SoundManager.SharedManager.playClick ();
		// As in the level menu, this object is kept alive until the loaded level has been set up
		// from lastLevelData, then destroyed; Start disables this button when lastLevelData is
		// null.
		GameObject.DontDestroyOnLoad (this.gameObject);
		StartCoroutine(Utils.loadScene(UserManager.SharedManager.currentUser.lastLevelData.nameScene, false, () =>{
			Scene loadedLevel = SceneManager.GetSceneByName(UserManager.SharedManager.currentUser.lastLevelData.nameScene);
			LevelManager lMan = loadedLevel.GetRootGameObjects().First(obj => obj.GetComponent<LevelManager>() != null).GetComponent<LevelManager>();
			lMan.setupLevel(UserManager.SharedManager.currentUser.lastLevelData);
			Destroy(this.gameObject);
		},(float progress) =>{
		}));
	}

}
