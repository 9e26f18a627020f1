/*
 * Scripted tutorial for the first level, moved forward from Update by a step counter. After the
 * welcome text, step 0 points at the Tapper windows and the house, with the first Tapper window's
 * maximumTime set to -1. Step 1 waits for a window to be infected, restores that time limit and
 * swaps the Logic pool for a single scripted window. Step 2 allows house taps only while Logic is
 * selected and waits for that window to open. Winning it in step 3 triggers endMinigame, which
 * restores the pool and moves to step 4 and its closing text. A win shows the win text once.
 */
using System.Collections.Generic;
using UnityEngine;
using Screens.Levels.Managers;
using Common.Managers;
using Common.Models;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_01
{
	public class TutorialManager : UI.TutorialManager
	{
		public GameObject house;
		public Minigame	secondMinigame;
		public GameObject secondButton;
		public GameObject secondLight;
		public List<GameObject> lightSecondMinigame;

		public Animator countAnimator;

		/// <summary>
		/// Hold the Logic pool and the time limit from before the tutorial changed them.
		/// lastMaximumTime first holds the Tapper value and later the Logic value.
		/// </summary>
		List<GameObject> lastGames;
		int lastMaximumTime;
		bool isShownLoseWinText = false;

		void Start ()
		{
		}

		void Update ()
		{
			if (Level.CurrentLevel == null)
				return;

			// The first frame with a level only runs setup and returns.
			if (!isSetuped)
			{
				setup ();
				return;
			}

			// House taps stay blocked until the level text has been shown. isShowing makes
			// showWelcomeText run only once.
			if (!isShownLevelText)
			{
				LevelManager.currentManager.tapHouseEnabled = false;

				if (!isShowing)
					showWelcomeText ();
				return;
			}

			// The step is raised at once, so this block runs once even though Update fires every
			// frame.
			if (step == 0)
			{
				step++;
				
				LevelManager.currentManager.tapHouseEnabled = false;

				showTutorialWithText (
					LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.welcome"));
				
				doActionWithDelay (-1f, () =>
				{
					// A copy is used so that adding the house does not change LevelUIManager's
					// Tapper pool.
					List<GameObject> elements = new List<GameObject>(LevelUIManager.currentManager.firstMinigames);
					
					lastMaximumTime = LevelUIManager.currentManager.firstMinigames[0].GetComponent<Minigame>().maximumTime;
					LevelUIManager.currentManager.firstMinigames[0].GetComponent<Minigame>().maximumTime = -1;
					
					elements.Add (house);
					
					showTutorialWithText (
						LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.level01.0"),
						false,
						elements,
						true);
					
					LevelManager.currentManager.tapHouseEnabled = true;
				});

				// step - 1 reports the step that has just finished.
				AnalyticsManager.SharedManager.didStepLevelTutorial (step - 1, "Level 01");
			}

			// The first infected window ends step 1, which is the Tapper lesson.
			if (step == 1 && Level.CurrentLevel.infectedWindows > 0)
			{
				step++;
				
				secondLight.SetActive(true);
				LevelUIManager.currentManager.firstMinigames[0].GetComponent<Minigame>().maximumTime = lastMaximumTime;
				showSecondManualInfecting ();

				AnalyticsManager.SharedManager.didStepLevelTutorial (step - 1, "Level 01");
			}

			// Checked every frame: during step 2 houses can be tapped only while the Logic type is
			// selected.
			if (step == 2)
				LevelManager.currentManager.tapHouseEnabled = LevelUIManager.currentManager.selectedType == MinigameType.Logic;

			// The scripted window becomes active once the swapped Logic pool opens it.
			if (step == 2 && secondMinigame.gameObject.activeInHierarchy)
			{
				secondLight.SetActive(false);

				step++;
				showSecondManualDescription ();
				
				AnalyticsManager.SharedManager.didStepLevelTutorial (step - 1, "Level 01");
			}

			// Step 4 is reached only when endMinigame raises step from 3.
			if (step == 4)
			{
				step++;
				
				showTutorialWithText (
					LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.level01.3"));

				doActionWithDelay (8, hideTutorialObject);
				
				AnalyticsManager.SharedManager.didStepLevelTutorial (step - 1, "Level 01");
            }

			// Checked every frame whatever the step, and shown only once.
			if (Level.CurrentLevel.isWin)
			{
				if (isShownLoseWinText)
					return;
				
				isShownLoseWinText = true;

				string loc = "tutorial.level01.win";
				
				showTutorialWithText (
					LocalizationManager.SharedManager.getLocalizeStringByKey (loc));

				doActionWithDelay (8, () =>{
					hideTutorialObject ();
				});
			}
		}

		/// <summary>
		/// Runs when the tutorial's Logic game is won. It stops any pending delayed text, turns off
		/// the hint lights, puts back the Logic pool and time limit if the tutorial replaced them,
		/// and unsubscribes, so it counts only once.
		/// </summary>
		void endMinigame(GameObject house, MinigameType type)
		{
			if (currentEnumenator != null)
			{
				StopCoroutine (currentEnumenator);
				currentEnumenator = null;
			}
			
			foreach (GameObject obj in lightSecondMinigame)
				obj.SetActive (false);
			
			if (lastGames != null)
			{
				secondMinigame.maximumTime = lastMaximumTime;
				LevelUIManager.currentManager.secondMinigames = lastGames;
			}

			// Raises step from 3 to 4, which Update then handles.
			step++;
			secondMinigame.winMinigame -= endMinigame;
			secondMinigame.startMinigame -= startMinigame;
			
			AnalyticsManager.SharedManager.didStepLevelTutorial (step - 1, "Level 01");
		}

		void showSecondManualDescription()
		{
			GameObject button = secondButton;
			List<GameObject> elements = new List<GameObject>(new GameObject[] {
				secondMinigame.gameObject,
				button,
				house });
			
			showTutorialWithText (
				LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.logicdescr"),
				true, 
				elements
			);
			
			countAnimator.SetBool ("isBlinking", true);
			secondMinigame.winMinigame += endMinigame;
			
			doActionWithDelay (11, () => {
				countAnimator.SetBool ("isBlinking", false);
				
				showTutorialWithText (
					LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.logicdescr0"),
					true,
					elements);
				
				doActionWithDelay (11, () => {
					showTutorialWithText (
						LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.logicdescr1"),
						true,
						elements,
						true);

					// Lights the hint objects that match the current winning variant.
					// lightSecondMinigame needs at least as many entries as the variant has.
					List<bool> variant = ((LogicMinigame)secondMinigame).currentWinVariant;
					for (int i = 0; i < variant.Count; i++)
						lightSecondMinigame[i].SetActive(variant[i]);
				});
			});
		}

		void startMinigame(GameObject house, MinigameType type)
		{

		}

		void showSecondManualInfecting()
		{
			LevelManager.currentManager.tapHouseEnabled = false;
			
			showTutorialWithText (
				LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.level01.1"),
				true);

			secondMinigame.startMinigame += startMinigame;
			
			doActionWithDelay (-1, () =>{

				LevelManager.currentManager.tapHouseEnabled = true;
				
				// lastMaximumTime changes here from the Tapper value, which was restored in step
				// 1, to the Logic value that endMinigame puts back.
				lastMaximumTime = secondMinigame.maximumTime;
				secondMinigame.maximumTime = -1;
				
				List<GameObject> elements = new List<GameObject>(new GameObject[] { secondMinigame.gameObject, secondButton, house});
				// lastGames is set only once this delayed action has run, and endMinigame restores
				// the pool only if it is set.
				lastGames = LevelUIManager.currentManager.secondMinigames;
				// Replaces the Logic pool with only the tutorial window, so the scripted game is
				// the one that opens. The old pool is kept in lastGames until endMinigame.
				LevelUIManager.currentManager.secondMinigames = new List<GameObject>(new GameObject[] { secondMinigame.gameObject });
				
				showTutorialWithText (
					LocalizationManager.SharedManager.getLocalizeStringByKey ("tutorial.level01.2"),
					true,
					elements,
					true
				);
			});
		}

		void showWelcomeText()
		{
			isShowing = true;
			
			showTutorialWithText (
				LocalizationManager.SharedManager.getLocalizeStringByKey ("chapter_1.level_01.level_inside01")
			);

			doActionWithDelay (8, didShowWelcomeLevelText);
		}

	}
}
