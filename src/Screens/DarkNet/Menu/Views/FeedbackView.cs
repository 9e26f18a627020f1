/*
 * Shows a paged list of rates for one archived level in a table, and opens a spam report for any
 * one of them. Start registers the cell prefab and wraps ratesList in a
 * LoadingListTableDataSource. It hooks in cell filling, row heights measured on a hidden cell, and
 * a load-more call. updateArchive resets the list and asks for the first page. loadRates requests
 * each page from the count already held. isLoading keeps one request in flight at a time, and both
 * callbacks clear it and refresh the loading indicator.
 */
using System.Collections.Generic;
using HackmeGameUtils;
using UnityEngine;
using Assets.Scripts.TableView;
using UnityEngine.UI;
using Screens.DarkNet.CustomMap.Models;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.Menu.Models;

namespace Screens.DarkNet.Menu.Views {
    public class FeedbackView : MonoBehaviour {
        public TableView tableView;
        public SpamView spamView;

        private ArchiveLevel currentArchive;
        private LoadingListTableDataSource<Rate> dataSource;
        private LoadingList<Rate> ratesList = new LoadingList<Rate>();

        /// <summary>
        /// A hidden instance of the feedback cell prefab, used only to measure row heights; it
        /// stays inactive between measurements.
        /// </summary>
        private RateCell exCell;

        /// <summary>
        /// Set while a page is on its way, so a loading row shown again asks for it only once.
        /// </summary>
        private bool isLoading;

        public void closeClick() {
            this.gameObject.SetActive(false);
        }

        void Start() {
            GameObject prefab = Resources.Load("Prefabs/Screens/DarkNet/Menu/FeedbackCell") as GameObject;

            GameObject newGo = Instantiate(prefab, tableView.transform, true);

            this.exCell = newGo.GetComponent<RateCell>();

            this.exCell.gameObject.SetActive(false);

            this.tableView.RegisterPrefabForCellReuseIdentifier(prefab, "RatesCellReuseIdentifier");

            // Runs before the data source exists, and shows the indicator only if a request from
            // updateArchive is already under way.
            this.showLoadingIndicatorIfNeed();

            this.dataSource = new LoadingListTableDataSource<Rate>(Common.Views.LoadingMoreCell.prefabCell(), tableView);
            this.dataSource.List = this.ratesList;
			this.dataSource.idCell = "RatesCellReuseIdentifier";

            this.dataSource.sizeRow = 50;

            this.dataSource.customUpdateCell = delegate(TableViewCell customCell, int row) {
                RateCell currentCell = (RateCell)customCell;
                currentCell.updateContent(this.ratesList.items[row]);

                // Set on every update because cells are reused, so the delegate always reaches
                // this view's showSpam with the cell's current row.
                currentCell.spamDelegate = this.showSpam;
            };

            this.dataSource.customSizeRow = delegate(int row) {
                // Height comes from laying out this rate's comment in the hidden exCell, so longer
                // comments give taller rows.
                return RateCell.heightOfContent(this.ratesList.items[row], exCell);

            };

            // The data source calls this when more is wanted; loadRates ignores it while a page is
            // still pending.
            this.dataSource.loadMore = () => { this.loadRates(); };

            this.tableView.DataSource = this.dataSource;

        }

        public void updateArchive(ArchiveLevel archive) {
            currentArchive = archive;

            ratesList.reset();
            // The new level pages from its start, whatever the last one still waits for.
            isLoading = false;

            this.loadRates();


            // DataSource is still null when this runs before Start has attached it, so the reload
            // is skipped.
            if (tableView.DataSource != null) {
                tableView.ReloadData();
            }
        }

        private void showSpam(int row){
            // Marks the report target as "rate" followed by the rate's id, so SpamView sends the
            // claim against that one rate of the current archive.
            Rate currentRate = ratesList.items[row];

            spamView.currentArchive = currentArchive;
            spamView.field = "rate"+currentRate._id;

            spamView.gameObject.SetActive(true);
        }

        private void loadRates() {
            if (this.isLoading) {
                return;
            }
            this.isLoading = true;

            this.showLoadingIndicatorIfNeed();

            // The offset is the number of rates already held, so with 20 loaded the next request
            // starts at 20.
            Common.Managers.Net.NetLevelManager.SharedManager.getRates(this.currentArchive, this.ratesList.items.Count,
            (List<Rate> res) => {
                this.isLoading = false;
                this.ratesList.addItems(res, false);

                this.showLoadingIndicatorIfNeed();
            },

            (exc) => {
                this.isLoading = false;

                this.showLoadingIndicatorIfNeed();

                // Hides any global indicator before showing the localized server error.
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator();
                ProgressIndicatorManager.SharedManager.showErrorView(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.server"), Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("common.errors.unknown"));
            });
        }

        void showLoadingIndicatorIfNeed() {
            // Guards against the public table reference being unassigned.
            if (this.tableView == null) {
                return;
            }

            if (!ratesList.isLoaded && this.isLoading) {

                ProgressIndicatorManager.SharedManager.showLoadingIndicator((RectTransform)tableView.gameObject.transform);
            } else {

                // The indicator stays up while the first page is on its way; it goes once the
                // list is loaded or the request has failed.
                ProgressIndicatorManager.SharedManager.hideLoadingIndicator(tableView.gameObject);
            }
        }
    }
}
