using Assets.Scripts.TableView;
using UnityEngine;

namespace Screens.LevelMenu.Views
{
	/// <summary>
	/// Named Click though the file says Show; subscribe by this type name.
	/// </summary>
	public delegate void LevelDescriptionCellClickDelegate(int row, TableViewCell cell);
}
