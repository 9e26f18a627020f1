using System.Collections.Generic;
using System.Linq;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_8
{
	/// <summary>
	/// Класс думы.
	/// </summary>
	public class Duma : SpecialHouse
	{
		/// <summary>
		/// Строка для записи количества оставшихся людей.
		/// </summary>
		private string lastCountsPeopleForInfectingKey = "lastCountsPeopleForInfectingKey";

		/// <summary>
		/// Кол-во тиков для инфицирования.
		/// </summary>
		private float ticksForInfecting = 700;

		/// <summary>
		/// Кол-во тиков для инфицирования на уровне.
		/// </summary>
		private int countTicksForInfectingLevel = 1800;

		/// <summary>
		/// Тексты.
		/// </summary>
		private List<TextMesh> texts = new List<TextMesh>();

		/// <summary>
		/// Линии.
		/// </summary>
		public List<GameObject> lines;

		/// <summary>
		/// Объекты тексов.
		/// </summary>
		public List<GameObject> textMeshObjects;

		/// <summary>
		/// Объекты - маршруты электронгов.
		/// </summary>
		public List<GameObject> electingMarshrutObjects;

		/// <summary>
		/// Дома.
		/// </summary>
		public List<GameObject> electingBuildings;

		/// <summary>
		/// Количество людей для инфицирования.
		/// </summary>
		private List<int> countsPeopleForInfecting = new List<int>{ 15, 20, 25, 20 };

		/// <summary>
		/// Маршруты. Имеет аналоги в думе.
		/// </summary>
		private List<List<GameObject>> electingMarshruts = new List<List<GameObject>>();

		/// <summary>
		/// Окна.
		/// </summary>
		public List<GameObject> windows;

		/// <summary>
		/// Обучающий объект.
		/// </summary>
		public TutorialManager tutorial;

		/// <summary>
		/// Метка оставшихся дней.
		/// </summary>
		public Text lastDaysLabel;

		/// <summary>
		/// Последнее количество людей для инфицирования.
		/// </summary>
		public List<int> lastCountsPeopleForInfecting;

		/// <summary>
		/// Булевый признак показа вью победы/поражения.
		/// </summary>
		private bool showWinLoseView;

		/// <summary>
		/// Булевый признак готовности к работе думы.
		/// </summary>
		private bool isSetupDuma;

		/// <summary>
		/// Вызывается при старте.
		/// </summary>
		void Start()
		{
			this.lastDaysLabel.gameObject.SetActive(false);
			// A copy is taken so that counting down the remaining people never changes the
			// per-route targets that updateTexts divides against.
			this.lastCountsPeopleForInfecting = this.countsPeopleForInfecting.Select(obj => obj).ToList();

			// Each route object's children become the waypoints of one route, in child order.
			// Route i pairs with line i, text i and target i.
			foreach (var electingGameObject in electingMarshrutObjects)
			{
				List<GameObject> electingMarshrut = new List<GameObject>();
				electingMarshrut.AddRange(electingGameObject.childrenGameObjects());
				electingMarshruts.Add(electingMarshrut);
			}

			foreach (var textMeshObject in textMeshObjects)
			{
				texts.Add(textMeshObject.GetComponent<TextMesh>());

				textMeshObject.GetComponent<MeshRenderer>().sortingLayerName = this.GetComponent<SpriteRenderer>().sortingLayerName;
				textMeshObject.GetComponent<MeshRenderer>().sortingOrder = 1;
			}

			foreach (var text in texts) {
				text.text = string.Empty;
			}

			// Setup runs after routes and texts are built, so its updateTexts fills them.
			this.trySetup();
		}
		
		/// <summary>
		/// Вызывается один раз за кадр.
		/// </summary>
		void Update()
		{
			this.trySetup();

			// The day counter is hidden once the level ends, whichever side caused it.
			if (Level.CurrentLevel != null) {
				if (Level.CurrentLevel.isWin || Level.CurrentLevel.isLose) {
					this.lastDaysLabel.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Метод отображает вью победы/поражения на уровне.
		/// </summary>
		private void showLoseView()
		{
			// Guards against repeated ticks after time runs out re-triggering the lose screen.
			if (this.showWinLoseView)
			{
				return;
			}
			this.showWinLoseView = true;

			Level.CurrentLevel.isLose = true;
			LevelUIManager.currentManager.showWinOrLose(false);
		}

		/// <summary>
		/// Обрабатывает событие тика.
		/// </summary>
		private void tick()
		{
			// The level is lost when 1800 ticks pass. The label shows the remaining ticks divided
			// by 12, plus one. For example, 25 ticks left gives 25/12 + 1 = 3 days.
			if (this.countTicksForInfectingLevel - Level.CurrentLevel.countTicks <= 0)
			{
				this.lastDaysLabel.text = "0";
				this.showLoseView();
				return;
			}
			else 
			{
				this.lastDaysLabel.text = ((this.countTicksForInfectingLevel - Level.CurrentLevel.countTicks) / 12 + 1).ToString();
			}
			
			// Only after every route has delivered its quota does the building's own progress
			// start filling, at 1/700 of the bar per tick.
			if (!this.lastCountsPeopleForInfecting.Exists(obj => obj > 0))
			{
				float progressStep = 1f / this.ticksForInfecting * 100;
				if (this.progress + progressStep < 100)
				{
					this.progress += progressStep;
					this.updateHouseFilling();
				}
				else
				{
					this.progress = 100;
					this.updateHouseFilling();
				}
			}
			else if (Random.Range(0, 100) < 12)
			{
				List<int> indexesElectings = new List<int>();
				for (int index = 0; index < this.lastCountsPeopleForInfecting.Count; index++)
				{
					if (this.lastCountsPeopleForInfecting[index] > 0)
					{
						indexesElectings.Add(index);
					}
				}

				// The list here is never empty, because the Exists check above has already found a
				// route with a positive count.
				int randomIndex = Random.Range(0, indexesElectings.Count);
				int routeIndex = indexesElectings[randomIndex];

				// Only the excess of infected phones over the infected people already walking is
				// spawned, none when they outnumber the phones. The phone count is then reduced by
				// that number.
				int addInfectedMen = Mathf.Max(0, Level.CurrentLevel.infectedPhones - LevelManager.currentManager.infectedMen.Count);

				List<GameObject> marshrute = this.electingMarshruts[routeIndex];

				for (int countMen = addInfectedMen; countMen > 0; countMen--)
				{
					GameObject man = MenPooler.SharedInstance.pooledObject();
					man.transform.position = marshrute[0].transform.position;
					man.GetComponent<Man>().Type = TypeMan.infected;
					man.GetComponent<Man>().currentMarshrute = marshrute;
					man.GetComponent<Man>().addNumber = 1;
					man.GetComponent<Man>().indexPath = 0;
					man.GetComponent<Man>().marshrutes = this.electingMarshruts;
					// A lifetime of 20 seconds is set so that the man reaches the end of the route
					// before manDestroy fires.
					man.GetComponent<Man>().setup(20);
					// The handler is cleared by Man.OnEnable, so a pooled man never keeps the
					// subscription from an earlier use.
					man.GetComponent<Man>().manEndPath += this.manEndPath;
				}
				Level.CurrentLevel.infectedPhones -= addInfectedMen;
			}
		}

		/// <summary>
		/// Метод вызывается, когда человек пересёк точку конца пути.
		/// </summary>
		/// <param name="man">Человек.</param>
		private void manEndPath(Man man)
		{
			man.gameObject.SetActive(false);
			// The route is found by list reference, so currentMarshrute must be one of
			// electingMarshruts.
			int index = this.electingMarshruts.IndexOf(man.currentMarshrute);
			// Counts stop at zero, so extra arrivals on a finished route do nothing.
			if (this.lastCountsPeopleForInfecting[index] > 0)
			{
				this.lastCountsPeopleForInfecting[index]--;
			}

			// The remaining counts are stored in the level so that they survive a scene reload and
			// are restored in trySetup.
			Level.CurrentLevel.additionalObjects[this.lastCountsPeopleForInfectingKey] = this.lastCountsPeopleForInfecting;

			if (this.lastCountsPeopleForInfecting[index] == 0)
			{
				this.updateLineShowing();
			}

			this.updateTexts();
		}
		
		/// <summary>
		/// Обновляет отображение линий - iOS9.1.
		/// </summary>
		/// <param name="force">Если установить в <c>true</c> исключуает все заисимости.</param>
		private void updateLineShowing(bool force = false)
		{
			for (int index = 0; index < this.lastCountsPeopleForInfecting.Count; index++)
			{
				if (this.lastCountsPeopleForInfecting[index] == 0)
				{
					this.lines[index].GetComponent<Animator>().SetBool("isShowed", true);
				}
			}
		}

		/// <summary>
		/// Обновляет заполнение домов в зависимости от значения строки прогресса.
		/// </summary>
		private void updateHouseFilling()
		{
			float partProg = 100f / this.windows.Count;

			for (int index = 0; index < this.windows.Count; index++)
			{
				if (this.progress > index * partProg)
				{
					float alphaProgress = (this.progress - index * partProg) / partProg;
					if (alphaProgress > 1f)
					{
						alphaProgress = 1f;
					}
					byte colorValue = (byte)(alphaProgress * 255);
					this.windows[index].GetComponent<SpriteRenderer>().color = new Color32(95, 237, 255, colorValue);
				}
			}
		}

		/// <summary>
		/// Обновляет текста маршрутов по следам заражений.
		/// </summary>
		private void updateTexts()
		{
			for (int index = 0; index < this.texts.Count; index++)
			{
				this.texts[index].text = (this.countsPeopleForInfecting[index] - this.lastCountsPeopleForInfecting[index]).ToString() + "/" + this.countsPeopleForInfecting[index].ToString();
			}
		}

		/// <summary>
		/// Метод пытается выполнить настройку объекта дума.
		/// </summary>
		private void trySetup()
		{
			if (!this.isSetupDuma && LevelManager.currentManager != null && this.isSetup && LevelHouseManager.currentManager != null
			    && LevelSpecialHouseManager.currentManager != null
			    && Level.CurrentLevel.isSetup && LevelUIManager.currentManager != null)
			{
				this.isSetupDuma = true;

				LevelManager.currentManager.tickDelegate += this.tick;

				// A saved list from an earlier session replaces the fresh copy. The same list
				// object is then shared with the level.
				if (Level.CurrentLevel.additionalObjects.ContainsKey(this.lastCountsPeopleForInfectingKey)) {
					this.lastCountsPeopleForInfecting = (List<int>)Level.CurrentLevel.additionalObjects[this.lastCountsPeopleForInfectingKey];
				}

				this.updateHouseFilling();
				this.updateLineShowing(true);
				this.updateTexts();

				this.lastDaysLabel.gameObject.SetActive(true);

				// The normal date title is hidden while this level's day counter takes its place.
				LevelUIManager.currentManager.dateTitle.SetActive(false);
			}
		}
	}
}
