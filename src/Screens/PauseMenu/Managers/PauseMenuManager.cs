using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using HackmeGameUtils;
using Common.Managers;
using Screens.Levels.Views.UI;

namespace Screens.PauseMenu.Managers {
/// <summary>
/// Pause screen: continue returns to the level scene, restart runs the given event, exit leaves for
/// the scene that opened the level.
/// </summary>
public class PauseMenuManager : MonoBehaviour {
    
    public string sceneLevelName;
    public RestartLevel restartLevel;

    // Use this for initialization
    void Start () {
        AdManager.SharedManager.hideBanner();
    }
	
    // Update is called once per frame
    void Update () {
        
    }

    #region Action

    public void continueClick() {
        SoundManager.SharedManager.playClick();
        Utils.changeActiveSceneToSceneWithName(sceneLevelName, true, true);
    }

    public void restartClick() {
        SoundManager.SharedManager.playClick();
        restartLevel.Invoke();
    }

    public void exitClick() {
        SoundManager.SharedManager.playClick();
        // The current level is cleared before leaving so the menu starts without it.
        Common.Models.Level.CurrentLevel = null;
        StartCoroutine (Utils.loadScene(Screens.Levels.Managers.LevelManager.currentManager.prevSceneName, false));
    }

    #endregion
}
}
