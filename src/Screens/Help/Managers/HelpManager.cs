/*
 * Runs the help screen as its own scene. The screen is opened from anywhere through ShowHelp, and
 * it returns to whichever scene was active at that moment. Its left panel has minigame buttons and
 * an info button. Each click clears every highlight and panel, then highlights the clicked button
 * and shows either a minigame example with a localized title and description, or the story view.
 */
using System;
using System.Collections.Generic;
using Common.Managers;
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Screens.Help.Managers
{
	public class HelpManager : MonoBehaviour
	{
		/// <summary>
		/// Static so that ShowHelp, which runs before this scene exists, can pass the return scene
		/// to the instance's back button.
		/// </summary>
		public static string prevSceneName;

		public List<GameObject> minigamesExamples;
		public List<GameObject> minigamesButtons;

		public GameObject infoButton;

		public GameObject infoMinigameView;

		public Text descriptionMinigame;
		public Text titleMinigame;

		public GameObject storyView;

		public HelpManager ()
		{
		}

		/// <summary>
		/// An unloaded scene has buildIndex -1, so in that case the help scene is loaded through a
		/// coroutine on the caller and activated when loading finishes.
		/// </summary>
		public static void ShowHelp(MonoBehaviour creator, bool disactiveCurrentScene = true)
		{
			Scene helpScene = SceneManager.GetSceneByName ("Help");
			prevSceneName = SceneManager.GetActiveScene ().name;
			if (helpScene.buildIndex != -1) 
			{
				Utils.changeActiveSceneToSceneWithName ("Help", disactiveCurrentScene, true);
			} else 
			{
				creator.StartCoroutine (Utils.loadScene("Help", true, () => {
					Utils.changeActiveSceneToSceneWithName ("Help", disactiveCurrentScene, true);
				}));
			}
		}

		void Start ()
		{
			// Starts with the first minigame selected, so minigamesButtons must not be empty.
			handleClickLeftPanelButton (minigamesButtons[0]);
		}

		public void clickBackButton()
		{
			Utils.changeActiveSceneToSceneWithName (prevSceneName, true, true);
			SoundManager.SharedManager.playClick ();
		}

		public void clickLeftPanelButton()
		{
			handleClickLeftPanelButton (EventSystem.current.currentSelectedGameObject);
		}

		/// <summary>
		/// The order matters: clearing first hides whatever the previous selection showed before
		/// the new view is turned on.
		/// </summary>
		private void handleClickLeftPanelButton(GameObject clickedButton)
		{
			deselectAllLeftButtons ();
			changeSelectButton (clickedButton, true);

			if (minigamesButtons.Contains(clickedButton)) 
			{
				clickMinigameButton(clickedButton);
			} else if (infoButton == clickedButton) {
				clickInfoButton ();
			}
		}

		private void deselectAllLeftButtons()
		{
			foreach (GameObject minigameButton in minigamesButtons) 
			{
				changeSelectButton (minigameButton, false);
			}

			changeSelectButton (infoButton, false);

			infoMinigameView.SetActive (false);

			foreach (GameObject example in minigamesExamples) 
			{
				example.SetActive (false);
			}

			storyView.SetActive (false);
		}

		/// <summary>
		/// minigamesExamples must line up with minigamesButtons by index. Index 1 uses the logic
		/// keys, index 2 the ball keys, and any other index the firewall keys.
		/// </summary>
		private void clickMinigameButton(GameObject button)
		{
			int index = minigamesButtons.IndexOf (button);
			minigamesExamples [index].SetActive (true);

			infoMinigameView.SetActive (true);

			string titleKey = "helpview.firewall.title";
			string descriptionKey = "helpview.firewall.description";
			
			if (index == 1)
			{
				titleKey = "helpview.logic.title";
				descriptionKey = "helpview.logic.description";
			} else if (index == 2)
			{
				titleKey = "helpview.ball.title";
				descriptionKey = "helpview.ball.description";
			}

			titleMinigame.text = LocalizationManager.SharedManager.getLocalizeStringByKey (titleKey);
			descriptionMinigame.text = LocalizationManager.SharedManager.getLocalizeStringByKey (descriptionKey);
		}

		private void clickInfoButton()
		{
			storyView.SetActive (true);
		}

		private void changeSelectButton(GameObject button, bool isSelected)
		{
			// Every left button needs a child named Image with an Image component.
			button.transform.Find ("Image").GetComponent<Image> ().color = isSelected ? Colors.ModificationBlueImproved : Color.white;
		}

		/// <summary>
		/// Opens the game's social page in the browser and plays the click sound.
		/// </summary>
		public void vkClick()
		{
			Application.OpenURL ("https://vk.com/examplegamepage");
			SoundManager.SharedManager.playClick ();
		}

		public void fbClick()
		{
			Application.OpenURL ("https://www.facebook.com/examplegamepage");
			SoundManager.SharedManager.playClick ();
		}
	}
}
