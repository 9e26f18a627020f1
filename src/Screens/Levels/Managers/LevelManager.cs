/*
 * Runs the timed play loop of a level scene. setupLevel stores the Level model and loads the
 * Modification and PauseMenu scenes. It then sets Normal speed and spawns the virus phones, after
 * which tickDay repeats every second of scaled time. Each tick checks win or loss, advances the
 * model, spawns phones, lets the antivirus heal and saves the user. Phones come from MenPooler and
 * live in per-state lists; taps, ticks and Man callbacks move them between those lists, and the
 * static currentManager lets other managers reach this one.
 */
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Screens.Levels.Views;
using Newtonsoft.Json;
using Screens.Levels.Models;
using Config;
using Screens.Levels.Views.UI;
using System;
using UnityEngine.EventSystems;
using Common.Models;
using Screens.Modification.Managers;
using Screens.PauseMenu.Managers;
using Common.Managers;
using Screens.DarkNet.CustomMap.Managers;

namespace Screens.Levels.Managers
{
	public class LevelManager : MonoBehaviour
	{
		/// <summary>
		/// Assigned in setupManager and cleared in OnDestroy, except when restartLevel has set
		/// notZeroCurrentManager.
		/// </summary>
		public static LevelManager currentManager;
		/// <summary>
		/// restartLevel sets this just before the old manager destroys itself, so that manager's
		/// OnDestroy leaves currentManager alone; that OnDestroy then resets the flag.
		/// </summary>
		private static bool notZeroCurrentManager;

		/// <summary>
		/// restartLevel copies this onto the manager of the reloaded scene, so the return scene
		/// survives a restart.
		/// </summary>
		public string prevSceneName = "LevelMenu";

		public GameObject background;

		public List<GameObject> secrets = new List<GameObject>();

		/// <summary>
		/// Per-state lists of pooled phone objects; taps, ticks and Man callbacks move objects
		/// between them, and pauseAllAnimations walks all six.
		/// </summary>
		public readonly List<GameObject> infectedMen = new List<GameObject>();
		List<GameObject> processInfectingMen = new List<GameObject>();
		List<GameObject> autoInfectingBluetoothMen = new List<GameObject>();
		List<GameObject> autoInfectingNetworkMen = new List<GameObject>();
		List<GameObject> healthingMen = new List<GameObject>();

		public readonly List<GameObject> virusMen = new List<GameObject>();

		/// <summary>
		/// Each inner list holds the child objects of one background child whose name contains
		/// "marshrut"; spawned phones get a random route, start index and direction of +1 or -1.
		/// </summary>
		List<List<GameObject>> marshrutes = new List<List<GameObject>>();

		public LevelManagerTickDelegate tickDelegate;
		public LevelManagerChangeSpeedDelegate changeSpeedDelegate;

		public bool disableAllInteractions = false;

		public List<GameObject> HealthingMen { get { return healthingMen; } }

		/// <summary>
		/// Setting the speed also drives the clock: Pause cancels ticks and freezes animations,
		/// Normal runs at time scale 1 and Fast at time scale 2. The tick delay stays 1 scaled
		/// second, so Fast ticks twice per real second. The setter acts even when the value is
		/// unchanged, which activeSceneChanged relies on.
		/// </summary>
		public SpeedGame speedGame
		{
			get
			{
				return _speedGame;
			}
			set
			{
				_speedGame = value;
				switch (value)
				{
					case SpeedGame.Pause:
						pauseTime();
						break;
					case SpeedGame.Normal:
						startTimer();
						break;
					case SpeedGame.Fast:
						startTimer(1, timeScale: 2f);
						break;
				}
			}
		}

		protected Level currentLevel;
		private bool isMoved;
		private SpeedGame _speedGame;

		// Use this for initialization
		void Start()
		{
			setupManager();
		}

