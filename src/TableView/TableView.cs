using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.TableView
{
    /// <summary>
    /// A vertical list of rows. ReloadData asks the data source for the rows, their sizes and
    /// their cells, and lays every row's cell out under the view, top to bottom. Cells are made from
    /// the prefabs registered by identifier and reused by that identifier once no row uses them.
    /// </summary>
    public class TableView : MonoBehaviour
    {
        private ITableViewDataSource dataSource;

        /// <summary>
        /// Set by a new data source or a ReloadData asked for during a reload: the view reloads
        /// in its next Update.
        /// </summary>
        private bool reloadNeeded;
        private bool reloading;

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Every cell the view has made, in rows or waiting for reuse.
        /// </summary>
        private readonly List<TableViewCell> madeCells = new List<TableViewCell>();

        private readonly List<TableViewCell> rowCells = new List<TableViewCell>();
        private readonly List<float> rowSizes = new List<float>();

        /// <summary>
        /// The distance from the top of row 0 to the top of each row, and one more entry: the end
        /// of the last row.
        /// </summary>
        private readonly List<float> rowTops = new List<float> { 0 };

        /// <summary>
        /// How far the rows are scrolled up: the distance from the top of row 0 to the top of the
        /// view.
        /// </summary>
        private float position;

        /// <summary>
        /// The rows are loaded from a new data source in the view's next Update, so the owner can
        /// finish setting it up first; ReloadData loads them at once.
        /// </summary>
        public ITableViewDataSource DataSource
        {
            get
            {
                return this.dataSource;
            }
            set
            {
                this.dataSource = value;
                this.reloadNeeded = true;
            }
        }

        public ITableViewDelegate Delegate { get; set; }

        void Update()
        {
            if (this.reloadNeeded)
            {
                this.ReloadData();
            }
        }

        /// <summary>
        /// ReusableCellForRow makes the cells for this identifier from this prefab, under the view.
        /// </summary>
        public void RegisterPrefabForCellReuseIdentifier(GameObject prefab, string identifier)
        {
            this.prefabs[identifier] = prefab;
        }

        /// <summary>
        /// A cell for the row: one made for this identifier that no row uses (the one that showed
        /// this row before, if it is free), else a new one from the registered prefab.
        /// </summary>
        public TableViewCell ReusableCellForRow(string identifier, int row)
        {
            this.madeCells.RemoveAll(c => c == null);

            TableViewCell cell = this.madeCells.Find(c => c.identifier == identifier && c.RowNumber == row && !this.rowCells.Contains(c));
            if (cell == null)
            {
                cell = this.madeCells.Find(c => c.identifier == identifier && !this.rowCells.Contains(c));
            }
            if (cell == null)
            {
                cell = this.makeCell(identifier);
            }

            cell.RowNumber = row;
            cell.gameObject.SetActive(true);
            return cell;
        }

        /// <summary>
        /// Asks the data source for every row and its cell, lays the cells out and hides the cells
        /// no row uses. Without a data source the view has no rows.
        /// </summary>
        public void ReloadData()
        {
            // A data source that reloads while it hands out cells is answered in the next Update.
            if (this.reloading)
            {
                this.reloadNeeded = true;
                return;
            }
            this.reloadNeeded = false;
            this.reloading = true;
            try
            {
                this.rowCells.Clear();
                this.rowSizes.Clear();
                this.rowTops.RemoveRange(1, this.rowTops.Count - 1);

                int count = this.dataSource == null ? 0 : this.dataSource.NumberOfRowsInTableView(this);
                for (int row = 0; row < count; row++)
                {
                    float size = this.dataSource.SizeForRowInTableView(this, row);
                    this.rowSizes.Add(size);
                    this.rowTops.Add(this.rowTops[row] + size);
                }
                this.position = this.clampPosition(this.position);

                for (int row = 0; row < count; row++)
                {
                    TableViewCell cell = this.dataSource.CellForRowInTableView(this, row);
                    this.rowCells.Add(cell);
                    if (cell != null)
                    {
                        cell.RowNumber = row;
                        this.place(cell, row);
                        cell.Display();
                    }
                }

                foreach (TableViewCell cell in this.madeCells)
                {
                    if (cell != null && !this.rowCells.Contains(cell))
                    {
                        cell.gameObject.SetActive(false);
                    }
                }
            }
            finally
            {
                this.reloading = false;
            }
        }

        /// <summary>
        /// The scroll position that brings the top of the row to the top of the view: the sizes of
        /// the rows above it added up. A row past the last gives the end of the rows.
        /// </summary>
        public float PositionForRow(int row)
        {
            return this.rowTops[Math.Max(0, Math.Min(row, this.rowSizes.Count))];
        }

        /// <summary>
        /// Scrolls the rows to this position, kept between the top of the rows and the point where
        /// the last row ends at the bottom of the view.
        /// </summary>
        public void SetPosition(float position)
        {
            this.position = this.clampPosition(position);
            for (int row = 0; row < this.rowCells.Count; row++)
            {
                if (this.rowCells[row] != null)
                {
                    this.place(this.rowCells[row], row);
                }
            }
        }

        /// <summary>
        /// Highlights the row: its cell's SetHighlighted, then the delegate.
        /// </summary>
        public void HighlightRow(int row)
        {
            TableViewCell cell = this.cellAt(row);
            if (cell == null)
            {
                return;
            }
            cell.SetHighlighted();
            if (this.Delegate != null)
            {
                this.Delegate.TableViewDidHighlightCellForRow(this, row);
            }
        }

        /// <summary>
        /// Selects the row: its cell's SetSelected, then the delegate.
        /// </summary>
        public void SelectRow(int row)
        {
            TableViewCell cell = this.cellAt(row);
            if (cell == null)
            {
                return;
            }
            cell.SetSelected();
            if (this.Delegate != null)
            {
                this.Delegate.TableViewDidSelectCellForRow(this, row);
            }
        }

        private TableViewCell cellAt(int row)
        {
            if (row < 0 || row >= this.rowCells.Count)
            {
                return null;
            }
            return this.rowCells[row];
        }

        private TableViewCell makeCell(string identifier)
        {
            GameObject prefab;
            if (!this.prefabs.TryGetValue(identifier, out prefab))
            {
                throw new ArgumentException("No prefab is registered for the cell reuse identifier " + identifier);
            }

            GameObject cellObject = Instantiate(prefab, this.transform);
            TableViewCell cell = cellObject.GetComponent<TableViewCell>();
            if (cell == null)
            {
                Destroy(cellObject);
                throw new InvalidOperationException("The prefab registered for " + identifier + " has no TableViewCell");
            }

            cell.identifier = identifier;
            this.madeCells.Add(cell);
            return cell;
        }

        /// <summary>
        /// Puts the cell in its row: anchoredPosition.y is the distance from the top of the view
        /// down to the top of the row (negative below the top), sizeDelta.y the row's size.
        /// </summary>
        private void place(TableViewCell cell, int row)
        {
            RectTransform rect = (RectTransform)cell.transform;
            rect.anchoredPosition = new Vector2(0, this.position - this.rowTops[row]);
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, this.rowSizes[row]);
        }

        private float clampPosition(float position)
        {
            RectTransform view = this.transform as RectTransform;
            float viewSize = view == null ? 0 : view.sizeDelta.y;
            float end = Math.Max(0, this.rowTops[this.rowSizes.Count] - viewSize);
            return Math.Max(0, Math.Min(position, end));
        }
    }
}
