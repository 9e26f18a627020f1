/*
 * Drives the level's tutorial texts from the per-frame update. After the level exists and setup
 * has run, a two-part welcome plays first. Only once it is marked shown can a win or lose message
 * appear, which hides after a delay.
 */
using Common.Managers;
using HackmeGameUtils;
using Screens.Levels.Views.UI;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_8
{
	/// <summary>
	/// Обучающий менеджер.
	/// </summary>
	public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
	{
		/// <summary>
		/// Булевый признак того, что показался текст о победе/поражении.
		/// </summary>
		private bool isShownLoseWinText;

		/// <summary>
		/// Аниматор текста.
		/// </summary>
		public Animator textAnimator;

		/// <summary>
		/// Вызывается при старте.
		/// </summary>
		void Start()
		{

		}
		
		/// <summary>
		/// Вызывается один раз за кадр.
		/// </summary>
		void Update()
		{
			if (Common.Models.Level.CurrentLevel == null) {
				return;
			}
			
			if (!this.isSetuped)
			{
				this.setup();
			}

			if (!this.isShownLevelText)
			{
				if (!this.isShowing)
				{
					this.showWelcomeText();
				}
				// This early return keeps the win/lose check from running until the welcome has
				// finished.
				return;
			}

			if (Common.Models.Level.CurrentLevel.isWin || Common.Models.Level.CurrentLevel.isLose)
			{
				this.showWinLoseText();
			}
		}

		/// <summary>
		/// Метод отображает текст победы/поражения.
		/// </summary>
		private void showWinLoseText()
		{
			// Update calls this every frame once the level is won or lost, so the flag limits the
			// message to one showing.
			if (this.isShownLoseWinText)
			{
				return;
			}
			this.isShownLoseWinText = true;
			
			// The win key is the default and isLose overrides it, so a level flagged both won and
			// lost shows the lose text.
			string text = "chapter_1.level_8.win";
			if (Common.Models.Level.CurrentLevel.isLose)
			{
				text = "chapter_1.level_8.lose";
			}

			this.showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey(text));

			// Unlike the welcome sequence, this delay is started directly as a coroutine on this
			// component.
			StartCoroutine(Utils.asyncActionWithDelay(8, () =>
				{
					this.hideTutorialObject();
				}));
		}

		/// <summary>
		/// Метод отображает текст стартового уровня.
		/// </summary>
		private void showWelcomeText()
		{
			this.isShowing = true;

			string firstInsideText = LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_8.level_inside1");

			this.showTutorialWithText(firstInsideText);

			this.doActionWithDelay(8, () =>
				{
					string secondInsideText = LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_8.level_inside2");
					this.showTutorialWithText(secondInsideText);
					// The text blinks only during the second welcome text and stops before the
					// panel hides.
					this.textAnimator.SetBool("isBlinking", true);

					this.doActionWithDelay(8, () =>
						{
							this.hideTutorialObject();

							this.textAnimator.SetBool("isBlinking", false);
							this.didShowWelcomeLevelText();
							AdManager.SharedManager.showBanner();
						});
				});
		}
	}
}
