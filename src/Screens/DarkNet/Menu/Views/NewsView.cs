/*
 * Feeds a table with a paged news feed, itself acting as data source. Start loads one prefab per
 * name in idCells, registers each under that name and keeps a hidden instance of each for
 * measuring. It then registers the loading-more cell and attaches itself before the first page is
 * requested. While more news exists, row 0 is a loading row whose display asks for the next page,
 * and every item row is shifted down by one. isLoading keeps one request in flight at a time.
 */
using UnityEngine;
using Assets.Scripts.TableView;
using System.Collections.Generic;
using Common.Managers.Net;
using Screens.DarkNet.Menu.Models;

namespace Screens.DarkNet.Menu.Views {
    public class NewsView : MonoBehaviour, ITableViewDataSource {
        public TableView tableView;

        private LoadingList<New> currentList = new LoadingList<New>();

        /// <summary>
        /// Hidden cell instances in the same order as idCells, passed to each type's height
        /// measurement.
        /// </summary>
        private List<NewCell> prefabs = new List<NewCell>();

        /// <summary>
        /// Set while a page is on its way, so a loading row shown again asks for it only once.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// The position in this list must match the numeric news data type, because both cell
        /// lookup and measuring index it with that value.
        /// </summary>
        private List<string> idCells = new List<string>{"MessageCell", "SendemailCell"};

        void Start() {

            List<GameObject> allPrefabs = new List<GameObject>();

            for(int i = 0;i < idCells.Count;i++){
                allPrefabs.Add(Resources.Load<GameObject>("Prefabs/Screens/DarkNet/Menu/NewCells/" + idCells[i]));
            }

            for(int i = 0;i < idCells.Count;i++){
                this.tableView.RegisterPrefabForCellReuseIdentifier(allPrefabs[i], idCells[i]);
            }

            for(int i = 0;i < idCells.Count;i++){
                this.prefabs.Add(Instantiate(allPrefabs[i], tableView.transform, true).GetComponent<NewCell>());
                this.prefabs[i].gameObject.SetActive(false);
            }
            // The identifier must match the one used for row 0 in CellForRowInTableView.
            this.tableView.RegisterPrefabForCellReuseIdentifier(Resources.Load("Prefabs/CommonViews/LoadingMoreCell") as GameObject, "LoadingMoreCellId");

            this.tableView.DataSource = this;

            this.loadNews();

        }

        void loadNews() {
            if (this.isLoading) {
                return;
            }
            this.isLoading = true;

            this.showLoadingIndicatorIfNeed();

            // The offset is the number of items already held, so each request continues after
            // them.
            NetNewsManager.SharedManager.getNews(currentList.items.Count,
            (List<New> res) => {
                this.isLoading = false;
                currentList.addItems(res, true);

                this.showLoadingIndicatorIfNeed();

                tableView.ReloadData();
                // Scrolls to row index Count; while a loading row occupies row 0, rows run from 0
                // to Count, so this is the last row.
                tableView.SetPosition(tableView.PositionForRow(currentList.items.Count));
            },

            (exc) => {
                this.isLoading = false;
                this.showLoadingIndicatorIfNeed();

                HackmeGameUtils.ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                HackmeGameUtils.ProgressIndicatorManager.SharedManager.showErrorView(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
            });
        }
        void showLoadingIndicatorIfNeed() {
            // The indicator stays up while the first page is on its way; it goes once the list is
            // loaded or the request has failed.
            if (!currentList.isLoaded && this.isLoading) {

                HackmeGameUtils.ProgressIndicatorManager.SharedManager.showLoadingIndicator((RectTransform)tableView.gameObject.transform);
            } else {

                HackmeGameUtils.ProgressIndicatorManager.SharedManager.hideLoadingIndicator(tableView.gameObject);
            }
        }

        /// <summary>
        /// Also requires isLoaded, so no loading row appears before the first page has arrived.
        /// </summary>
        bool existMore() {
            return this.currentList.isLoaded && this.currentList.existMore;
        }

        public int NumberOfRowsInTableView(TableView tableView) {
            // With 20 items and more to load there are 21 rows.
            return currentList.items.Count + (this.existMore() ? 1 : 0);
        }

        public float SizeForRowInTableView(TableView tableView, int row) {
            if (row == 0 && this.existMore()) {
                // The loading row has a fixed height of 53.
                return 53;
            } else {
                // Shifts past the loading row: with it present, row 5 shows item 4.
                New currentNew = currentList.items[row - (this.existMore() ? 1 : 0)];

                // Looks up the cell type registered for this item's data type and calls its static
                // heightOfContent by reflection with the item and the matching hidden instance, so
                // that method must accept those two arguments.
                var method = New.newDataCells[(int)currentNew.data.type].GetMethod("heightOfContent");

                return (float)method.Invoke(null, new object[]{currentNew, this.prefabs[(int)currentNew.data.type]});
            }
        }

        public TableViewCell CellForRowInTableView(TableView tableView, int row) {

            if (row == 0 && this.existMore()) {
                TableViewCell cell = tableView.ReusableCellForRow("LoadingMoreCellId", row);
                // Showing the loading row triggers the next page; isLoading stops repeats while it
                // is on screen.
                this.loadNews();
                return cell;
            } else {
                New currentNew = this.currentList.items[row - (this.existMore() ? 1 : 0)];

				NewCell cell = (NewCell)tableView.ReusableCellForRow(this.idCells[(int)currentNew.data.type], row);
                // Renames the reused cell after its current row.
                cell.name = "Cell " + row;

				cell.updateContent(currentNew);

                return cell;
            }
        }
    }
}
