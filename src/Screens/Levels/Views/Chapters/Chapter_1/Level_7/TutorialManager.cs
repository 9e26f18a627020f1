/*
 * Runs the level's opening tutorial from the per-frame update. Once the level exists and setup has
 * run, two localized texts are shown in turn; then the panel hides and a banner appears.
 */
using Common.Managers;
using Screens.Levels.Views.UI;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_7
{
	/// <summary>
	/// Обучающий менеджер.
	/// </summary>
	public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
	{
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

			// isShowing is set at the start of the sequence, so the welcome text starts only once,
			// not every frame while isShownLevelText is still false.
			if (!this.isShownLevelText)
			{
				if (!this.isShowing)
				{
					this.showWelcomeText();
				}
				return;
			}
		}

		/// <summary>
		/// Метод отображает текст стартового уровня.
		/// </summary>
		private void showWelcomeText()
		{
			this.isShowing = true;

			string firstInsideText = LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_7.level_inside1");

			this.showTutorialWithText(firstInsideText);

			// The second text replaces the first after a delay of 8, and the panel hides after
			// another 8, so the greeting spans two delays.
			this.doActionWithDelay(8, () =>
				{
					string secondInsideText = LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_7.level_inside2");
					this.showTutorialWithText(secondInsideText);

					this.doActionWithDelay(8, () =>
						{
							this.hideTutorialObject();

							this.didShowWelcomeLevelText();
							AdManager.SharedManager.showBanner();
						});
				});
		}
	}
}
