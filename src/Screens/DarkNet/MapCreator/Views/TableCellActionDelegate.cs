/*
 * Callback taking a row index and its TableViewCell; separate from the Bosses delegate.
 */
using Assets.Scripts.TableView;
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Views {
	public delegate void TableCellActionDelegate(int row, TableViewCell cell);
}
