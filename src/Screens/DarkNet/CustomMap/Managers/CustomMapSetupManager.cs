/*
 * Builds a custom map scene from an ArchiveLevel and starts it. setupArchive first creates the
 * route, house, boss and ethernet line objects from the archive. It then hands the level manager a
 * deep copy of the archive's level, marked as custom. The static currentManager gives the UI and
 * the views their archive. restartLevel reloads the scene, passes the archive and play flags to
 * the new scene's manager, and destroys itself without clearing currentManager.
 */
using Screens.Levels.Managers;
using Screens.Levels.Models;
using UnityEngine;
using Common.Managers.Net;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;

using Screens.DarkNet.MapCreator.Models;
using HackmeGameUtils;
using Screens.DarkNet.MapCreator.Models.Bosses;
using Screens.DarkNet.CustomMap.Views;
using UnityEngine.SceneManagement;
using Common.Models;
using System.Linq;
using System.Collections.Generic;

namespace Screens.DarkNet.CustomMap.Managers 
{
    public class CustomMapSetupManager : MonoBehaviour 
	{
        public LevelManager levelManager;
		public CustomLevelUIManager levelUIManger;
		public GameObject background;
        public GameObject housesContainer;
        public GameObject bossesContainer;
        public GameObject publishingWinView, publishingLoseView;
        /// <summary>
        /// Set in Start and cleared in OnDestroy, unless a restart has handed over to a new
        /// instance.
        /// </summary>
        public static CustomMapSetupManager currentManager;
        public ArchiveLevel currentArchive;
        bool isPublishing = false, isTesting = false;

        /// <summary>
        /// Set by restartLevel just before it destroys this object, so OnDestroy leaves
        /// currentManager to the manager in the reloaded scene.
        /// </summary>
        bool notZeroCurrentManager = false;

        void Start() 
		{
            currentManager = this;
        }

        void OnDestroy() 
		{
            if (!notZeroCurrentManager) 
			{
                currentManager = null;
            }
        }

        public void restartLevel() 
		{
            // Keeps this object alive through the scene load, so the callback below can still run
            // and pass on currentArchive and the flags.
            DontDestroyOnLoad(gameObject);
            // oldLevel holds the scene name to reload, since CurrentLevel is cleared before the
            // load.
            Common.Models.Level oldLevel = Common.Models.Level.CurrentLevel;
            Common.Models.Level.CurrentLevel = null;
            string prevSceneName = levelManager.prevSceneName;
            StartCoroutine(Utils.loadScene(oldLevel.nameScene, false, () => 
			{
                Scene scene = SceneManager.GetSceneByName(oldLevel.nameScene);
                // First throws if no root object of the loaded scene has a CustomMapSetupManager;
                // the LevelManager lookup below behaves the same way.
                CustomMapSetupManager newSetupManager = System.Linq.Enumerable.First<GameObject>(scene.GetRootGameObjects(), (obj) => 
				{
                    return obj.GetComponent<CustomMapSetupManager>() != null;
                }).GetComponent<CustomMapSetupManager>();

                newSetupManager.setupArchive(currentArchive, isPublishing, isTesting);

                LevelManager levelManager = System.Linq.Enumerable.First<GameObject>(scene.GetRootGameObjects(), (obj) => 
				{
                    return obj.GetComponent<LevelManager>() != null;
                }).GetComponent<LevelManager>();

                // Carries the scene to return to over into the new level manager.
                levelManager.prevSceneName = prevSceneName;
                notZeroCurrentManager = true;

                Destroy(gameObject);
            }));
        }

        public void setupArchive(ArchiveLevel archive, bool isPublishing = false, bool isTesting = false) 
		{
			fillData(archive);
            currentArchive = archive;
			this.isPublishing = isPublishing;
			this.isTesting = isTesting;
			// Serializing the archive's level and reading it back yields a separate copy, so the
			// custom fields set below leave archive.data.level unchanged.
			IFormatter formatter = new BinaryFormatter();
			Stream stream = new MemoryStream();
			levelUIManger.isTesting = isTesting;
			levelUIManger.isPublishing = isPublishing;
			// Publishing and testing runs swap in their own win and lose views before the level
			// starts.
			if (isPublishing || isTesting) 
			{
				levelUIManger.winView = publishingWinView;
				levelUIManger.loseView = publishingLoseView;
			}
			using (stream) 
			{
				formatter.Serialize(stream, archive.data.level);  
				stream.Seek(0,SeekOrigin.Begin); 
				Common.Models.Level level = (Common.Models.Level)formatter.Deserialize(stream);
				level.chapterId = "Custom";
                level.isCustom = true;
				level.levelId = archive._id;
				// When the archive has no _id, the level id falls back to Testing.
				if (level.levelId == null) 
				{
					level.levelId = "Testing";
				}
				level.secrets = new List<Secret>();
				level.availableCodes = new List<string>()
					{"invisibility_1", "invisibility_2", "invisibility_3", 
					"masking_1", "masking_2", "masking_3", 
					"rollback_1", "rollback_2", "rollback_3"};

                // Stored so restartLevel can reload this same scene.
                level.nameScene = gameObject.scene.name;

                levelManager.updateMarshrutes();
				levelManager.setupLevel(level);
			}	
		}

