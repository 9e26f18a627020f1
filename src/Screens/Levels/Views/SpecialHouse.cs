using Common.Models;
using UnityEngine;

namespace Screens.Levels.Views
{
	/// <summary>
	/// Класс специального дома.
	/// </summary>
	public class SpecialHouse : MonoBehaviour
	{
		/// <summary>
		/// Булевый признак настроенности объекта - iOS9.1.
		/// </summary>
		public bool isSetup;

		/// <summary>
		/// Индекс.
		/// </summary>
		private int index;

		/// <summary>
		/// Строка прогресса.
		/// </summary>
		public float progress {
			get {
				// This reads the level model by index, so it is valid only after setup.
				return Level.CurrentLevel.specialHouses[this.index].progress;
			}
			set {
				Level.CurrentLevel.specialHouses[this.index].progress = value;

				// Progress is clamped to at most 100. Negative values are not limited.
				if (Level.CurrentLevel.specialHouses[this.index].progress > 100f)
				{
					Level.CurrentLevel.specialHouses[this.index].progress = 100f;
				}
			}
		}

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
		}

		/// <summary>
		/// Метод делает объект готовым к работе - iOS9.1.
		/// </summary>
		public void setup(int index)
		{
			this.index = index;
			this.isSetup = true;
		}
	}
}
