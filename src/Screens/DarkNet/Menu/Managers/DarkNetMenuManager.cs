/*
 * Runs the level-browsing menu with three paged lists of ArchiveLevel, one per TypeMaps value,
 * shown through a single data source whose list is switched by updateSelectedType. Pages are asked
 * for at start for all three types and again whenever the table shows a loading row; loadingTypes
 * keeps one request per type at a time. Cell delegates route row actions to play, reviews, spam
 * and, for the player's own levels, edit, publish and delete. Play, publish and edit first pass
 * through loadArchiveDataIfNeed, then load another scene while DontDestroyOnLoad keeps this object
 * alive until the new scene's manager is set up.
 */
using Common.Managers;
using Common.Models;
using Common.Managers.Net;
using Common.Views;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.Menu.Models;
using Screens.DarkNet.Menu.Views;
using HackmeGameUtils;
using System;
using System.Collections.Generic;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.MapCreator.Managers;
using Screens.Levels.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;

namespace Screens.DarkNet.Menu.Managers
{
    public class DarkNetMenuManager : MonoBehaviour
    {
        public Assets.Scripts.TableView.TableView table;
        public FeedbackView feedbackView;
        public GameObject exitView;
        public List<Text> usernameLabels;
		/// <summary>
		/// Also the index into loadingLists, since each list slot is reached by casting a type to
		/// int.
		/// </summary>
		private Common.Managers.Net.TypeMaps selectedType;
		public List<ButtonWithLumen> typeMapsButtons;
        /// <summary>
        /// Index i holds the list for (TypeMaps)i; the slot for TypeMaps.my is replaced in Start.
        /// </summary>
        private List<LoadingList<ArchiveLevel>> loadingLists = new List<LoadingList<ArchiveLevel>>();
        private LoadingList<ArchiveLevel> currentList;
        // The categories with a page on its way, so a loading row shown again asks for it only once.
        private HashSet<Common.Managers.Net.TypeMaps> loadingTypes = new HashSet<Common.Managers.Net.TypeMaps>();
        /// <summary>
        /// One data source serves every type; updateSelectedType swaps its list and cell prefab id.
        /// </summary>
        private LoadingListTableDataSource<ArchiveLevel> dataSource;
        public GameObject deleteConfirm;
        /// <summary>
        /// Kept between the delete button and the confirm click, because the confirm dialog carries
        /// no row.
        /// </summary>
        private ArchiveLevel deletingArchive;
        public GameObject isZeroView;
        public SpamView spamView;
        public List<Image> imageUsers;