		/// <summary>
		/// Registers the tap and scene-change handlers, gathers the routes, and blocks house taps
		/// for the first 1.2 seconds.
		/// </summary>
		protected void setupManager()
		{
			currentManager = this;
			TouchesManager.SharedManager.tapDelegate += checkObjectTap;
			SceneManager.activeSceneChanged += activeSceneChanged;
			foreach (Transform item in background.transform)
			{
				if (item.gameObject.name.ToLower().Contains("marshrut"))
				{
					var currentMarshrute = new List<GameObject>();
					currentMarshrute.AddRange(HackmeGameUtils.Utils.childrenGameObjects(item.gameObject));
					marshrutes.Add(currentMarshrute);

				}
			}
			disableTapHouse(1.2f);
		}

		protected virtual void OnDisable()
		{
			SceneManager.activeSceneChanged -= activeSceneChanged;
		}

		protected virtual void OnDestroy()
		{
			// During a restart the flag is set, so the static reference and the scene handler are
			// left in place and the flag is consumed.
			if (notZeroCurrentManager == false)
			{
				currentManager = null;
				SceneManager.activeSceneChanged -= activeSceneChanged;
			}
			else
			{
				notZeroCurrentManager = false;
			}
			TouchesManager.SharedManager.tapDelegate -= checkObjectTap;
		}

		/// <summary>
		/// Clears the saved resume data and keeps this object alive across the reload, so the
		/// coroutine and its callback keep running. After the level scene loads, the callback
		/// configures that scene's LevelManager with a fresh Level, and only then does this object
		/// destroy itself.
		/// </summary>
		public void restartLevel()
		{
			var user = UserManager.SharedManager.currentUser;
			user.lastLevelData = null;
			UserManager.SharedManager.saveCurrentUser();
			DontDestroyOnLoad(gameObject);
			Level.CurrentLevel = null;
			Level oldLevel = currentLevel;
			StartCoroutine(HackmeGameUtils.Utils.loadScene(oldLevel.nameScene, false, () =>
			{
				var scene = SceneManager.GetSceneByName(oldLevel.nameScene);
				// First throws if no root object of the reloaded scene carries a LevelManager.
				var currentGameManager = scene.GetRootGameObjects().First(obj => obj.GetComponent<LevelManager>() != null).GetComponent<LevelManager>();
				var oldConfigLevel = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds(oldLevel.chapterId, oldLevel.levelId);
				// The level is rebuilt from config rather than reused, so progress from the
				// abandoned run does not carry over; its difficulty and return scene do.
				Level level = Level.initFromConfigLevel(oldLevel.chapterId, oldConfigLevel);
				level.difficult = oldLevel.difficult;
				level.procentForActivateAntivirus = oldLevel.procentForActivateAntivirus;
				level.coefAntivirus = oldLevel.coefAntivirus;
				currentGameManager.prevSceneName = prevSceneName;
				currentGameManager.setupLevel(level);
				// Set before Destroy so that this object's OnDestroy keeps the static
				// currentManager.
				notZeroCurrentManager = true;
				Destroy(gameObject);
			}));
		}

		public void setupLevel(Level levelData = null)
		{
			initLevelData(levelData);

			// The start event fires only for a level whose isSetup is false; Normal speed starts
			// the repeating tick.
			if (!levelData.isSetup)
			{
				AnalyticsManager.SharedManager.didStartLevelEvent();
			}

			speedGame = SpeedGame.Normal;

			createPhones(levelData.countVirusPhones, TypeMan.virus);

			AnalyticsManager.SharedManager.didPlayLevelEvent();
		}

		/// <summary>
		/// The IsInvoking guard keeps a single repeating tick. While one already runs, a new delay
		/// has no effect and only the time scale changes.
		/// </summary>
		void startTimer(float delay = 1, float timeScale = 1f)
		{

			Time.timeScale = timeScale;
			if (IsInvoking(nameof(tickDay)) == false)
			{
				InvokeRepeating(nameof(tickDay), 0, delay);
			}

			pauseAllAnimations(false);
		}

		void enableInteractionsAfterChangeScene()
		{
			tapHouseEnabled = true;
		}

