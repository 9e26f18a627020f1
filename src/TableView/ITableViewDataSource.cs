namespace Assets.Scripts.TableView
{
    /// <summary>
    /// What a TableView shows: the number of rows, the size of each row and the cell of each row.
    /// </summary>
    public interface ITableViewDataSource
    {
        int NumberOfRowsInTableView(TableView tableView);

        /// <summary>
        /// The height of the row, in the units of the view's RectTransform.
        /// </summary>
        float SizeForRowInTableView(TableView tableView, int row);

        /// <summary>
        /// The cell that shows the row, usually taken from tableView.ReusableCellForRow and filled
        /// with the row's data.
        /// </summary>
        TableViewCell CellForRowInTableView(TableView tableView, int row);
    }
}
