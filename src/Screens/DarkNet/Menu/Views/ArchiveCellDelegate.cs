/*
 * Callback for archive cells that receives only an integer row id.
 */
using UnityEngine;

namespace Screens.DarkNet.Menu.Views 
{
	public delegate void ArchiveCellDelegate(int rowId);
}
