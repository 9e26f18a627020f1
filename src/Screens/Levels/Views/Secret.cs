using Common.Models;
using Screens.Levels.Managers;
using UnityEngine;

namespace Screens.Levels.Views
{
	/// <summary>
	/// Класс секрета на уровне.
	/// </summary>
	public class Secret : MonoBehaviour
	{
		/// <summary>
		/// Индекс секрета.
		/// </summary>
		protected int index;

		/// <summary>
		/// Булевый признак открытия секрета.
		/// </summary>
		protected bool isOpened {
			// The state lives in the level model, so setup must have assigned a valid index before
			// this is read.
			get {
				return Level.CurrentLevel.secrets[this.index].isOpened;
			}
			set {
				Level.CurrentLevel.secrets[this.index].isOpened = value;
			}
		}

		/// <summary>
		/// Булевый признак того, что объект готов к работе.
		/// </summary>
		protected bool isSetuped;
		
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
		/// Метод делает объект готовым к работе.
		/// </summary>
		public virtual void setup(int index)
		{
			this.index = index;
			this.isSetuped = true;
		}

		/// <summary>
		/// Метод вызывается, когда объект был открыт.
		/// </summary>
		virtual protected void didOpen()
		{
			// The model is updated before the manager is notified.
			this.isOpened = true;
			LevelSecretsManager.currentManager.didOpenSecret(this.index);
		}
	}
}
