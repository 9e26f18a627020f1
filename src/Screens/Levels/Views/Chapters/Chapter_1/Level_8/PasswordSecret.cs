using System.Collections.Generic;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using Screens.Levels.Views.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_8
{
	/// <summary>
	/// Секрет с паролем.
	/// </summary>
	public class PasswordSecret : Secret
	{
		/// <summary>
		/// Окна.
		/// </summary>
		public List<GameObject> windows;

		/// <summary>
		/// Объект думы.
		/// </summary>
		public Duma duma;
		
		/// <summary>
		/// Объект клавиатуры.
		/// </summary>
		public GameObject passwordKeyboard;

		/// <summary>
		/// Вызывается при старте.
		/// </summary>
		void Start()
		{
			this.passwordKeyboard.GetComponent<PasswordKeyboard>().unlock += this.unlock;
			// Tap handling goes through the shared touch manager, so OnDestroy must unsubscribe to
			// avoid calls on a destroyed object.
			TouchesManager.SharedManager.tapDelegate += this.checkObjectTap;
		}

		/// <summary>
		/// Метод, когда объект уничтожен, вызывается для очистки объекта от ненужных ссылок.
		/// </summary>
		void OnDestroy()
		{
			TouchesManager.SharedManager.tapDelegate -= this.checkObjectTap;
		}

		/// <summary>
		/// Вызывается, когда удачно введён пароль.
		/// </summary>
		private void unlock()
		{
			this.didOpen();
			this.passwordKeyboard.SetActive(false);
		}

		/// <summary>
		/// Проверяет тап по секрету.
		/// </summary>
		/// <param name="pos">Положение.</param>
		private void checkObjectTap(Vector3 pos)
		{
			if (!this.isSetuped || Level.CurrentLevel == null || this.isOpened)
			{
				return;
			}

			// Taps over UI buttons, during pause, or from another active scene are ignored.
			if (Utils.isPointerOverUIButton() || LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause || SceneManager.GetActiveScene() != this.gameObject.scene)
			{
				return;
			}

			GameObject obj = TouchesManager.SharedManager.objectInPosition(pos);
			
			if (obj == this.gameObject)
			{
				// The keyboard opens only after every Duma route has reached its quota.
				if (!duma.lastCountsPeopleForInfecting.Exists((count) => count > 0))
				{
					this.passwordKeyboard.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Вызывается при удачном открытии секрета.
		/// </summary>
		override protected void didOpen()
		{
			base.didOpen();

			this.updateHouseFilling();
		}

		/// <summary>
		/// Делает объект готовым к работе.
		/// </summary>
		public override void setup(int index)
		{
			base.setup(index);

			// On reload an opened secret is shown already infected, with no replayed animation.
			if (this.isOpened) {
				this.updateHouseFilling(true);
			}
		}

		/// <summary>
		/// Обновляет заполнение дома.
		/// </summary>
		private void updateHouseFilling(bool force = false)
		{
			for (int i = 0; i < this.windows.Count; i++)
			{
				GameObject window = this.windows[i];

				// Windows already flagged as infected are skipped, so the animation is never
				// restarted.
				if (!window.GetComponent<Animator>().GetBool("isInfected"))
				{
					window.GetComponent<Animator>().SetBool("isInfected", true);

					if (force) {
						// Jumps to the end of the infected state, normalized time 1, on layer 0.
						window.GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1);
					}
				}
			}
		}
	}
}