		/// <summary>
		/// When this level's scene becomes active again, the stored speed is reapplied and house
		/// taps return after 0.5 s. When another scene becomes active, time stops but speedGame
		/// keeps its value, so the same speed resumes later.
		/// </summary>
		void activeSceneChanged(Scene from, Scene to)
		{
			if (gameObject.scene == to)
			{
				// Self-assignment reruns the setter, restarting ticks at the stored speed.
				speedGame = speedGame;
				AdManager.SharedManager.showBanner();
				Invoke(nameof(enableInteractionsAfterChangeScene), 0.5f);
			}
			else
			{
				pauseTime();
				AdManager.SharedManager.hideBanner();
				tapHouseEnabled = false;
			}
		}

		/// <summary>
		/// The time scale goes back to 1 rather than 0, so other scenes run normally; the level
		/// halts only because tickDay is cancelled and the animations are frozen.
		/// </summary>
		void pauseTime()
		{
			CancelInvoke(nameof(tickDay));
			Time.timeScale = 1f;
			pauseAllAnimations(true);
		}

		/// <summary>
		/// Null entries are skipped; every other entry must carry both an Animator and a Man
		/// component.
		/// </summary>
		void pauseAllAnimations(bool paused)
		{
			if (changeSpeedDelegate != null)
				changeSpeedDelegate(paused);
			foreach (var array in new[] { infectedMen,
				autoInfectingBluetoothMen, autoInfectingNetworkMen, healthingMen, processInfectingMen, virusMen })
			{

				foreach (var element in array)
				{
					if (element == null)
						continue;
					element.GetComponent<Animator>().speed = paused ? 0 : 1;
					element.GetComponent<Man>().isPaused = paused;
				}
			}
		}

		/// <summary>
		/// Appends a route list for each background child whose name contains "marshrut", adding to
		/// the routes already held.
		/// </summary>
		public void updateMarshrutes()
		{
			foreach (Transform item in background.transform)
			{
				if (item.gameObject.name.ToLower().Contains("marshrut"))
				{
					var currentMarshrute = new List<GameObject>();
					currentMarshrute.AddRange(HackmeGameUtils.Utils.childrenGameObjects(item.gameObject));
					marshrutes.Add(currentMarshrute);

				}
			}
		}

		/// <summary>
		/// Ignored when nothing is hit, the sprite lies under UI, the game is paused, another scene
		/// is active or interactions are off. A tapped processing phone becomes infected and
		/// scores, and a tapped healthing phone returns to infected without scoring. Otherwise a
		/// tapped house may open its minigame.
		/// </summary>
		void checkObjectTap(Vector3 pos)
		{
			GameObject obj = TouchesManager.SharedManager.objectInPosition(pos);

			if (obj == null || HackmeGameUtils.Utils.isSpriteOverUI(obj.GetComponent<SpriteRenderer>()) || speedGame == SpeedGame.Pause ||
				SceneManager.GetActiveScene() != gameObject.scene || disableAllInteractions == true)
				return;

			if (obj != null)
			{
				if (processInfectingMen.Contains(obj))
				{
					processInfectingMen.Remove(obj);
					addInfectedMan(obj);
					SoundManager.SharedManager.playClickMan();
					return;
				}

				if (healthingMen.Contains(obj))
				{
					healthingMen.Remove(obj);
					addInfectedMan(obj, true);
					SoundManager.SharedManager.playClickMan();
					return;
				}

				if (LevelHouseManager.currentManager != null)
				{
					// A house opens only when no minigame window is open and house taps are
					// enabled.
					if (LevelHouseManager.currentManager.Houses.Contains(obj) && LevelUIManager.currentManager.activeMinigameWindow == null && tapHouseEnabled)
					{
						GameObject selectedHouse = obj;
						foreach (var house in LevelHouseManager.currentManager.Houses)
						{
							house.GetComponent<Animator>().SetBool("isSelected", false);
						}
						// All houses are already deselected at this point, so tapping a fully
						// infected house leaves none selected.
						if (currentLevel.isFullInfected(LevelHouseManager.currentManager.Houses.IndexOf(selectedHouse))) return;

						selectedHouse.GetComponent<Animator>().SetBool("isSelected", true);

						LevelUIManager.currentManager.startMinigameInHouse(selectedHouse);
					}
				}
			}
		}

