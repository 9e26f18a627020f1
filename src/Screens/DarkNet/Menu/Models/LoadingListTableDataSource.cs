/*
 * Adapts a LoadingList to a TableView, adding one loading row after the items, or before them when
 * inverted, while the list is loaded and more pages may follow. Showing that row calls loadMore,
 * and setting List makes the list's updates reload the table. Item rows are sized by customSizeRow
 * or sizeRow and filled by customUpdateCell.
 */
using Assets.Scripts.TableView;
using System;
using UnityEngine;

namespace Screens.DarkNet.Menu.Models
{
    public class LoadingListTableDataSource<T> : ITableViewDataSource, ITableViewDelegate
    {
        private LoadingList<T> list;
        public Action loadMore;
        private TableView table;
        public float sizeRow;
        public Func<int, float> customSizeRow;
        public string idCell;
		public Action<TableViewCell, int> customUpdateCell;
		public Action<int> selectCell;
        public bool inverted = false;
        private string loadingCellId = "LoadingMoreCellReuseIdentifier";
        public float sizeLoadingCell = 53.1f;
        public LoadingListTableDataSource(GameObject prefabLoadingCell, TableView table)
        {
            // The loading cell is registered under its own id, so the owner registers only the
            // item prefabs.
            table.RegisterPrefabForCellReuseIdentifier(prefabLoadingCell, this.loadingCellId);
            this.table = table;
        }

        /// <summary>
        /// Assigning a list unhooks the previous one, so only the bound list can reload the table.
        /// </summary>
        public LoadingList<T> List
        {
            get
            {
                return this.list;
            }
            set
            {
                if (this.list != null)
                {
                    this.list.updateItems = null;
                }
                this.list = value;
                this.list.updateItems = this.updateItems;
            }
        }

        public int NumberOfRowsInTableView(TableView tableView)
        {
            // With 20 items and more to come this gives 21 rows, the last being the loading row.
            return this.list.items.Count + (this.existMore() ? 1 : 0);
        }

        public float SizeForRowInTableView(TableView tableView, int row)
        {
            if (this.existMore() && row == this.lastIndexRow())
            {
                return this.sizeLoadingCell;
            }
            if (this.customSizeRow != null)
            {
                return this.customSizeRow(row);
            }
            return this.sizeRow;
        }

        private void updateItems()
        {
			this.table.ReloadData();
        }

        private int lastIndexRow() {
            // Inverted lists place the loading row at index 0; otherwise it sits at index Count,
            // just past the last item.
            return this.inverted ? 0 : this.list.items.Count;
        }

        private bool existMore()
        {
            // Before the first page arrives there is no loading row, so the first request must
            // come from the owner.
            return this.list.isLoaded && this.list.existMore;
        }

        public TableViewCell CellForRowInTableView(TableView tableView, int row)
        {
            string idCell = this.idCell;
            if (this.existMore() && row == this.lastIndexRow())
            {
                idCell = this.loadingCellId;
            }

            TableViewCell cell = tableView.ReusableCellForRow(idCell, row);
            cell.name = "Cell " + row;
            if (idCell != this.loadingCellId && this.customUpdateCell != null)
            {
                this.customUpdateCell(cell, row);
            }
            // The loading row asks for more each time it is shown; the owner must ignore repeated
            // requests while one is on its way.
            if (idCell == this.loadingCellId && this.loadMore != null)
            {
                this.loadMore();
            }
            return cell;
        }

		public void TableViewDidHighlightCellForRow(TableView tableView, int row)
		{
		}

		public void TableViewDidSelectCellForRow(TableView tableView, int row)
		{
			// Taps on the loading row are ignored.
			if (this.existMore() && row == this.lastIndexRow()) {
				return;
			}

			if (this.selectCell != null)
			{
				this.selectCell(row);
			}
		}
    }
}
