using System.Collections.Generic;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_7
{
	/// <summary>
	/// Служба безопасности.
	/// </summary>
	public class SecurityDepartment : SpecialHouse
	{
		/// <summary>
		/// Окна.
		/// </summary>
		public List<GameObject> windows;

		/// <summary>
		/// Булевый признак готовности дома к использованию - iOS9.1.
		/// </summary>
		private bool isSetupPentagon;

		//Доля заражённых окон, при которой дом считается инфицированным.
		private double rangePartForInfecting = 0.7;

		/// <summary>
		/// Кол-во тиков для инфицирования.
		/// </summary>
		private float ticksForInfecting = 1500f;

		/// <summary>
		/// Линии подключения.
		/// </summary>
		private List<GameObject> lines = new List<GameObject>();

		/// <summary>
		/// Вызывается при старте.
		/// </summary>
		private void Start()
		{
			this.trySetup();
		}
		
		/// <summary>
		/// Вызывается один раз за кадр.
		/// </summary>
		void Update()
		{
			this.trySetup();
		}

		/// <summary>
		/// Обновляет заполнение домов в зависимости от значения строки прогресса.
		/// </summary>
		private void updateHouseFilling()
		{
			// Each window covers an equal share of the 0–100 progress. With 4 windows each covers
			// 25, so progress 60 gives windows 0 and 1 full alpha and window 2 alpha (60-50)/25 =
			// 0.4, which is byte 102.
			float partProg = 100f / this.windows.Count;

			for (int index = 0; index < this.windows.Count; index++)
			{
				if (this.progress > index * partProg)
				{
					float alphaProgress = (this.progress - index * partProg) / partProg;
					// Clamped so that earlier windows, whose share is already passed, stay fully
					// opaque instead of overflowing the byte cast.
					if (alphaProgress > 1f)
					{
						alphaProgress = 1f;
					}
					// Windows whose share has not started are left untouched, so filling only ever
					// adds colour while progress rises.
					byte colorValue = (byte)(alphaProgress * 255);
					this.windows[index].GetComponent<SpriteRenderer>().color = new Color32(95, 237, 255, colorValue);
				}
			}
		}

		/// <summary>
		/// Обрабатывает событие тика.
		/// </summary>
		private void tick()
		{
			// Runs on every level tick once trySetup has subscribed it. A house counts when more
			// than 70% of its windows are infected.
			int countOfInfectedHouses = 0;

			for (int i = 0; i < Level.CurrentLevel.houses.Count; i++)
			{
				House house = Level.CurrentLevel.houses[i];
				double infectedPart = house.partInfectedWindows();
				if (infectedPart > rangePartForInfecting)
				{
					countOfInfectedHouses++;
				}

				// Lines hold an entry per house, null for a house without a "PentagonConnect"
				// child.
				if (this.lines[i] != null)
				{
					this.lines[i].GetComponent<Animator>().SetBool("isShowed", infectedPart > rangePartForInfecting);
				}
			}

			// Progress may only grow up to the infected houses' share of the target. With 1500
			// ticks and 10 houses, 3 infected houses allow 450 ticks' worth, which is 30%.
			float partForInfectingHouses = this.ticksForInfecting / Level.CurrentLevel.houses.Count;

			if ((this.progress / 100 * this.ticksForInfecting) < (partForInfectingHouses * countOfInfectedHouses))
			{
				// One tick adds 1/1500 of the bar, about 0.067 percent, so a full bar takes at
				// least 1500 ticks.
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
		}

		/// <summary>
		/// Метод пытается выполнить настройку объекта дома - iOS9.1.
		/// </summary>
		private void trySetup()
		{
			// Retried every frame until all managers and the level exist. The flag makes the tick
			// subscription happen once only.
			if (!this.isSetupPentagon && LevelManager.currentManager != null && this.isSetup && LevelHouseManager.currentManager != null
			    && LevelSpecialHouseManager.currentManager != null
			    && Level.CurrentLevel.isSetup)
			{
				this.isSetupPentagon = true;

				LevelManager.currentManager.tickDelegate += this.tick;

				for (int i = 0; i < Level.CurrentLevel.houses.Count; i++)
				{
					GameObject house = LevelHouseManager.currentManager.Houses[i];
					// Houses are read by index from the house manager, so it must list at least as
					// many objects as the level's house count.
					GameObject connectPentagon = house.childrenGameObjects().Find(obj => obj.name == "PentagonConnect");
					lines.Add(connectPentagon);
				}

				this.updateHouseFilling();
			}
		}
	}
}