		protected virtual void tickDay()
		{
			// Win or loss is decided before the delegate runs, so listeners see the new state;
			// once either is set the loop stops and the rest of the tick is skipped.
			checkWinOrLose();

			if (tickDelegate != null)
				tickDelegate();

			if (currentLevel.isWin || currentLevel.isLose)
			{
				CancelInvoke(nameof(tickDay));
				Time.timeScale = 1f;
				return;
			}

			currentLevel.virus.makeProgressingAbility(false);
			currentLevel.tick();

			tryInfectPhone();
			startProcessingInfectingPhone();
			// The antivirus activates once the infected percentage strictly exceeds the level
			// threshold; for example, 40 against a threshold of 30 activates it.
			if (currentLevel.procentInfected() > currentLevel.procentForActivateAntivirus)
			{
				currentLevel.activateAntivirus();
			}

			tryHeal();

			// Spawns the gap between the model's infected count and the infected phones on screen;
			// createPhones does nothing when the gap is zero or negative.
			createPhones(currentLevel.infectedPhones - infectedMen.Count, TypeMan.infected);

			UserManager.SharedManager.saveCurrentUser();
		}

		protected virtual void checkWinOrLose()
		{
			if (currentLevel.isWin || currentLevel.isLose)
				return;

			if (currentLevel.checkWin())
			{
				currentLevel.isWin = true;
				AnalyticsManager.SharedManager.didWinLevelEvent();
			}
			else if (currentLevel.checkLose())
			{
				currentLevel.isLose = true;
				AnalyticsManager.SharedManager.didLoseLevelEvent();
			}
		}

		void tryHeal()
		{
			// Integer division halves the antivirus force. For example, force 9 gives 4 heals;
			// with 3 windows and 9 phones, 4*3/12 = 1 window heal. With 1 phone already healthing,
			// 4-1-1 = 2 random infected phones turn healthing.
			var countHeal = currentLevel.forceAntivirus() / 2;
			if (countHeal == 0) return;
			var countWindowHeals = (int)(countHeal * (double)currentLevel.countWindows / (currentLevel.countWindows + currentLevel.countPhones));
			// Guarantees one window heal whenever windows exist but their share rounds down to 0.
			if (countWindowHeals < 1 && currentLevel.countWindows > 0)
				countWindowHeals = 1;
			var countPhonesHeal = countHeal - countWindowHeals - healthingMen.Count;
			if (LevelHouseManager.currentManager)
			{
				LevelHouseManager.currentManager.doHealthWindows(countWindowHeals);
			}

			if (virusMen.Find(man => man.GetComponent<Man>().isActiveVirus) != null)
			{
				// A zero or negative phone-heal count skips the loop, and Mathf.Min caps the count
				// at the number of infected phones.
				for (int i = 0, maxIndex = Mathf.Min(countPhonesHeal, infectedMen.Count); i < maxIndex; i++)
				{

					var index = UnityEngine.Random.Range(0, infectedMen.Count);
					var men = infectedMen[index];
					men.GetComponent<Man>().Type = TypeMan.healthing;
					infectedMen.Remove(men);
					healthingMen.Add(men);
				}
			}

		}