        // Use this for initialization
        void Start()
        {
            // if MenMenu not exist, load him
            if (SceneManager.GetSceneByName("MainMenu").buildIndex == -1) {
                this.StartCoroutine(Utils.loadScene("MainMenu", true, delegate ()
                {
                    Utils.deactivateScene(SceneManager.GetSceneByName("MainMenu"), true);
                }));
            }
            
            // The lists must exist before loadFirstMapsOfAllType and updateSelectedType index
            // them.
            for (int i = 0; i < 3; i++) {
                this.loadingLists.Add(new LoadingList<ArchiveLevel>());
            }
            // The player's own levels use the list kept on User instead of a fresh one, so items
            // already in it are shown.
            this.loadingLists[(int)Common.Managers.Net.TypeMaps.my] = User.myMaps;

            this.dataSource = new LoadingListTableDataSource<ArchiveLevel>(LoadingMoreCell.prefabCell(), table);
            this.dataSource.sizeRow = 100;
            // Called for every item row; delegates are set on each call because cells are reused
            // across rows.
            this.dataSource.customUpdateCell = delegate (Assets.Scripts.TableView.TableViewCell customCell, int row)
            {
                ArchiveCell cell = (ArchiveCell) customCell;
                cell.updateContent(this.currentList.items[row]);
                cell.playDelegate = new ArchiveCellDelegate(this.playArchive);
                cell.showReviewsDelegate = new ArchiveCellDelegate(this.showReviews);
                cell.spamDelegate = new ArchiveCellDelegate(this.sendSpamOfLevel);
                // Own-level rows come from the MyLevelCell prefab, chosen by the id that
                // updateSelectedType sets for this type.
                if (this.selectedType == Common.Managers.Net.TypeMaps.my)
                {
                    this.setupMyLevelCell((MyLevelCell) cell);
                }
            };
            // Runs when the loading row is displayed and asks for the next page of whichever type
            // is selected.
            this.dataSource.loadMore = delegate ()
            {
                this.loadMapsOfType(this.selectedType);
            };
            GameObject allPrefab = Resources.Load("Prefabs/Screens/DarkNet/Menu/LevelCell") as GameObject;
            GameObject myLevelPrefab = Resources.Load("Prefabs/Screens/DarkNet/Menu/MyLevelCell") as GameObject;
            // The two ids here must match the idCell values set in updateSelectedType.
            this.table.RegisterPrefabForCellReuseIdentifier(allPrefab, "AllLevelsCellReuseIdentifier");
            this.table.RegisterPrefabForCellReuseIdentifier(myLevelPrefab, "MyLevelsCellReuseIdentifier");

            // Requests start before the table is bound; each result reloads the table only if its
            // list is the one bound to the data source.
            loadFirstMapsOfAllType();
            table.DataSource = dataSource;
            table.Delegate = dataSource;
            this.updateSelectedType();

            // The zero-money notice shows once after signing up, since the flag is cleared here.
            if (UserManager.isSignedUp && UserManager.isZeroUserMoney) {
                UserManager.isSignedUp = false;
                this.isZeroView.SetActive(true);
            }

            foreach (Text text in this.usernameLabels) {
                text.text = UserManager.SharedManager.currentUser.username;
            }

            foreach (Image image in this.imageUsers) {
                image.sprite = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.Image;
            }
        }

        void OnDestroy() {
        }

        /// <summary>
        /// OnEnable runs before Start on the first activation, so updateData skips the reload while
        /// no data source is set.
        /// </summary>
        void OnEnable() {
            updateData();

            // Clears the image cache each time the menu becomes active.
            ImageCacher.sharedManager.clearCache();
        }

        public void userClick() {
            SoundManager.SharedManager.playClick();

            this.exitView.SetActive(true);
        }

        /// <summary>
        /// Saves the signed-out user before leaving for the main menu.
        /// </summary>
        public void signOutClick() {
            UserManager.SharedManager.currentUser.signOut();
            UserManager.SharedManager.saveCurrentUser();
            this.backClick();
        }

        public void backgroundUserViewClick() {
            SoundManager.SharedManager.playClick();

            this.exitView.SetActive(false);
        }

        public void clickNoDelete() {
            this.deleteConfirm.SetActive(false);
        }

        public void clickHideZeroView()
        {
            this.isZeroView.SetActive(false);
        }

        /// <summary>
        /// Waits for the server before changing the list; on failure the list keeps the archive and
        /// an error is shown.
        /// </summary>
        public void clickYesDelete() {
            this.deleteConfirm.SetActive(false);
            ProgressIndicatorManager.SharedManager.showLoadingIndicator();
            NetLevelManager.SharedManager.deleteLevel(this.deletingArchive, delegate ()
            {
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                // Removes the archive from the list shown at the moment the server answers.
                this.currentList.items.Remove(this.deletingArchive);
                this.table.ReloadData();
            }, delegate (Exception exc)
            {
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
            });
        }

		public void updateData()
		{
			if (this.table.DataSource != null) {
				this.table.ReloadData();
			}
		}

        public void createArchive() {
            this.loadMapCreator();
        }

        public void backClick() {
            Utils.changeActiveSceneToSceneWithName("MainMenu", true, true);
            SoundManager.SharedManager.playClick();
        }

		/// <summary>
		/// A null result from the server closes the indicator without starting a level.
		/// </summary>
		public void randomLevelClick()
		{
			SoundManager.SharedManager.playClick();

			ProgressIndicatorManager.SharedManager.showLoadingIndicator();
			NetLevelManager.SharedManager.getRandomLevel(delegate (ArchiveLevel archive) {
				ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
				if (archive != null) {
                    this.runArchive(archive);
				}
			}, delegate (Exception exc) {
				ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
				ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
			});
		}

