/*
 * Callback taking a table row index and its TableViewCell, for the boss views.
 */
using Assets.Scripts.TableView;
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Views.Bosses {
	public delegate void TableCellActionDelegate(int row, TableViewCell cell);
}