		/// <summary>
		/// Does nothing for a count of zero or less. Ordinary phones start at a random point of a
		/// random route, heading +1 or -1 at random. Bluetooth and processing phones instead copy a
		/// random virus phone's route and position and head the opposite way. For the marshrutes or
		/// virusMen lookups to work, the list they use must not be empty.
		/// </summary>
		void createPhones(int count, TypeMan type, bool isBluetooth = false, bool isNetwork = false)
		{
			while (count > 0)
			{
				count--;
				var randomMarshrute = marshrutes[UnityEngine.Random.Range(0, marshrutes.Count)];
				var addNumber = (UnityEngine.Random.Range(0, 2) == 0) ? 1 : -1;
				var indexPath = UnityEngine.Random.Range(0, randomMarshrute.Count);
				if (isBluetooth || type == TypeMan.processingInfecting)
				{
					var index = UnityEngine.Random.Range(0, virusMen.Count);
					randomMarshrute = virusMen[index].GetComponent<Man>().currentMarshrute;
					addNumber = -1 * virusMen[index].GetComponent<Man>().addNumber;
					indexPath = virusMen[index].GetComponent<Man>().indexPath;

				}

				GameObject man = MenPooler.SharedInstance.pooledObject();
				man.transform.position = randomMarshrute[indexPath].transform.position;
				man.GetComponent<Man>().Type = type;

				man.GetComponent<Man>().currentMarshrute = randomMarshrute;
				man.GetComponent<Man>().addNumber = addNumber;
				man.GetComponent<Man>().indexPath = indexPath;
				man.GetComponent<Man>().marshrutes = marshrutes;

				man.GetComponent<Man>().setup(-1f);

				if (type == TypeMan.infected)
				{
					infectedMen.Add(man);
				}
				else if (type == TypeMan.processingInfecting)
				{
					processInfectingMen.Add(man);
				}
				else if (type == TypeMan.virus)
				{
					virusMen.Add(man);
				}
				else if (type == TypeMan.autoInfecting)
				{
					if (isBluetooth)
						autoInfectingBluetoothMen.Add(man);
					else if (isNetwork)
						autoInfectingNetworkMen.Add(man);
					// An auto-infecting phone becomes infected through endAnimationMan when its
					// animation ends.
					man.GetComponent<Man>().manEndAnimation += endAnimationMan;
				}
				if (isBluetooth)
					man.GetComponent<Man>().bluetoothInfecting();
				if (isNetwork)
					man.GetComponent<Man>().networkInfecting();
				// Every spawned phone reports its removal through destroyMan.
				man.GetComponent<Man>().manDestroy += destroyMan;
			}
		}

		/// <summary>
		/// Tops the processing phones up to maxProcessingInfectingPhones while an active virus
		/// exists and not all phones are infected.
		/// </summary>
		void startProcessingInfectingPhone()
		{
			if ((virusMen.Find(man => man.GetComponent<Man>().isActiveVirus) != null) && currentLevel.infectedPhones < currentLevel.countPhones)
			{
				createPhones(currentLevel.maxProcessingInfectingPhones - processInfectingMen.Count, TypeMan.processingInfecting);
			}
		}

		/// <summary>
		/// Two independent rolls in [0, 100) treat each chance as a percentage, so a chance of 25
		/// spawns on about one tick in four. Each spawn is capped by its countAutomatic limit.
		/// </summary>
		void tryInfectPhone()
		{
			if (virusMen.Find(man => man.GetComponent<Man>().isActiveVirus) == null || currentLevel.infectedPhones >= currentLevel.countPhones)
				return;
			var procent = UnityEngine.Random.Range(0f, 100f);
			if (procent < currentLevel.virus.propagation.bluetooth.chance
				&& autoInfectingBluetoothMen.Count < currentLevel.virus.propagation.bluetooth.countAutomatic)
			{
				createPhones(1, TypeMan.autoInfecting, isBluetooth: true);
			}
			procent = UnityEngine.Random.Range(0f, 100f);
			if (procent < currentLevel.virus.propagation.network.chance
				&& autoInfectingNetworkMen.Count < currentLevel.virus.propagation.network.countAutomatic)
			{
				createPhones(1, TypeMan.autoInfecting, isNetwork: true);
			}
		}

		public void addInfectedMan(GameObject man, bool wasHeathing = false)
		{
			man.GetComponent<Man>().Type = TypeMan.infected;
			// Only a fresh infection calls infectPhone and shows the amount returned; a phone
			// leaving the healthing state skips this.
			if (!wasHeathing)
				LevelUIManager.currentManager.showUpSumLabel(currentLevel.infectPhone());
			infectedMen.Add(man);
		}