		/// <summary>
		/// Opens the report view for the archive in this row, marking the reported field as
		/// "level".
		/// </summary>
		private void sendSpamOfLevel(int RowNumber)
		{
			this.spamView.currentArchive = this.currentList.items[RowNumber];
			this.spamView.field = "level";
			this.spamView.gameObject.SetActive(true);
		}

        /// <summary>
        /// Casts 0, 1 and 2 to TypeMaps, one request per list.
        /// </summary>
        private void loadFirstMapsOfAllType() {
            for (int i = 0; i < 3; i++) {
                this.loadMapsOfType((Common.Managers.Net.TypeMaps)i);
            }
        }

        /// <summary>
        /// Asks for the next page of one type; the offset is the number of items already loaded, so
        /// with 20 items the request starts at 20.
        /// </summary>
        private void loadMapsOfType(Common.Managers.Net.TypeMaps type) {
            // HashSet.Add returns false when a request for this type is already on its way, so
            // repeated loading rows send nothing.
            if (!this.loadingTypes.Add(type)) {
                return;
            }
            NetLevelManager.SharedManager.getLevelsByType(type, this.loadingLists[(int)type].items.Count, delegate (List<ArchiveLevel> res) {
                this.loadingTypes.Remove(type);
                // addItems marks the list loaded and clears existMore on an empty page, which
                // removes the loading row and stops further requests.
                this.loadingLists[(int)type].addItems(res);
                showLoadingIndicatorIfNeed();
            }, delegate (Exception exc) {
                // The type is released on failure too, so the next display of a loading row tries
                // again.
                this.loadingTypes.Remove(type);
                showLoadingIndicatorIfNeed();
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
            });
        }

        /// <summary>
        /// The clicked button's position in typeMapsButtons becomes the type, so the buttons must
        /// be listed in TypeMaps order.
        /// </summary>
        public void typeMapsClick() {
            SoundManager.SharedManager.playClick();

            this.selectedType = (Common.Managers.Net.TypeMaps)this.typeMapsButtons.IndexOf(EventSystem.current.currentSelectedGameObject.GetComponent<ButtonWithLumen>());
            this.updateSelectedType();
        }

        /// <summary>
        /// Highlights the matching button, binds that type's list and cell prefab, and reloads the
        /// table.
        /// </summary>
        private void updateSelectedType() {
            for (int i = 0; i < this.typeMapsButtons.Count; i++) {
                this.typeMapsButtons[i].setSelected(i == (int)this.selectedType);
            }

            this.currentList = this.loadingLists[(int)this.selectedType];
            // The List setter detaches the old list's updateItems, so pages arriving for other
            // types no longer reload the table.
            this.dataSource.List = this.currentList;
            this.dataSource.idCell = "AllLevelsCellReuseIdentifier";
            if (this.selectedType == Common.Managers.Net.TypeMaps.my) {
                this.dataSource.idCell = "MyLevelsCellReuseIdentifier";
            }
            // Shows or hides the table's indicator for the newly selected list.
            this.showLoadingIndicatorIfNeed();
            this.table.ReloadData();
        }

        private void showLoadingIndicatorIfNeed() {

            // The indicator shows only while the first page of the list is on its way.
            if (!this.currentList.isLoaded && this.loadingTypes.Contains(this.selectedType))
            {
                ProgressIndicatorManager.SharedManager.showLoadingIndicator((RectTransform)this.table.gameObject.transform);
            } else {
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator(this.table.gameObject);
            }
        }

        private void playArchive(int rowId)
        {
            ArchiveLevel archive = this.currentList.items[rowId];
            this.runArchive(archive);
        }

