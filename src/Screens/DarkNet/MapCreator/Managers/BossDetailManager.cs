/*
 * Lets the map editor place, select, drag, rotate and delete boss objects, and shows a detail
 * panel for the selected boss. Setup waits in Update until both ArchiveLevel.currentArchive and
 * MapCreatorManager.currentManager exist. It then builds the palette rows, hooks up the table and
 * the touch delegates, and rebuilds game objects and ethernet lines for the bosses already stored
 * in the archive. Picking a palette row creates a Boss, appends it to the archive's bosses, and
 * makes it both the moving and the selected object. Selecting a boss turns on bossDetail and
 * activates the panel whose list index equals the boss data's type. Map taps only act while the
 * editor's selected type is Boss.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.TableView;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Views;
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Managers {
	public class BossDetailManager :
		MovingEthernetsManager,
		ITableViewDataSource,
		ITableViewDelegate {
		/// <summary>
		/// Palette rows for the table, built once in trySetup. A table row index is used directly
		/// as an index here by createHouse, CellForRowInTableView and SizeForRowInTableView.
		/// </summary>
		private List<HouseData> housesData;

		public TableView tableBosses;
		public GameObject bossesContainer;
		public GameObject bossDetail;
		public BossPanelDetailManager currentManager;

		/// <summary>
		/// Set by rotateHouse so that the next map tap only clears this flag and returns, leaving
		/// the current selection as it is.
		/// </summary>
		private bool isRotating;

		public SpriteRenderer backgroundMap;
		/// <summary>
		/// Guards trySetup so it succeeds once; Update keeps calling it every frame until then.
		/// </summary>
		private bool isSetuped;
		public List<GameObject> bossPanels;

		private void initHousesData() {
			// The first three rows pass true as their availability. The last three pass
			// MapCreatorManager's passed-level flags plus a number, and those flags are read only
			// here, at setup.
			this.housesData = new List<HouseData> {
				new HouseData ("img/Level_4/Police (1)", "Prefabs/Screens/DarkNet/MapCreator/Bosses/B1", 100, true),
				new HouseData ("img/Level_5/AntiVirus", "Prefabs/Screens/DarkNet/MapCreator/Bosses/B2", 110, true),
				new HouseData ("img/Promo_1/Group", "Prefabs/Screens/DarkNet/MapCreator/Bosses/B3", 120, true),
				new HouseData ("img/Level_6/BANK", "Prefabs/Screens/DarkNet/MapCreator/Bosses/B4", 85, MapCreatorManager.currentManager.passedLevel_8, 8),
				new HouseData ("img/Level_8/Duma", "Prefabs/Screens/DarkNet/MapCreator/Bosses/B5", 130, MapCreatorManager.currentManager.passedLevel_9, 9),
				new HouseData ("img/Level_7/5GOn", "Prefabs/Screens/DarkNet/MapCreator/Bosses/B6", 170, MapCreatorManager.currentManager.passedLevel_10, 10),
			};

		}

		void Start() {
			// Registers the cell prefab under the same "HouseCellId" that CellForRowInTableView
			// asks for.
			GameObject prefab = (GameObject)Resources.Load ("Prefabs/Screens/DarkNet/MapCreator/HouseCell");
			this.tableBosses.RegisterPrefabForCellReuseIdentifier (prefab, "HouseCellId");
		}


		// Update is called once per frame
		void Update () {
			if (!this.isSetuped) {
				this.trySetup ();
			}
		}

		private void trySetup() {
			// Either singleton may still be null during the first frames, so the setup is retried
			// from Update.
			if (ArchiveLevel.currentArchive != null && MapCreatorManager.currentManager != null) {
				this.initHousesData ();
				this.currentArchive = ArchiveLevel.currentArchive;
				this.tableBosses.Delegate = this;
				// The data source is set only after initHousesData, so the table never asks for
				// rows while housesData is null.
				this.tableBosses.DataSource = this;

				// These subscriptions are removed in the base class's OnDestroy.
				Common.Managers.TouchesManager.SharedManager.swipeDelegate += swipeMap;
				Common.Managers.TouchesManager.SharedManager.tapDelegate += tapMap;
				this.isSetuped = true;

				// updateData needs currentArchive, which is assigned above.
				this.updateData ();
			}
		}

		/// <summary>
		/// Activates exactly one entry of bossPanels, the one whose index equals the boss data's
		/// type (type 2 activates bossPanels[2]), then gives the boss to that panel's
		/// BossPanelDetailManager. If data is null, the panels keep their current state. If no
		/// panel is active in the hierarchy, for example when the type is out of range,
		/// currentManager stays unchanged.
		/// </summary>
		private void updateCurrentBossPanel() {
			// The cast expects selectedObject to be a Boss or null.
			Boss boss = (Boss)this.selectedObject;
			if (boss != null) {
				if (boss.data != null) {
					for (int i = 0; i < this.bossPanels.Count; i++)
					{
						this.bossPanels[i].SetActive((int)boss.data.type == i);
					}
				}
				GameObject activeCurrentBossPanel = this.bossPanels.Find ((pan) =>
					                                    pan.activeInHierarchy
				                                    );
				if (activeCurrentBossPanel != null) {
					this.currentManager = activeCurrentBossPanel.GetComponent<BossPanelDetailManager> ();
					// The CurrentBoss setter passes boss.data to the panel's setBossData, so the
					// panel loads this boss's values here.
					this.currentManager.CurrentBoss = boss;
				}
			}
		}

		/// <summary>
		/// For each stored boss, this instantiates its prefab at the saved position and subscribes
		/// to its rotate and delete events. It then rebuilds every ethernet line's game object,
		/// points and drawing, passing each line's list index to createMarshruteGameObject.
		/// </summary>
		private void updateData() {
			foreach(Boss boss in this.currentArchive.data.bosses) {
				GameObject go = this.createHouseGameObject (boss.prefabPath, boss.originPos.unityPos);
				boss.updateGameObject (go);
				boss.rotateHouse += rotateHouse;
				boss.deleteHouse += deleteHouse;
				for (int i = 0; i < boss.ethernetLines.Count; i++) {
					boss.ethernetLines [i].updateGameObject (Marshrute.createMarshruteGameObject (i, this.backgroundMap.gameObject, null));
					boss.ethernetLines [i].createPointsObject (false);
					boss.ethernetLines [i].updateLine ();
				}
			}
		}

		/// <summary>
		/// The steps run in order: ignore the tap unless bosses are being edited, swallow the tap
		/// right after a rotate, and let the base clear the moving and selected objects. It stops
		/// when selection is turned off (ethernet-adding mode) or the pointer is over UI. Otherwise
		/// it releases the old panel and selects the boss under the tap. A tap on anything that is
		/// not a boss passes null, which hides the detail.
		/// </summary>
		protected override void tapMap(Vector3 pos) {
			if (MapCreatorManager.currentManager.selectedType != TypeEditing.Boss) {
				return;
			}
			if (this.isRotating) {
				this.isRotating = false;
				return;
			}
			GameObject go = Common.Managers.TouchesManager.SharedManager.objectInPosition (pos);
			base.tapMap (pos);
			if (!MapCreatorManager.currentManager.allowTouchForSelectingMovingObject || HackmeGameUtils.Utils.isPointerOverUIObject ()) {
				return;
			}
			if (this.currentManager != null) {
				this.currentManager.destroy ();
				this.currentManager = null;
			}
			if (go != null) {
				this.updateMovingObject (this.currentArchive.data.bosses.Find ((obj) => 
									                                      obj.linkGameObject == go
				                                                      ));
				this.updateSelectedObject (this.movingObject);
			} 
		}

		/// <summary>
		/// Dragging from a palette cell drops the new boss at the current world touch position,
		/// while a plain row selection places it at the origin.
		/// </summary>
		private void startDragAndDropHouse(int row, TableViewCell cell) {
			this.createHouse (row, Common.Managers.TouchesManager.SharedManager.worldTouchPos ());
		}

		private void createHouse(int row, Vector3 pos) {
			// The new boss takes the panel, so the last boss lets it go first, as on a map tap.
			if (this.currentManager != null) {
				this.currentManager.destroy ();
				this.currentManager = null;
			}
			string pathPrefab = this.housesData [row].pathPrefab;
			Boss boss = new Boss (pathPrefab, this.createHouseGameObject (pathPrefab, pos));
			boss.rotateHouse += rotateHouse;
			boss.deleteHouse += deleteHouse;
			this.updateMovingObject (boss);
			this.updateSelectedObject (this.movingObject);
			// Appended last, so the new boss's index is bosses.Count - 1; ethernet lines refer to
			// bosses by this index.
			this.currentArchive.data.bosses.Add (boss);
		}

		private void rotateHouse(House house) {
			house.updateRotated (!house.isRotated);
			this.isRotating = true;
		}

		private void deleteHouse(House house) {
			//удаление эзернетов со всех на удаляемый бос
			int bossIndex = this.currentArchive.data.bosses.IndexOf((Boss)house);
			this.currentArchive.data.bosses.Remove ((Boss)house);
			house.delete ();
			this.removeSelectedObject ();
			this.removeMovingObject ();
			// The removed boss's old index is passed with true, marking the target as a boss.
			this.removeEthernetsFromAllHousesAndBosses (bossIndex, true);
		}

		private GameObject createHouseGameObject(string path, Vector3 pos) {
			// The prefab and bossesContainer must both carry a SpriteRenderer; the clone takes the
			// container's sorting layer with sorting order 1.
			GameObject go = Instantiate((GameObject)Resources.Load(path, typeof(GameObject)), pos, new Quaternion());
			go.transform.parent = this.bossesContainer.transform;
			go.GetComponent<SpriteRenderer> ().sortingLayerName = this.bossesContainer.GetComponent<SpriteRenderer> ().sortingLayerName;
			go.GetComponent<SpriteRenderer> ().sortingOrder = 1;
			return go;
		}

		/// <summary>
		/// The base reset runs this class's removeSelectedObject override, which already hides the
		/// detail. After that the panel is reset and dropped.
		/// </summary>
		public override void reset() {
			base.reset ();
			if (this.currentManager != null) {
				this.currentManager.reset ();
				this.currentManager = null;
			}
			this.bossDetail.SetActive (false);
		}

		/// <summary>
		/// The order matters: bossDetail must be active before updateCurrentBossPanel, because that
		/// method finds the panel through activeInHierarchy.
		/// </summary>
		protected override void updateSelectedObject(ContainerGameObject obj) {
			base.updateSelectedObject (obj);
			this.bossDetail.SetActive (this.selectedObject is Boss);
			this.updateCurrentBossPanel ();
		}

		protected override void removeSelectedObject() {
			base.removeSelectedObject ();
			this.bossDetail.SetActive (false);
		}

		#region tableview
		public void TableViewDidHighlightCellForRow(TableView tableView, int row) {
		}

		public void TableViewDidSelectCellForRow(TableView tableView, int row) {
			this.createHouse (row, new Vector3());
		}

		public int NumberOfRowsInTableView(TableView tableView) {
			return this.housesData.Count;
		}

		public float SizeForRowInTableView(TableView tableView, int row) {
			return this.housesData [row].size;
		}

		/// <summary>
		/// Cells are reused, so every field is set again for each row, including the drag callback
		/// and the sprite fetched from the image cache by imageName.
		/// </summary>
		public TableViewCell CellForRowInTableView(TableView tableView, int row) {
			HouseCell cell = (HouseCell)tableView.ReusableCellForRow ("HouseCellId", row);

			cell.name = "Cell " + row;

			cell.updateAvailable (this.housesData[row].available, this.housesData[row].needLevel);
			cell.delegateCell = this.startDragAndDropHouse;
			cell.image.sprite = HackmeGameUtils.ImageCacher.sharedManager.getImageByPath (this.housesData[row].imageName);
			return cell;
		}
		#endregion
		/// <summary>
		/// The base call clears the moving and selected objects, then every ethernet line of every
		/// boss gets ready for the shot; screenshotDone below mirrors this.
		/// </summary>
		public override void prepareForScreenshot() {
			base.prepareForScreenshot ();
			foreach (Boss house in this.currentArchive.data.bosses) {
				foreach (Ethernet  line in house.ethernetLines) {
					line.prepareForScreenshot ();
				}
			}
		}

		public override void screenshotDone() {
			base.screenshotDone ();
			foreach (Boss  house in this.currentArchive.data.bosses) {
				foreach (Ethernet line in house.ethernetLines) {
					line.screenshotDone ();
				}
			}
		}
	}
}