		void endAnimationMan(Man man)
		{
			autoInfectingBluetoothMen.Remove(man.gameObject);
			autoInfectingNetworkMen.Remove(man.gameObject);
			addInfectedMan(man.gameObject);
		}

		/// <summary>
		/// Takes the phone out of the list for its current Type. Within this class, only a
		/// healthing phone that leaves lowers the model's infectedPhones. The object is deactivated
		/// rather than destroyed.
		/// </summary>
		void destroyMan(Man man)
		{
			if (man.Type == TypeMan.virus)
			{
				virusMen.Remove(man.gameObject);
			}
			else if (man.Type == TypeMan.processingInfecting)
			{
				processInfectingMen.Remove(man.gameObject);
			}
			else if (man.Type == TypeMan.infected)
			{
				infectedMen.Remove(man.gameObject);
			}
			else if (man.Type == TypeMan.autoInfecting)
			{
				autoInfectingBluetoothMen.Remove(man.gameObject);
				autoInfectingNetworkMen.Remove(man.gameObject);
			}
			else if (man.Type == TypeMan.healthing)
			{
				if (healthingMen.Contains(man.gameObject))
				{
					healthingMen.Remove(man.gameObject);
					currentLevel.infectedPhones -= 1;
				}
			}
			man.gameObject.SetActive(false);
		}
		/// <summary>
		/// Gate for house taps; scene changes and disableTapHouse clear it, and timed invokes
		/// restore it.
		/// </summary>
		public bool tapHouseEnabled = true;
		public void disableTapHouse(float time)
		{
			Invoke(nameof(setActiveEnableHouse), time);
			tapHouseEnabled = false;
		}
		void setActiveEnableHouse()
		{
			tapHouseEnabled = true;
		}

		/// <summary>
		/// Publishes the level as Level.CurrentLevel, which LevelSecretsManager polls for, and
		/// saves the user. It then loads the Modification and PauseMenu scenes, giving each this
		/// level's scene name.
		/// </summary>
		void initLevelData(Level level)
		{
			AdManager.SharedManager.showTutorialBottom = false;

			currentLevel = level;
			Level.CurrentLevel = currentLevel;
			setupCurrentLevelOfUser();
			UserManager.SharedManager.saveCurrentUser();
			LevelUIManager.currentManager.trySetup();
			StartCoroutine(HackmeGameUtils.Utils.loadScene("Modification", true, () =>
			{
				var secondScene = SceneManager.GetSceneByName("Modification");
				var modificationManager = secondScene.GetRootGameObjects().First(obj => obj.GetComponent<ModificationManager>() != null).GetComponent<ModificationManager>();
				modificationManager.sceneLevelName = currentLevel.nameScene;
				HackmeGameUtils.Utils.deactivateScene(SceneManager.GetSceneByName("Modification"), true);
			}));
			StartCoroutine(HackmeGameUtils.Utils.loadScene("PauseMenu", true, () =>
			{
				var secondScene = SceneManager.GetSceneByName("PauseMenu");
				var pauseManager = secondScene.GetRootGameObjects().First(obj => obj.GetComponent<PauseMenuManager>() != null).GetComponent<PauseMenuManager>();
				pauseManager.sceneLevelName = currentLevel.nameScene;
				// For custom maps the pause restart goes to CustomMapSetupManager, otherwise to
				// restartLevel. The cast gives both branches the RestartLevel delegate type.
				pauseManager.restartLevel += currentLevel.isCustom ? CustomMapSetupManager.currentManager.restartLevel : (RestartLevel)restartLevel;
				HackmeGameUtils.Utils.deactivateScene(SceneManager.GetSceneByName("PauseMenu"), true);
			}));
		}

		/// <summary>
		/// Custom maps are never stored as the user's last level.
		/// </summary>
		protected virtual void setupCurrentLevelOfUser()
		{
			if (!currentLevel.isCustom)
			{
				UserManager.SharedManager.currentUser.lastLevelData = currentLevel;
			}
		}
	}

}