        /// <summary>
        /// isPublish opens the level for publishing; otherwise a level that is not public is marked
        /// to show its archive after play.
        /// </summary>
        private void runArchive(ArchiveLevel archive, bool isPublish = false)
        {
            this.loadArchiveDataIfNeed(archive, delegate ()
            {
                // Keeps this object alive through the scene load so the callback can set up the
                // new scene, then destroys it there.
                DontDestroyOnLoad(this.gameObject);
                this.StartCoroutine(Utils.loadScene("CustomLevel", false, delegate ()
                {
                    Scene customLevelScene = SceneManager.GetSceneByName("CustomLevel");
                    // The CustomLevel scene must have root objects holding CustomMapSetupManager
                    // and LevelManager; First finds them by component.
                    CustomMapSetupManager customMapManager = customLevelScene.GetRootGameObjects().First(obj => obj.GetComponent<CustomMapSetupManager>() != null).GetComponent<CustomMapSetupManager>();
                    bool showArchiveAfterLevel = false;
                    if (!isPublish && !archive.isPublic) {
                        showArchiveAfterLevel = true;
                    }
                    customMapManager.setupArchive(archive, isPublish, showArchiveAfterLevel);
                    LevelManager levelManager = customLevelScene.GetRootGameObjects().First(obj => obj.GetComponent<LevelManager>() != null).GetComponent<LevelManager>();
                    // Tells the level which scene to go back to when it ends.
                    levelManager.prevSceneName = "DarkMenu";
                    Destroy(this.gameObject);
                }));
            });
        }

        private void publishArchive(int rowId)
        {
            ArchiveLevel archive = this.currentList.items[rowId];
            this.runArchive(archive, true);            
        }

        private void deleteArchive(int rowId)
        {
            ArchiveLevel archive = this.currentList.items[rowId];
            this.deleteConfirm.SetActive(true);
            this.deletingArchive = archive;
        }

        private void editArchive(int rowId)
        {
            ArchiveLevel archive = this.currentList.items[rowId];
            this.loadArchiveDataIfNeed(archive, delegate ()
            {
                this.loadMapCreator(archive);                
            });
        }

        private void showReviews(int rowId)
        {
            ArchiveLevel archive = this.currentList.items[rowId];
            this.feedbackView.gameObject.SetActive(true);
            this.feedbackView.updateArchive(archive);
        }

        /// <summary>
        /// Runs nextAction at once when the archive's data is already set up, otherwise after
        /// loading it from the server.
        /// </summary>
        private void loadArchiveDataIfNeed(ArchiveLevel archive, Action nextAction)
        {
            if (archive.data == null || !archive.data.isSetuped)
            {
                // Archives with version above 1 are refused with an error and nextAction is never
                // called.
                if (archive.version > 1) {
                    ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.version"),
                                                                 LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.menu.error.version"));
                    return;
                }
                ProgressIndicatorManager.SharedManager.showLoadingIndicator();
                NetLevelManager.SharedManager.loadLevel(archive, delegate (ArchiveLevel obj)
                {
                    // nextAction runs only on success; on failure the loading indicator is hidden
                    // and the error is shown.
                    nextAction();
                    ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                }, delegate (Exception err)
                {
                    ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                    ProgressIndicatorManager.SharedManager.showErrorView(LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
                });
            }
            else
            {
                nextAction();
            }
        }

        /// <summary>
        /// A null archive opens the map creator empty, as createArchive does; otherwise the creator
        /// is set up with the given archive.
        /// </summary>
        private void loadMapCreator(ArchiveLevel archive = null)
        {
            DontDestroyOnLoad(this.gameObject);
            this.StartCoroutine(Utils.loadScene("MapCreator", false, delegate ()
            {
                Scene scene = SceneManager.GetSceneByName("MapCreator");
                // The manager is reached through a root object named "Managers" and its child
                // named "MapCreatorManager", so those names must not change.
                GameObject managersObj = scene.GetRootGameObjects().First(obj => obj.name == "Managers");
                MapCreatorManager manager = Utils.childrenGameObjects(managersObj).Find(obj => obj.name == "MapCreatorManager").GetComponent<MapCreatorManager>();

                manager.setupArchive(archive);

                Destroy(this.gameObject);
            }, delegate (float progress) {}));
        }

        /// <summary>
        /// Wires the own-level actions; only rows of the TypeMaps.my list get these.
        /// </summary>
        public void setupMyLevelCell(MyLevelCell cell)
        {
            cell.editDelegate = new ArchiveCellDelegate(this.editArchive);
            cell.publishDelegate = new ArchiveCellDelegate(this.publishArchive);
            cell.deleteDelegate = new ArchiveCellDelegate(this.deleteArchive);
        }
    }
}
