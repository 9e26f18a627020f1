using System.Collections.Generic;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using UnityEngine;

namespace Screens.Levels.Views
{
	/// <summary>
	/// Класс человека.
	/// </summary>
	public class Man : MonoBehaviour
	{
		/// <summary>
		/// Делегат для удаления объекта.
		/// </summary>
		public ManDestroy manDestroy;

		/// <summary>
		/// Делегат для удаления объекта, в случае достижения конечного объекта пути.
		/// </summary>
		public ManDestroy manEndPath;

		/// <summary>
		/// Текущие координаты конца.
		/// </summary>
		private Vector3 currentEndPos;

		/// <summary>
		/// Делегат, когда закончилась анимация человека.
		/// </summary>
		public ManEndAnimation manEndAnimation;

		/// <summary>
		/// Время, которое осталось объекту до уничтожения по завершению пути.
		/// </summary>
		protected float ttl;

		/// <summary>
		/// Скорость движения.
		/// </summary>
		private float moveSpeed = 0.5F;

		/// <summary>
		/// Метод, возвращающий булевый признак - активен ли сейчас объект.
		/// </summary>
		public bool isActiveVirus
		{
			// Virus men are hidden by disabling the renderer, so this also reports whether a virus
			// is in its visible phase.
			get {
				return this.gameObject.GetComponent<SpriteRenderer>().enabled;
			}
		}

		/// <summary>
		/// Маршруты.
		/// </summary>
		public List<List<GameObject>> marshrutes;

		/// <summary>
		/// Текущий массив объектов, по которому человек будет перемещаться.
		/// </summary>
		public List<GameObject> currentMarshrute;

		/// <summary>
		/// Индекс в пути.
		/// </summary>
		public int indexPath;

		/// <summary>
		/// Значение для добавления к <c>indexPath</c>.
		/// </summary>
		public int addNumber;

		/// <summary>
		/// Радиус движения человека.
		/// </summary>
		private float radius = 0.17f;

		/// <summary>
		/// Если установить в <c>true</c>, то прекращается работа человека.
		/// </summary>
		public bool isPaused;

		/// <summary>
		/// Булевый признак готовности объекта.
		/// </summary>
		private bool isSetuped;

		/// <summary>
		/// Тип вируса объекта.
		/// </summary>
		private TypeMan type;

		/// <summary>
		/// Коллайдер объекта.
		/// </summary>
		private CircleCollider2D currentCollider;
		
		/// <summary>
		/// Свойство для установки типа объекта и выполнения определённых действий.
		/// </summary>
		public TypeMan Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;

				// The animator is re-enabled each time because pooled men may come back from the
				// empty or virus type with it off.
				this.GetComponent<Animator>().enabled = true;

				if (this.currentCollider == null)
				{
					this.currentCollider = this.GetComponent<CircleCollider2D>();
				}
				// The radius is reset to the base 0.2 first. Processing and healing men widen it
				// to 1.6.
				this.currentCollider.radius = 0.2f;

				if (type == TypeMan.processingInfecting)
				{
					this.GetComponent<Animator>().SetBool("isProcessing", true);
					this.currentCollider.radius = 1.6f;
				}
				else if (type == TypeMan.empty)
				{
					this.GetComponent<Animator>().enabled = false;
				}
				else if (type == TypeMan.healthing)
				{
					this.GetComponent<Animator>().SetBool("isHealthing", true);
					this.currentCollider.radius = 1.6f;

					// Healing men get a fixed 8-second lifetime.
					this.ttl = 8f;
				}

