/*
 * Runs the map creator screen and publishes itself as MapCreatorManager.currentManager. It reads
 * the player's story progress into passed-level flags, which unlock backgrounds here and houses in
 * HouseDetailManager. It copies the archive's name, level settings, camera size and background
 * into the UI, and tab buttons switch the editing mode and its panel. Saving validates the map,
 * writes the UI values back, hides editor overlays and the Canvas to capture a 200x150 JPEG
 * thumbnail, sends the archive through NetLevelManager and updates the user's map list. Play and
 * Publish then load the CustomLevel scene with the archive. setupArchive swaps the archive and
 * creates an empty one when given null.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using HackmeGameUtils;
using Common.Managers;
using Common.Managers.Net;
using Common.Views;
using Common.Models;
using Common;
using Screens;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Managers;
using Screens.DarkNet.MapCreator.Views;
using Screens.DarkNet.Menu.Views;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.Menu.Models;
using Screens.Levels.Managers;
using Assets.Scripts.TableView;

namespace Screens.DarkNet.MapCreator.Managers
{
    public class MapCreatorManager : CommonManagerWithSelectedAndMovingObject, IPointerDownHandler, ITableViewDataSource, ITableViewDelegate
    {
        /// <summary>
        /// Set at the end of Start and cleared in OnDestroy. HouseDetailManager waits for it before
        /// setting up, so the passed-level flags are filled by the time it reads them.
        /// </summary>
        public static MapCreatorManager currentManager;

        /// <summary>
        /// The int value is used as an index into both typeEditingButtons and typeEditingPanels, so
        /// the enum order must match the order of both lists.
        /// </summary>
        public TypeEditing selectedType;

        private List<BackgroundData> backgroundData;

        /// <summary>
        /// passedLevel_N is true when chapter_1 level_(N-2) is passed; for example, passedLevel_6
        /// checks "level_4".
        /// </summary>
        public bool passedLevel_4;
        public bool passedLevel_5;
        public bool passedLevel_6;
        public bool passedLevel_7;
        public bool passedLevel_8;
        public bool passedLevel_9;
        public bool passedLevel_10;

        public List<ButtonWithLumen> typeEditingButtons;
        public List<GameObject> typeEditingPanels;

        public TableView tableBackground;
        public SpriteRenderer backgroundMap;
        public Material lineMaterial;
        public InputField nameLevelTextField;
        public Slider coefAntivirusSlider;
        public Slider countPeopleSlider;
        public Slider phoneMoneySlider;
        public Slider compMoneySlider;
        public HouseDetailManager houseManager;
        public MarshrutesManager marshrutesManager;
        public BossDetailManager bossManager;

        /// <summary>
        /// Cleared by HouseDetailManager while a cable is pending and set again when it is linked
        /// or cancelled.
        /// </summary>
        public bool allowTouchForSelectingMovingObject = true;

        private void initBGData()
        {
            // The rows with extra arguments carry a camera size, a copy of a passed-level flag and
            // the level number a locked cell shows.
            backgroundData = new List<BackgroundData>()
            {
                new BackgroundData("img/Map_creation/Font/Background_1", 150f),
                new BackgroundData("img/Map_creation/Font/Background_2", 150f),
                new BackgroundData("img/Map_creation/Font/Background_4", 150f),
                new BackgroundData("img/Map_creation/Font/Background_5", 150f, 6, passedLevel_8, 8),
                new BackgroundData("img/Map_creation/Font/Background_6", 150f, 8.1f, passedLevel_9, 9),
                new BackgroundData("img/Map_creation/Font/Background_7", 150f, 6.7f, passedLevel_10, 10),
            };
        }

        // Use this for initialization
        void Start()
        {
            // Must run before initBGData, whose entries copy the flag values at the moment the
            // list is built.
            initPassedLevels();

            initBGData();

            // This can be null. The background table is then left unwired and the UI unfilled
            // until setupArchive is called.
            currentArchive = ArchiveLevel.currentArchive;

            // A static material shared by every Marshrute line created afterwards, including the
            // cables HouseDetailManager builds.
            Marshrute.lineMaterial = lineMaterial;

            GameObject prefabCell = UnityEngine.Resources.Load("Prefabs/Screens/DarkNet/MapCreator/BackgroundCell") as GameObject;
            tableBackground.RegisterPrefabForCellReuseIdentifier(prefabCell, "BackgroundCellId");

            updateSelectedType();

            if (currentArchive != null)
            {
                tableBackground.DataSource = this;
                tableBackground.Delegate = this;

                updateData();
            }

            currentManager = this;
        }

        private void initPassedLevels()
        {
            passedLevel_4 = isPassedLevel("chapter_1", "level_2");
            passedLevel_5 = isPassedLevel("chapter_1", "level_3");
            passedLevel_6 = isPassedLevel("chapter_1", "level_4");
            passedLevel_7 = isPassedLevel("chapter_1", "level_5");
            passedLevel_8 = isPassedLevel("chapter_1", "level_6");
            passedLevel_9 = isPassedLevel("chapter_1", "level_7");
            passedLevel_10 = isPassedLevel("chapter_1", "level_8");
        }

        private bool isPassedLevel(string chapterId, string levelId)
        {
            // True when any passed level matches both the chapter id and the level id.
            return UserManager.SharedManager.currentUser.passedLevels.Find(lev => lev.chapterId == chapterId && lev.levelId == levelId) != null;
        }

        protected override void OnDestroy()
        {
            currentManager = null;

            base.OnDestroy();
        }

        public void clicktypeEditingButton()
        {
            SoundManager.SharedManager.playClick();

            // The pressed button's position in typeEditingButtons becomes the mode. If the button
            // is not in the list, IndexOf gives -1, so no button or panel matches and all are
            // switched off.
            selectedType = (TypeEditing)(typeEditingButtons.IndexOf(EventSystem.current.currentSelectedGameObject.GetComponent<ButtonWithLumen>()));

            updateSelectedType();
        }

        public void clickClose()
        {
            SoundManager.SharedManager.playClick();

            // Clears the shared archive before returning to the menu scene.
            ArchiveLevel.currentArchive = null;

            StartCoroutine(Utils.loadScene("DarkMenu"));
        }

        /// <summary>
        /// Deletes the objects of every boss, house and route and empties each list, then resets
        /// the three sub-managers so no selection or detail panel refers to deleted objects.
        /// </summary>
        public void clickClearAll()
        {
            SoundManager.SharedManager.playClick();

            foreach (Boss boss in currentArchive.data.bosses)
            {
                boss.delete();
            }

            currentArchive.data.bosses.Clear();

            foreach (Screens.DarkNet.MapCreator.Models.House house in currentArchive.data.houses)
            {
                house.delete();
            }

            currentArchive.data.houses.Clear();

            foreach (Marshrute marshrute in currentArchive.data.marshrutes)
            {
                marshrute.delete();
            }
            currentArchive.data.marshrutes.Clear();

            bossManager.reset();
            marshrutesManager.reset();
            houseManager.reset();
        }

        /// <summary>
        /// Returns true and shows an error when the map is incomplete. Later checks overwrite
        /// earlier ones, so only one message shows, with priority name &gt; houses &gt; routes. For
        /// example, an empty name plus no houses reports "noname".
        /// </summary>
        private bool checkErrors()
        {
            string nameError = null;

            if (currentArchive.data.marshrutes.Count == 0)
            {
                nameError = "darknet.mapcreator.errors.nomarshrutes";
            }

            if (currentArchive.data.houses.Count == 0)
            {
                nameError = "darknet.mapcreator.errors.nohouses";
            }

            if (nameLevelTextField.text == string.Empty)
            {
                nameError = "darknet.mapcreator.errors.noname";
            }

            if (nameError != null)
            {
                ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.save")
                    , LocalizationManager.SharedManager.getLocalizeStringByKey(nameError), null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// When validation fails, it returns without calling the callback, so Play and Publish then
        /// do nothing.
        /// </summary>
        private void saveDataAndSendToServer(Action<bool> callback = null)
        {
            if (checkErrors())
            {
                return;
            }

            // Writes the UI values back into the archive; the phone count slider is truncated to
            // int.
            currentArchive.name = nameLevelTextField.text;
            currentArchive.data.level.coefAntivirus = coefAntivirusSlider.value;
            currentArchive.data.level.profitPhone = phoneMoneySlider.value;
            currentArchive.data.level.profitWindow = compMoneySlider.value;
            currentArchive.data.level.countMoney = 100;
            currentArchive.data.level.countPhones = (int)countPeopleSlider.value;

            currentArchive.version = 1;

            // Editor overlays are switched for the capture and switched back first thing in the
            // capture callback.
            houseManager.prepareForScreenshot();
            bossManager.prepareForScreenshot();
            marshrutesManager.prepareForScreenshot();

            saveScreenshot((res) =>
            {
                houseManager.screenshotDone();
                bossManager.screenshotDone();
                marshrutesManager.screenshotDone();

                // The JPEG thumbnail is stored as Base64 text in the archive.
                currentArchive.thumbnail = System.Convert.ToBase64String(res);
				currentArchive.ThumnailImage = null;

                // The user is saved locally before the network request is started.
                UserManager.SharedManager.saveCurrentUser();

                ProgressIndicatorManager.SharedManager.showLoadingIndicator();

                NetLevelManager.SharedManager.saveLevel(currentArchive, () =>
                {
                    Debug.Log("saved succes");
                    ProgressIndicatorManager.SharedManager.hideLoadingIndicator();

                    // On success, the entry in the user's map list with the same _id is replaced
                    // by this archive; if none has it, the archive is appended.
                    LoadingList<ArchiveLevel> myMaps = Common.Models.User.myMaps;
                    ArchiveLevel foundArchive = myMaps.items.Find(obj => obj._id == currentArchive._id);

                    if (foundArchive != null)
                    {
                        myMaps.items[myMaps.items.IndexOf(foundArchive)] = currentArchive;
                    }
                    else
                    {
                        myMaps.items.Add(currentArchive);
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                }, (exc) =>
                {
                    // On failure, the indicator is hidden and the callback gets false, so the
                    // level is not played.
                    ProgressIndicatorManager.SharedManager.hideLoadingIndicator();

                    Debug.Log("saved error");

                    if (callback != null)
                    {
                        callback(false);
                    }
                });
            });
        }

        public void clickPublish()
        {
            SoundManager.SharedManager.playClick();

            saveDataAndSendToServer((res) =>
            {
                if (res)
                {
                    playLevel(true);
                }
            });
        }

        public void clickPlay()
        {
            SoundManager.SharedManager.playClick();

            saveDataAndSendToServer((res) =>
            {
                if (res)
                {
                    // Play runs the map as a test; only Publish runs it for publishing.
                    playLevel(false);
                }
            });
        }

        /// <summary>
        /// Validates again, then keeps the screen's parent root alive with DontDestroyOnLoad so
        /// this object and its coroutine survive the scene load. Once CustomLevel is loaded, it
        /// hands the archive to the first root object with CustomMapSetupManager, with publish and
        /// test flags that are opposites. It points LevelManager back at "MapCreator", then
        /// destroys the kept root.
        /// </summary>
        private void playLevel(bool isPublish)
        {
            if (checkErrors())
            {
                return;
            }

            GameObject root = gameObject.transform.parent.gameObject;
            DontDestroyOnLoad(root);

            StartCoroutine(Utils.loadScene("CustomLevel", false, () =>
            {
                Scene scene = SceneManager.GetSceneByName("CustomLevel");

                CustomMapSetupManager customMapSetup = scene.GetRootGameObjects().First(obj => obj.GetComponent<CustomMapSetupManager>() != null).GetComponent<CustomMapSetupManager>();

                customMapSetup.setupArchive(currentArchive, isPublish, !isPublish);

                LevelManager levelManager = scene.GetRootGameObjects().First(obj => obj.GetComponent<LevelManager>() != null).GetComponent<LevelManager>();
                levelManager.prevSceneName = "MapCreator";

                Destroy(root);

            }));
        }

        /// <summary>
        /// A null archive creates a new ArchiveLevel with fresh DataArchiveLevel(true) data. The
        /// archive is also published as ArchiveLevel.currentArchive, which HouseDetailManager polls
        /// for.
        /// </summary>
        public void setupArchive(ArchiveLevel archive = null)
        {
            currentArchive = archive;

            if (archive == null)
            {
                currentArchive = new ArchiveLevel();
                currentArchive.data = new DataArchiveLevel(true);
            }

            ArchiveLevel.currentArchive = currentArchive;

            tableBackground.DataSource = this;
            tableBackground.Delegate = this;

            updateData();
        }

        private void saveScreenshot(Action<byte[]> callback)
        {
            StartCoroutine(CaptureScreen(callback));
        }

        /// <summary>
        /// Waits one frame so the overlay changes made before the call take effect. It then
        /// disables the "Canvas" object's Canvas so the UI stays out of the image and waits until
        /// the frame has rendered. It captures, hands the bytes to the callback, and finally
        /// re-enables the Canvas.
        /// </summary>
        public IEnumerator CaptureScreen(Action<byte[]> callback)
        {
            yield return null;

            GameObject.Find("Canvas").GetComponent<Canvas>().enabled = false;

            yield return new WaitForEndOfFrame();

            byte[] fileData = takeScreenshot(200, 150);

            callback(fileData);

            GameObject.Find("Canvas").GetComponent<Canvas>().enabled = true;
        }

        /// <summary>
        /// Renders Camera.main once into a temporary render texture with a 24-bit depth buffer and
        /// reads the pixels into an RGB24 texture. It restores the camera target and the active
        /// render texture, destroys both temporaries and returns JPEG bytes. The whole camera view
        /// is squeezed into width x height, here 200x150.
        /// </summary>
        private byte[] takeScreenshot(int width, int height)
        {
            RenderTexture rt = new RenderTexture(width, height, 24);
            Camera camera = Camera.main;

            camera.targetTexture = rt;

            Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
            camera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);

            camera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);

            byte[] bytes = screenShot.EncodeToJPG();
            Destroy(screenShot);
            return bytes;
        }


        private void updateSelectedType()
        {
            for (int i = 0; i < typeEditingButtons.Count; i++)
            {
                // Button i is highlighted and panel i shown only when i equals the mode index; all
                // others are turned off.
                typeEditingButtons[i].setSelected(i == (int)selectedType);
            }

            for (int i = 0; i < typeEditingPanels.Count; i++)
            {
                typeEditingPanels[i].SetActive(i == (int)selectedType);
            }
        }


        #region ITableViewDataSource

        public void TableViewDidHighlightCellForRow(TableView tableView, int row)
        {

        }

        public void TableViewDidSelectCellForRow(TableView tableView, int row)
        {
            if (tableView == tableBackground)
            {
                // Locked backgrounds ignore selection.
                if (!backgroundData[row].available)
                {
                    return;
                }

                string imageName = backgroundData[row].imageName;

                backgroundMap.sprite = ImageCacher.sharedManager.getImageByPath(imageName);
                // Stores the path and camera size in the archive so they are saved, applies the
                // size to the main camera and recalculates the camera's movement limits for it.
                currentArchive.data.backgroundPath = imageName;
                currentArchive.data.cameraSize = backgroundData[row].cameraSize;
                Camera.main.orthographicSize = currentArchive.data.cameraSize;
                Camera.main.GetComponent<CameraManager>().updateMaxCoordinates();
            }
        }

        public int NumberOfRowsInTableView(TableView tableView)
        {
            return backgroundData.Count;
        }

        public float SizeForRowInTableView(TableView tableView, int row)
        {
            return backgroundData[row].size;
        }


        public TableViewCell CellForRowInTableView(TableView tableView, int row)
        {
            // Uses the identifier registered in Start; cells are reused, so every field is set
            // again.
            BackgroundCell cell = (BackgroundCell)tableView.ReusableCellForRow("BackgroundCellId", row);

            cell.name = "Cell " + row;

            cell.updateAvailable(backgroundData[row].available, backgroundData[row].needLevel);
            cell.image.sprite = ImageCacher.sharedManager.getImageByPath(backgroundData[row].imageName);

            return cell;
        }

        #endregion

        #region IPointerDownHandler

        public void OnPointerDown(PointerEventData eventData)
        {

        }

        #endregion

        /// <summary>
        /// Copies the archive's name, level settings, camera size and background into the UI and
        /// the main camera. CameraManager.currentManager may not exist yet when this runs from
        /// Start, hence the null check.
        /// </summary>
        private void updateData()
        {
            nameLevelTextField.text = currentArchive.name;
            compMoneySlider.value = (float)currentArchive.data.level.profitWindow;
            phoneMoneySlider.value = (float)currentArchive.data.level.profitPhone;
            countPeopleSlider.value = (float)currentArchive.data.level.countPhones;
            coefAntivirusSlider.value = (float)currentArchive.data.level.coefAntivirus;

            Camera.main.orthographicSize = currentArchive.data.cameraSize;

            if (CameraManager.currentManager != null)
            {
                CameraManager.currentManager.updateMaxCoordinates();
            }

            backgroundMap.sprite = ImageCacher.sharedManager.getImageByPath(currentArchive.data.backgroundPath);
        }
    }
}
