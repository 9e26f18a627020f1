namespace Assets.Scripts.TableView
{
    /// <summary>
    /// Told when a row of a TableView is highlighted (pressed) or selected (tapped).
    /// </summary>
    public interface ITableViewDelegate
    {
        void TableViewDidHighlightCellForRow(TableView tableView, int row);

        void TableViewDidSelectCellForRow(TableView tableView, int row);
    }
}