				if (type == TypeMan.virus)
				{
					this.GetComponent<SpriteRenderer>().color = Colors.ManOrangeVirus;
					this.GetComponent<Animator>().enabled = false;
				}
				else if (type == TypeMan.healthing)
				{
					this.GetComponent<SpriteRenderer>().color = Colors.ManRedHealth;
				}
				else 
				{
					this.GetComponent<SpriteRenderer>().color = Colors.ManBlueInfected;
				}
			}
		}
		
		/// <summary>
		/// Вызывается при создании объекта.
		/// </summary>
		void Awake()
		{
			// Set when the pool creates the man, so the lifetime that Type and setup give him
			// later in the frame he is handed out is kept.
			this.ttl = UnityEngine.Random.Range(8f, 10f);
			currentCollider = this.GetComponent<CircleCollider2D>();
		}

		/// <summary>
		/// Метод вызывается, когда объект доступен.
		/// </summary>
		void OnEnable()
		{
			// Clears any end-of-path handler left from an earlier use of this pooled object.
			manEndPath = null;
		}
		
		/// <summary>
		/// Делает объект готовым к использованию.
		/// </summary>
		public virtual void setup(float manualTtl = -1)
		{
			this.isSetuped = true;
			this.updateEndedCoordinates();

			// Any positive value overrides the default lifetime. The default -1 picks a random or
			// virus-phase lifetime instead.
			if (manualTtl > 0)
			{
				this.ttl = manualTtl;
			}
			else
			{
				this.reloadTTl();
			}
		}

		/// <summary>
		/// Обновляет координаты конца объекта
		/// </summary>
		virtual protected void updateEndedCoordinates()
		{
			// Turns around at either end so that the man walks back and forth. For example, on 3
			// points the index runs 0,1,2,1,0,1 and so on.
			if (this.indexPath == 0 && this.addNumber == -1)
			{
				this.addNumber = 1;
			}

			if (this.indexPath == this.currentMarshrute.Count - 1 && this.addNumber == 1)
			{
				this.addNumber = -1;
			}

			indexPath += addNumber;

			// The target is jittered up to 0.17 units in x and y so that men on one route do not
			// overlap.
			this.currentEndPos = this.currentMarshrute[this.indexPath].transform.position + new Vector3(UnityEngine.Random.Range(-this.radius, this.radius), UnityEngine.Random.Range(-this.radius, this.radius), 0);
		}

		/// <summary>
		/// Обновляет время жизни теней вируса.
		/// </summary>
		private void reloadTTl()
		{
			if (this.type != TypeMan.virus)
			{
				this.ttl = UnityEngine.Random.Range(4f, 6f);
			}
			else
			{
				// Virus men alternate between a hidden phase and a visible phase. Each visible
				// phase starts at a random point and direction on a random route.
				if (this.isActiveVirus && Level.CurrentLevel.timeInactiveVirusPhone > 0)
				{
					this.ttl = Level.CurrentLevel.timeInactiveVirusPhone;
					this.gameObject.GetComponent<SpriteRenderer>().enabled = false;
				}
				else
				{
					this.ttl = Level.CurrentLevel.timeActiveVirusPhone;

					int index = UnityEngine.Random.Range(0, this.marshrutes.Count);
					this.currentMarshrute = this.marshrutes[index];
					this.addNumber = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
					this.indexPath = UnityEngine.Random.Range(0, this.currentMarshrute.Count);

					this.transform.position = this.currentMarshrute[indexPath].transform.position;

					updateEndedCoordinates();
					this.gameObject.GetComponent<SpriteRenderer>().enabled = true;
				}
			}
		}
		
		/// <summary>
		/// Вызывается один раз за кадр.
		/// </summary>
		void Update()
		{
			if (this.isPaused || gameObject.activeInHierarchy == false)
			{
				return;
			}

			this.ttl -= Time.deltaTime;

			// When the lifetime runs out, virus men cycle phase and all others are handed to
			// manDestroy.
			if (this.ttl <= 0)
			{
				if (this.type == TypeMan.virus)
				{
					this.reloadTTl();
				}
				else
				{
					this.manDestroy(this);	
				}
			}

			if (!this.isSetuped)
			{
				return;
			}

			this.transform.position = Vector3.MoveTowards(this.transform.position, this.currentEndPos, this.moveSpeed * Time.deltaTime);

			// An exact match is reached because MoveTowards lands on the target once it is within
			// one step.
			if (this.transform.position == this.currentEndPos)
			{
				// Only the last waypoint counts, and only while walking forward, since index 0 on
				// the way back does not trigger it.
				if (this.indexPath == this.currentMarshrute.Count - 1 && this.manEndPath != null)
				{
					this.manEndPath(this);
				}
				this.updateEndedCoordinates();
			}
		}
		
		/// <summary>
		/// Анимирует объект Bluetooth заражение.
		/// </summary>
		public void bluetoothInfecting()
		{
			this.GetComponent<Animator>().SetBool("isBluetooth", true);
		}

		/// <summary>
		/// Анимирует объект сетевого заражения.
		/// </summary>
		public void networkInfecting()
		{
			this.GetComponent<Animator>().SetBool("isNetwork", true);
		}

		/// <summary>
		/// Вызывается, когда анимация лечения завершена.
		/// </summary>
		void endHealthingAnimation()
		{
			this.manDestroy(this);
		}

		/// <summary>
		/// Вызывается, когда анимация объекта завершена.
		/// </summary>
		void endAnimation()
		{
			this.manEndAnimation(this);
		}
	}
}
