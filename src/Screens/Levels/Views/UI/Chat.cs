using System.Collections.Generic;
using System;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.Levels.Views.UI
{
	/// <summary>
	/// Класс основных сообщений.
	/// </summary>
	[Serializable]
	public class ChatMainData {
		public string[] justTalk;
		public string[] usernames;
		public string[] startInfecting;
		public string[] spam1;
		public string[] spam2;
		public string[] spam3;
		public string[] thief1;
		public string[] thief2;
		public string[] thief3;
		public string[] control1;
		public string[] control2;
		public string[] control3;
	}
	
	/// <summary>
	/// Класс специальных сообщений.
	/// </summary>	
	[Serializable]
	public class ChatSpecialData {
		public string[] special;
		public string[] achivements;
	}

	/// <summary>
	/// Чат.
	/// </summary>
	public class Chat : MonoBehaviour
	{
		/// <summary>
		/// Скролл для прокрутки.
		/// </summary>
		public GameObject scrollRect;

		/// <summary>
		/// Основные сообщения.
		/// </summary>
		private ChatMainData mainData;

		/// <summary>
		/// Специальные сообщения.
		/// </summary>
		private ChatSpecialData specialData;

		/// <summary>
		/// Булевый признак загрузки сообщений.
		/// </summary>
		private bool isInit;

		/// <summary>
		/// Компонент скролла.
		/// </summary>
		private ScrollRect scrollComp;

		/// <summary>
		/// Компонент текста.
		/// </summary>
		private Text textComp;

		/// <summary>
		/// Токен того, что нужно обновить скролл.
		/// </summary>
		private bool forceUpdateScroll;

		/// <summary>
		/// Индикатор отсутствия прочитанных сообщений.
		/// </summary>
		public Image notReadImage;

		/// <summary>
		/// Аниматор чата.
		/// </summary>
		public Animator chatAnimator;
		
		/// <summary>
		/// Вызывается при старте.
		/// </summary>
		void Start()
		{
			scrollComp = scrollRect.GetComponent<ScrollRect>();
			textComp = GetComponent<Text> ();
		}

		public void changeScroll() {
		}

		
		/// <summary>
		/// Вызывается один раз за кадр.
		/// </summary>
		void Update()
		{
			// The scroll is moved one frame after the text changes, so that the layout has been
			// rebuilt first.
			if (forceUpdateScroll) {
				scrollComp.verticalNormalizedPosition = 0.05f;
				forceUpdateScroll = false;
			}
		}

		/// <summary>
		/// Показывает специальное сообщение.
		/// </summary>
		public void showSpecialMessage() {
		}

		/// <summary>
		/// Показывает новое сообщение.
		/// </summary>
		public void showNewMessage() {
			if (!isInit) {
				return;
			}

			int rndIndex = UnityEngine.Random.Range(0, mainData.usernames.Length);
			string login = mainData.usernames[rndIndex];
			// Special messages appear only when level data exists. Rolls of 81 to 99 give about a
			// 19% chance.
			int messageType = 100;

			if (specialData != null) {
				messageType = 80;
			}

			rndIndex = UnityEngine.Random.Range(0, 100);
			bool isSpecial = rndIndex > messageType;

			if (isSpecial) {
				showAchivementMessage(login);
			} else {
				showSimpleMessage(login);
			}

			// Only the last 1000 characters are kept, cut back to the next opening colour tag so
			// that no tag is left half open.
			if (textComp.text.Length > 1000) {
				string line = textComp.text.Substring(textComp.text.Length - 1000);
				textComp.text = this.clearStringFromInvalidTags(line);
			}

			forceUpdateScroll = true;
			this.notReadImage.enabled = !chatAnimator.GetBool("isShowingChat");
		}

		/// <summary>
		/// Инициализирует сообщения.
		/// </summary>
		public void initDataMessages(string chapterId, string levelId) {
			TextAsset textAsset = Resources.Load<TextAsset>("Localization/Chat/" + LocalizationManager.SharedManager.selectedLanguage + "/" + "main");
			mainData = JsonUtility.FromJson<ChatMainData>(textAsset.text);

			// Level-specific data is optional. Without it, only the main messages are used.
			textAsset = Resources.Load<TextAsset>("Localization/Chat/" + LocalizationManager.SharedManager.selectedLanguage + "/" + chapterId + "/" + levelId);

			if (textAsset != null)
			{
				specialData = JsonUtility.FromJson<ChatSpecialData>(textAsset.text);
			}
			this.isInit = true;
		}

		/// <summary>
		/// Очищает строку от неправильных тагов.
		/// </summary>
		/// <returns>Правильная строка.</returns>
		/// <param name="str">Str.</param>
		private string clearStringFromInvalidTags(string str) {
			int index = str.IndexOf("<color");
			return str.Substring(index);
		}

		/// <summary>
		/// Отображает стандартное сообщение.
		/// </summary>
		private void showSimpleMessage(string login) {
			string[] possibleMessages = this.availableMessages();

			int messageIndex = UnityEngine.Random.Range(0, possibleMessages.Length);
			string message = possibleMessages[messageIndex];

			// The virus name is inserted only into messages that hold a {0} placeholder.
			if (message.Contains("{0}")) {
				message = string.Format(message, Level.CurrentLevel.virus.name);
			}

			Text text = GetComponent<Text> ();
			string oldString = text.text;
			text.text = oldString + "<color=#53DDEFFF>" + login + ":</color> " + message + "\n";
		}

		/// <summary>
		/// Доступные сообщения.
		/// </summary>
		/// <returns>Список сообщений.</returns>
		private string[] availableMessages() {
			List<string> messages = new List<string>();

			messages.AddRange(this.mainData.justTalk);

			// Infection messages start once any window or phone is infected.
			if (Level.CurrentLevel.infectedWindows > 0 || Level.CurrentLevel.infectedPhones > 0)
			{
				messages.AddRange(this.mainData.startInfecting);
			}

			List<string[]> arrayMessages = new List<string[]>{ this.mainData.control1, this.mainData.control2, this.mainData.control3 };
			// Each upgrade level unlocks its own set and keeps the earlier ones, so level 2 adds
			// control1 and control2. Levels above 3 would exceed the three sets.
			for (int level = 1; level <= Level.CurrentLevel.virus.profit.control.currentLevel; level++) {
				messages.AddRange(arrayMessages[level - 1]);
			}

			arrayMessages = new List<string[]>{ this.mainData.spam1, this.mainData.spam2, this.mainData.spam3 };
			for (int level = 1; level <= Level.CurrentLevel.virus.profit.spam.currentLevel; level++) {
				messages.AddRange(arrayMessages[level - 1]);
			}

			arrayMessages = new List<string[]>{ this.mainData.thief1, this.mainData.thief2, this.mainData.thief3 };
			for (int level = 1; level <= Level.CurrentLevel.virus.profit.theft.currentLevel; level++) {
				messages.AddRange(arrayMessages[level - 1]);
			}

			return messages.ToArray();
		}

		/// <summary>
		/// Показывает сообщение, связанное с достижениями.
		/// </summary>
		/// <param name="login">Имя пользователя.</param>
		private void showAchivementMessage(string login) {
			int messageIndex = UnityEngine.Random.Range(0, specialData.achivements.Length);
			Text text = GetComponent<Text> ();
			string oldString = text.text;
			text.text = oldString + "<color=#53DDEFFF>" + login + ":</color> " + this.specialData.achivements[messageIndex] + "\n";
		}
	}
}
