/*
 * Lets the player place, rotate, delete and cable houses on the map being built. A table lists the
 * house kinds, and choosing a row adds a house to the archive's house list. Setup is polled from
 * Update until both ArchiveLevel.currentArchive and MapCreatorManager.currentManager exist. It
 * then wires the table and the touch delegates and rebuilds objects for houses already saved in
 * the archive. A cable takes two steps: addEthernetClick opens a pending Ethernet and blocks
 * selection, then the next tap on another house links it, or cancelEthenetClick discards it. The
 * detail panels and add/remove buttons follow the selected house.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Views;
using Assets.Scripts.TableView;
using Common.Managers;
using HackmeGameUtils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Screens.DarkNet.MapCreator.Managers
{
    public class HouseDetailManager : MovingEthernetsManager, ITableViewDataSource, ITableViewDelegate
    {
        /// <summary>
        /// One entry per table row; the row index is used directly as an index into this list by
        /// createHouse, SizeForRowInTableView and CellForRowInTableView.
        /// </summary>
        private List<HouseData> housesData;

        public TableView tableHouses;
        public GameObject housesContainer;
        public GameObject houseDetail;
        public GameObject infoEthenetPanel;
        public GameObject cancelEthernetPanel;
        public Button addEthernetButton;
        public Button removeEthernetButton;

        /// <summary>
        /// Set by rotateHouse and cleared by the next tapMap call, which then returns early, so the
        /// first map tap after a rotation is ignored.
        /// </summary>
        bool isRotating = false;

        /// <summary>
        /// The pending cable. While it is non-null, tapMap is in linking mode and handles taps only
        /// as attempts to finish it.
        /// </summary>
        Ethernet currentEthernet;

        public SpriteRenderer backgroundMap;

        /// <summary>
        /// Makes trySetup run only once, so the touch delegates and house objects are not added
        /// twice.
        /// </summary>
        private bool isSetuped = false;


        private void initHousesData()
        {
            // The table shows rows in this order. Entries with extra arguments get the manager's
            // passed-level flag and the level number the cell shows when locked. The flag is a
            // bool, so its value at build time is copied.
            housesData = new List<HouseData>()
            {
                new HouseData("img/house/House_1", "Prefabs/Screens/DarkNet/MapCreator/Houses/H1", 110f),
                new HouseData("img/house/House_2", "Prefabs/Screens/DarkNet/MapCreator/Houses/H2", 90f),
                new HouseData("img/Level_4/House_3", "Prefabs/Screens/DarkNet/MapCreator/Houses/H3", 90f),
                new HouseData("img/Promo_2/House_4", "Prefabs/Screens/DarkNet/MapCreator/Houses/H4", 125f),
                new HouseData("img/Level_4/House_5", "Prefabs/Screens/DarkNet/MapCreator/Houses/H5", 90f),
                new HouseData("img/Level_5/House_6", "Prefabs/Screens/DarkNet/MapCreator/Houses/H6", 90f),
                new HouseData("img/Level_4/House_7", "Prefabs/Screens/DarkNet/MapCreator/Houses/H7", 90f),
                new HouseData("img/Level_5/House_8", "Prefabs/Screens/DarkNet/MapCreator/Houses/H8", 90f),
                new HouseData("img/Promo_2/House_9", "Prefabs/Screens/DarkNet/MapCreator/Houses/H9", 120f, MapCreatorManager.currentManager.passedLevel_6, 6),
                new HouseData("img/house/House_10", "Prefabs/Screens/DarkNet/MapCreator/Houses/H10", 110f, MapCreatorManager.currentManager.passedLevel_6, 6),
                new HouseData("img/Level_4/House_11", "Prefabs/Screens/DarkNet/MapCreator/Houses/H11", 110f, MapCreatorManager.currentManager.passedLevel_7, 7),
                new HouseData("img/Level_6/House_12", "Prefabs/Screens/DarkNet/MapCreator/Houses/H12", 120f, MapCreatorManager.currentManager.passedLevel_7, 7),
                new HouseData("img/Level_6/House_13", "Prefabs/Screens/DarkNet/MapCreator/Houses/H13", 90f, MapCreatorManager.currentManager.passedLevel_8, 8),
                new HouseData("img/Level_6/House_14", "Prefabs/Screens/DarkNet/MapCreator/Houses/H14", 130f, MapCreatorManager.currentManager.passedLevel_8, 8),
                new HouseData("img/Level_8/House_15", "Prefabs/Screens/DarkNet/MapCreator/Houses/H15", 120f, MapCreatorManager.currentManager.passedLevel_9, 9),
                new HouseData("img/Level_8/House_16", "Prefabs/Screens/DarkNet/MapCreator/Houses/H16", 90f, MapCreatorManager.currentManager.passedLevel_9, 9),
                new HouseData("img/Level_8/House_17", "Prefabs/Screens/DarkNet/MapCreator/Houses/H17", 100f, MapCreatorManager.currentManager.passedLevel_10, 10),
                new HouseData("img/Level_8/House_18", "Prefabs/Screens/DarkNet/MapCreator/Houses/H18", 110f, MapCreatorManager.currentManager.passedLevel_10, 10),
            };
        }

        // Use this for initialization
        void Start()
        {
            // The "HouseCellId" identifier registered here must match the one
            // CellForRowInTableView dequeues with.
            GameObject prefabCell = UnityEngine.Resources.Load("Prefabs/Screens/DarkNet/MapCreator/HouseCell") as GameObject;
            tableHouses.RegisterPrefabForCellReuseIdentifier(prefabCell, "HouseCellId");
        }

        // Update is called once per frame
        void Update()
        {
            // Polled every frame because the archive and the map creator manager may not exist yet
            // when this object starts.
            if (!isSetuped)
            {
                trySetup();
            }
        }

        private void trySetup()
        {
            // initHousesData reads MapCreatorManager.currentManager's flags, and everything after
            // it reads the archive, so both must be present.
            if (ArchiveLevel.currentArchive != null && MapCreatorManager.currentManager != null)
            {
                initHousesData();

                currentArchive = ArchiveLevel.currentArchive;
                tableHouses.Delegate = this;
                tableHouses.DataSource = this;

                TouchesManager.SharedManager.swipeDelegate += swipeMap;
                TouchesManager.SharedManager.tapDelegate += tapMap;

                isSetuped = true;

                // Builds objects for houses already in the archive, for example a map opened for
                // editing.
                updateData();
            }
        }

        private void updateData()
        {
            // For each saved house: instantiate its prefab at the stored origin, hook its
            // rotate/delete events, and bind the object. Then rebuild every cable's line object,
            // passing the cable's index i, just as addEthernetClick passes the index a new cable
            // will take.
            foreach (House house in currentArchive.data.houses)
            {
                GameObject houseObj = createHouseGameObject(house.prefabPath, house.originPos.unityPos);

                house.rotateHouse += rotateHouse;
                house.deleteHouse += deleteHouse;

                house.updateGameObject(houseObj);

                for (int i = 0; i < house.ethernetLines.Count; i++)
                {
                    house.ethernetLines[i].updateGameObject(Marshrute.createMarshruteGameObject(i, backgroundMap.gameObject));
                    house.ethernetLines[i].createPointsObject(false);
                    house.ethernetLines[i].updateLine();
                }
            }
        }

        /// <summary>
        /// Runs only in House editing mode. In linking mode a tap only tries to finish the cable;
        /// otherwise the base handling runs, then the tapped house is selected.
        /// </summary>
        override protected void tapMap(Vector3 pos)
        {
            if (MapCreatorManager.currentManager.selectedType != TypeEditing.House)
            {
                return;
            }

            if (isRotating)
            {
                isRotating = false;
                return;
            }

            GameObject objTap = TouchesManager.SharedManager.objectInPosition(pos);


            if (currentEthernet != null)
            {
                // The tapped house is found by its game object. If the tap hits empty ground or
                // the selected house itself, nothing happens and linking mode stays on.
                House houseLink = currentArchive.data.houses.Find(obj => obj.linkGameObject == objTap);
                if (houseLink != null && (object)houseLink != selectedObject)
                {

                    // Links are stored as positions in the archive's house list; deleteHouse moves
                    // them when a house is removed.
                    int houseIndex = currentArchive.data.houses.IndexOf(houseLink);
                    int selectedIndex = currentArchive.data.houses.IndexOf((House)selectedObject);

                    // This checks the target house's own lines for a non-boss cable back to the
                    // selected house, and aborts if one is found.
                    if (houseLink.ethernetLines.Find(eth => eth.toHouseIndex == selectedIndex && !eth.toBoss) != null)
                    {
                        return;
                    }

                    currentEthernet.toHouseIndex = houseIndex;

                    // The line gets two points, from the centre of the selected house to the
                    // centre of the target house.
                    currentEthernet.addPoint(selectedObject.linkGameObject.transform.position, false, false);
                    currentEthernet.addPoint(houseLink.linkGameObject.transform.position, false, false);

                    House houseFrom = (House)selectedObject;
                    // The source house owns the new cable; the target knows of it only through
                    // toHouseIndex.
                    houseFrom.ethernetLines.Add(currentEthernet);

                    currentEthernet = null;
                    // Leaves linking mode and swaps the cancel panel back for the info panel, then
                    // refreshes the buttons now that the house has a cable.
                    MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = true;

                    cancelEthernetPanel.SetActive(false);
                    infoEthenetPanel.SetActive(true);
                    updateEthernetButtons();
                }

                return;
            }

            base.tapMap(pos);

            // Selection changes only when something was hit and selection touches are allowed.
            if (objTap != null && MapCreatorManager.currentManager.allowTouchForSelectingMovingObject)
            {
                updateMovingObject(currentArchive.data.houses.Find(obj => obj.linkGameObject == objTap));
                updateSelectedObject(movingObject);
            }
        }

        /// <summary>
        /// Starts linking mode for the selected house. The line object's index is the current cable
        /// count, which is the index the cable takes once added.
        /// </summary>
        public void addEthernetClick()
        {
            House house = (House)selectedObject;
            GameObject lineObj = Marshrute.createMarshruteGameObject(house.ethernetLines.Count, backgroundMap.gameObject);
            currentEthernet = new Ethernet(lineObj);

            MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = false;

            cancelEthernetPanel.SetActive(true);
        }

        public void removeEthernetClick()
        {
            House house = (House)selectedObject;

            // Removes the first cable only. The add button is enabled only while the house has no
            // cables.
            Ethernet eth = house.ethernetLines[0];

            // The line object is deleted before the cable leaves the list, so nothing still refers
            // to it.
            eth.delete();

            house.ethernetLines.Remove(eth);

            updateEthernetButtons();
        }

        public void cancelEthenetClick()
        {
            cancelEthernetPanel.SetActive(false);
            infoEthenetPanel.SetActive(true);

            // Requires a pending cable from addEthernetClick. It deletes that cable's line object
            // and restores selection touches.
            currentEthernet.delete();
            currentEthernet = null;
            MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = true;

            updateEthernetButtons();
        }

        /// <summary>
        /// A drag started on a cell places the chosen house under the current touch, in world
        /// coordinates.
        /// </summary>
        void startDragAndDropHouse(int row, TableViewCell cell)
        {
            createHouse(row, TouchesManager.SharedManager.worldTouchPos());
        }

        /// <summary>
        /// Builds a House bound to a fresh instance of the row's prefab and hooks its events. It
        /// makes the house both moving and selected, then appends it, so its index equals the old
        /// house count.
        /// </summary>
        void createHouse(int row, Vector3 pos)
        {
            string pathPrefab = housesData[row].pathPrefab;

            House house = new House(pathPrefab, createHouseGameObject(pathPrefab, pos));

            house.rotateHouse += rotateHouse;
            house.deleteHouse += deleteHouse;

            updateMovingObject(house);
            updateSelectedObject(movingObject);

            currentArchive.data.houses.Add(house);
        }

        void rotateHouse(House house)
        {
            isRotating = true;

            house.updateRotated(!house.isRotated);
        }

        void deleteHouse(House house)
        {
            // The index is read before the removal because cables elsewhere refer to houses by
            // this position.
            int indexHouse = currentArchive.data.houses.IndexOf(house);

            currentArchive.data.houses.Remove(house);

            house.delete();

            removeSelectedObject();
            removeMovingObject();

            // This runs after the removal: the cables to the houses after this one are moved down
            // by one with them.
            removeEthernetsFromAllHousesAndBosses(indexHouse);
        }

        private void updateEthernetButtons()
        {
            // A selection that is not a house, like no selection, leaves the buttons as they are.
            House house = selectedObject as House;

            if (house != null)
            {
                // Exactly one button is enabled: add when the house has no cable, remove when it
                // has one or more.
                bool hasEthernets = house.ethernetLines.Count > 0;

                addEthernetButton.interactable = !hasEthernets;
                removeEthernetButton.interactable = hasEthernets;
            }
        }

        override public void reset()
        {
            base.reset();

            houseDetail.SetActive(false);
        }

        private GameObject createHouseGameObject(string path, Vector3 pos)
        {
            // Loads the prefab by resource path, places it at pos under housesContainer, and
            // copies the container's sorting layer with order 1, so the house sprite draws in the
            // container's layer.
            GameObject housePrefab = UnityEngine.Resources.Load<GameObject>(path);

            GameObject houseObj = Instantiate(housePrefab, pos, new Quaternion());
            houseObj.transform.parent = housesContainer.transform;

            houseObj.GetComponent<SpriteRenderer>().sortingLayerName = housesContainer.GetComponent<SpriteRenderer>().sortingLayerName;
            houseObj.GetComponent<SpriteRenderer>().sortingOrder = 1;

            return houseObj;
        }

        override protected void updateSelectedObject(ContainerGameObject obj)
        {
            base.updateSelectedObject(obj);

            // The detail panel shows only for a House. The info panel follows activeInHierarchy,
            // so it also stays hidden when a parent of the detail panel is inactive.
            houseDetail.SetActive(selectedObject is House);
            infoEthenetPanel.SetActive(houseDetail.activeInHierarchy);

            updateEthernetButtons();
        }

        override protected void removeSelectedObject()
        {
            base.removeSelectedObject();

            houseDetail.SetActive(false);
        }

        #region ITableViewDataSource

        public void TableViewDidHighlightCellForRow(TableView tableView, int row)
        {

        }

        public void TableViewDidSelectCellForRow(TableView tableView, int row)
        {
            // Selecting a row places the house at the world origin, and it becomes the moving
            // object.
            createHouse(row, new Vector3());
        }

        public int NumberOfRowsInTableView(TableView tableView)
        {
            return housesData.Count;
        }

        public float SizeForRowInTableView(TableView tableView, int row)
        {
            return housesData[row].size;
        }


        public TableViewCell CellForRowInTableView(TableView tableView, int row)
        {
            // Cells are reused, so the name, the drag delegate, the lock state and the image are
            // all set again on every call.
            HouseCell cell = (HouseCell)tableView.ReusableCellForRow("HouseCellId", row);

            cell.name = "Cell " + row;

            cell.delegateCell = startDragAndDropHouse;

            // Locked rows show the level number that unlocks them.
            cell.updateAvailable(housesData[row].available, housesData[row].needLevel);
            cell.image.sprite = ImageCacher.sharedManager.getImageByPath(housesData[row].imageName);

            return cell;
        }




        #endregion

        #region IPrepareForScreenshot

        /// <summary>
        /// Called by MapCreatorManager before the thumbnail capture. It forwards to the base and
        /// then to every cable of every house; screenshotDone undoes the same set afterwards.
        /// </summary>
        public override void prepareForScreenshot()
        {
            base.prepareForScreenshot();

            foreach (House house in currentArchive.data.houses)
            {
                foreach (Ethernet eth in house.ethernetLines)
                {
                    eth.prepareForScreenshot();
                }
            }
        }

        public override void screenshotDone()
        {
            base.screenshotDone();

            foreach (House house in currentArchive.data.houses)
            {
                foreach (Ethernet eth in house.ethernetLines)
                {
                    eth.screenshotDone();
                }
            }
        }

        #endregion
    }
}
