/*
 * Loads, creates and saves the player's progress as two binary files in
 * Application.persistentDataPath: one for the User and one for its lastLevelData. The lazily
 * created singleton loads in its constructor. With no readable user file, it creates a user with
 * the first level of the first configured chapter open and saves it at once. Every construction
 * then opens fixed endless levels, gives a user without modification data one holding skin id 0,
 * and refreshes the player skin sprite. saveCurrentUser writes the user file, then writes or
 * deletes the level file depending on whether lastLevelData is set.
 */
using System;
using System.IO;
using Common.Models;
using Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Runtime.Serialization.Formatters.Binary;


namespace Common.Managers {
	public class UserManager {
		private const string pathToUserFile = "/user.hack";
		private const string pathToLevelFile = "/level.hack";

		public User currentUser;
		public static bool isZeroUserMoney = false;
		public static bool isSignedUp = false;
		public PassedLevelData lastPassedLevelData;


		private static UserManager sharedManager;

		public static UserManager SharedManager {
			get {
				if (sharedManager == null) {
					sharedManager = new UserManager();
				}

				return sharedManager;
			}
		}

		public UserManager() {
			var loadedUser = loadUser();
			if (loadedUser == null) {
				currentUser = new User();
				currentUser.addOpenLevel(new OpenLevelData(Config.ChapterConfig.SharedConfig.chapters[0].id, Config.ChapterConfig.SharedConfig.chapters[0].levels[0].id));
				saveCurrentUser();
			} else {
				currentUser = loadedUser;
			}

			// This runs for loaded users as well as new ones, and saves again afterwards.
			addOpenedLevels();

			if (currentUser.modification == null) {
				addUserModification();
			}
			
			currentUser.modification.thirdMinigame.skinPlayer.updateSprite();
		}

		private void addUserModification() {
			currentUser.modification = new Common.Models.UserModification();
			
			currentUser.modification.thirdMinigame.skinPlayer.addSkinId(0);
		}

		private void addOpenedLevels() {
			currentUser.addOpenLevel(new OpenLevelData("endless", "endless_1"));
			currentUser.addOpenLevel(new OpenLevelData("endless", "endless_5"));

			// Only users who already have chapter_1/level_1 open also get level_01 and level_02.
			var hasFirstLevel =
				currentUser.openLevels.Find(obj => obj.chapterId == "chapter_1" && obj.levelId == "level_1") != null;

			if (hasFirstLevel) {
				currentUser.addOpenLevel(new OpenLevelData("chapter_1", "level_01"));
				currentUser.addOpenLevel(new OpenLevelData("chapter_1", "level_02"));
			}
			
			saveCurrentUser();
		}

		public void saveCurrentUser() {
			var formatter = new BinaryFormatter();
			// File.Create overwrites any earlier user file.
			var file = File.Create(Application.persistentDataPath + pathToUserFile);

			formatter.Serialize(file, currentUser);
			file.Close();

			// When lastLevelData is null the level file is deleted, so an old level is not
			// attached to the user on the next load.
			if (currentUser.lastLevelData != null) {
				file = File.Create(Application.persistentDataPath + pathToLevelFile);
				formatter.Serialize(file, currentUser.lastLevelData);
				file.Close();
			} else {
				File.Delete(Application.persistentDataPath + pathToLevelFile);
			}
		}

		private User loadUser() {
			User user = null;

			if (File.Exists(Application.persistentDataPath + pathToUserFile)) {
				var formatter = new BinaryFormatter();
				var file = File.Open(Application.persistentDataPath + pathToUserFile, FileMode.Open);
				// If deserialization throws, the error is logged and user stays null, so the
				// constructor builds a new user.
				try {
					user = (User) formatter.Deserialize(file);
				} catch (Exception e) {
					Debug.Log("user serialization bug " + e);
				}

				file.Close();
				// An unreadable user file is kept aside, since a new user is saved over it.
				if (user == null) {
					File.Copy(Application.persistentDataPath + pathToUserFile, Application.persistentDataPath + pathToUserFile + ".bak", true);
				}
			}

			// The level file is read only when a user was loaded.
			if (File.Exists(Application.persistentDataPath + pathToLevelFile) && user != null) {
				var formatter = new BinaryFormatter();
				var file = File.Open(Application.persistentDataPath + pathToLevelFile, FileMode.Open);
				Level level = null;
				try {
					level = (Level) formatter.Deserialize(file);
				} catch {
					Debug.Log("level serialization bug");
					file.Close();
					File.Delete(Application.persistentDataPath + pathToLevelFile);
				}

				file.Close();
				user.lastLevelData = level;
			}


			return user;
		}


		private void addTestedData() {
			currentUser.addOpenLevel(new OpenLevelData(Config.ChapterConfig.SharedConfig.chapters[0].id, Config.ChapterConfig.SharedConfig.chapters[0].levels[1].id));
			currentUser.addPassedLevel(new PassedLevelData(Config.ChapterConfig.SharedConfig.chapters[0].id, Config.ChapterConfig.SharedConfig.chapters[0].levels[1].id));
			currentUser.addOpenLevel(new OpenLevelData(Config.ChapterConfig.SharedConfig.chapters[0].id, Config.ChapterConfig.SharedConfig.chapters[0].levels[2].id));
		}
		
		private void addTestedPassed4Level() {
			currentUser.addOpenLevel(new OpenLevelData("chapter_1", "level_4"));
			currentUser.addPassedLevel(new PassedLevelData("chapter_1", "level_4"));
			currentUser.addOpenLevel(new OpenLevelData("chapter_1", "level_3"));
			currentUser.addPassedLevel(new PassedLevelData("chapter_1", "level_3"));
		}
		
		private void addTestedMoney() {
			currentUser.countBitcoins = 10000;
		}
	}
}
