using Assets.Scripts.TableView;
using UnityEngine;

namespace Screens.LevelMenu.Views
{
	/// <summary>
	/// Called with the row and the cell whose image is tapped.
	/// </summary>
	public delegate void LevelDescriptionCellClickDelegate(int row, TableViewCell cell);
}
