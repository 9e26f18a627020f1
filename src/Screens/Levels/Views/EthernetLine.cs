using HackmeGameUtils;
using UnityEngine;

namespace Screens.Levels.Views
{
	/// <summary>
	/// Класс для анимации линии началу ход.
	/// </summary>
	public class EthernetLine : MonoBehaviour
	{
		/// <summary>
		/// Объект отображения связывания дома.
		/// </summary>
		public GameObject connectHouse;

		/// <summary>
		/// Делегат закончившейся анимации линии
		/// </summary>
		public LineShowingAnimationEnd animationEnd;

		/// <summary>
		/// Индекс дома.
		/// </summary>
		private int houseIndex;

		/// <summary>
		/// Индекс линии.
		/// </summary>
		private int lineIndex;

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
		/// Сетапим объект, указывая, какой конкретно объект.
		/// </summary>
		/// <param name="houseIndex">Индекс дома.</param>
		/// <param name="lineIndex">Индекс линии</param>
		public void setup(int houseIndex, int lineIndex)
		{
			this.houseIndex = houseIndex;
			this.lineIndex = lineIndex;
		}

		/// <summary>
		/// Вызывается аниматором, когда закончилась анимация.
		/// </summary>
		/// <param name="value">Дополнительное значение.</param>
		public void endAnimation(float value)
		{
			// Called from an animation event. The indexes are passed back so that one handler can
			// serve many lines.
			if (this.animationEnd != null)
			{
				this.animationEnd(this.houseIndex, this.lineIndex);
			}
		}
	}
}