		GameObject createMarshruteGameObject(int rowId) 
		{
			GameObject marshruteGameObject = new GameObject();
			marshruteGameObject.AddComponent<SpriteRenderer>();
			marshruteGameObject.transform.parent = background.transform;
			marshruteGameObject.GetComponent<SpriteRenderer>().sortingLayerName = background.GetComponent<SpriteRenderer>().sortingLayerName;
			marshruteGameObject.GetComponent<SpriteRenderer>().sortingOrder = 1;
			marshruteGameObject.name = "Marshrute " + rowId;

			return marshruteGameObject;
		}

        GameObject createHouseObjectGameObject(string path, Vector3 pos, GameObject parent, bool isRotate = false) 
		{
            GameObject obj = Instantiate(Resources.Load<GameObject>(path),
                                                          pos, new Quaternion(0, isRotate ? 180 : 0, 0, 0));

            obj.transform.parent = parent.transform;
            // Houses and bosses both take their sorting layer from housesContainer and draw at
            // order 1.
            obj.GetComponent<SpriteRenderer>().sortingLayerName = housesContainer.GetComponent<SpriteRenderer>().sortingLayerName;
            obj.GetComponent<SpriteRenderer>().sortingOrder = 1;
            return obj;
        }

        GameObject createHouseGameObject(string path, Vector3 pos, bool isRotate = false) 
		{
            return createHouseObjectGameObject(path, pos, housesContainer, isRotate);
        }

        GameObject createBossGameObject(string path, Vector3 pos, bool isRotate = false) 
		{
            return createHouseObjectGameObject(path, pos, bossesContainer, isRotate);
        }

        GameObject createEthernetLineGameObject(Vector3 pos, GameObject house) 
		{
			GameObject ethernetLine = Instantiate(Resources.Load<GameObject>("Prefabs/Screens/DarkNet/CustomMap/EthernetLine"),
			                                              pos, default(Quaternion));
			ethernetLine.transform.parent = house.transform;
			return ethernetLine;
		}

		void fillData(ArchiveLevel archive) 
		{
			// Each route gets a sprite object under the background, named Marshrute plus its
			// index, followed by its point objects.
			for (int i = 0; i < archive.data.marshrutes.Count; i++) 
			{
				archive.data.marshrutes[i].updateGameObject(createMarshruteGameObject(i));
				archive.data.marshrutes[i].createPointsObject(true);
			}

			// Filled in the same order as archive.data.houses, so house indexes and toHouseIndex
			// address it directly.
			List<GameObject> housesObjects = new  List<GameObject>();

			foreach (Screens.DarkNet.MapCreator.Models.House house in archive.data.houses) 
			{
				GameObject houseGO = createHouseGameObject(house.prefabPath, house.originPos.unityPos, house.isRotated);
                houseGO.name = "house";
				housesObjects.Add(houseGO);
				house.updateGameObject(houseGO);
			}

			foreach (Boss boss in archive.data.bosses) 
			{
                GameObject bossGO = createBossGameObject(boss.prefabPath, boss.originPos.unityPos, boss.isRotated);
                bossGO.name = "boss";
                // The component type comes from Boss.bossDataComponents, indexed by the boss data
                // type. It receives updateBossData right after this, and Unity runs its Start only
                // later, so the data is already in place when BossEthernetManager's setup checks
                // for it.
                bossGO.AddComponent(Screens.DarkNet.MapCreator.Models.Boss.bossDataComponents[(int)boss.data.type]);
                bossGO.GetComponent<Screens.DarkNet.CustomMap.Managers.BossManager>().updateBossData(boss);
                boss.updateGameObject(bossGO);
            }


			foreach (Screens.DarkNet.MapCreator.Models.House house in archive.data.houses) 
			{
				foreach (Ethernet line in house.ethernetLines) 
				{
                    // Each line is parented to its source house and told its target house through
                    // CustomEthernetLine; its renderer starts disabled.
                    GameObject lineObject = createEthernetLineGameObject(line.pos, housesObjects[archive.data.houses.IndexOf(house)]);
                    lineObject.GetComponent<CustomEthernetLine>().connectHouse = housesObjects[line.toHouseIndex];
                    LineRenderer lineRenderer = lineObject.GetComponent<LineRenderer>();
					lineRenderer.sortingLayerName = background.GetComponent<SpriteRenderer>().sortingLayerName;
					lineRenderer.sortingOrder = 1;
					lineRenderer.startColor = Common.Managers.Colors.ManBlueInfected;
					lineRenderer.endColor = Common.Managers.Colors.ManBlueInfected;
					lineRenderer.widthMultiplier = 0.025f;
					lineRenderer.positionCount = line.points.Count;
					lineRenderer.SetPositions(line.points.Select(x => x.originPos.unityPos).ToArray());
					lineRenderer.enabled = false;
				}
			}

			background.GetComponent<SpriteRenderer>().sprite = ImageCacher.sharedManager.getImageByPath(archive.data.backgroundPath);
			Camera.main.orthographicSize = archive.data.cameraSize;
			// The camera bounds are recomputed after the archive's camera size has been applied.
			Camera.main.GetComponent<Common.Managers.CameraManager>().updateMaxCoordinates();
		}
	}
}
