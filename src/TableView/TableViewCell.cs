using UnityEngine;

namespace Assets.Scripts.TableView
{
    /// <summary>
    /// Base of the cells a TableView shows. The view makes cells from the prefabs registered with
    /// it, reuses them by the identifier they were registered under and gives each its row.
    /// </summary>
    public abstract class TableViewCell : MonoBehaviour
    {
        /// <summary>
        /// The identifier the table made this cell for.
        /// </summary>
        internal string identifier;

        /// <summary>
        /// The identifier the cell's class goes by. The view itself reuses a cell by the identifier
        /// its prefab was registered under, which need not be this one.
        /// </summary>
        public abstract string ReuseIdentifier { get; }

        /// <summary>
        /// The row the cell shows or last showed; -1 before the cell is given a row.
        /// </summary>
        public int RowNumber { get; internal set; } = -1;

        /// <summary>
        /// Called by the view when the cell's row is highlighted.
        /// </summary>
        public abstract void SetHighlighted();

        /// <summary>
        /// Called by the view when the cell's row is selected.
        /// </summary>
        public abstract void SetSelected();

        /// <summary>
        /// Called by the view each time it lays the cell out in its row, after RowNumber is set.
        /// </summary>
        public abstract void Display();
    }
}
