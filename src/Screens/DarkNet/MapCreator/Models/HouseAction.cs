/*
 * Callback signature that receives one House, declared as a map creator model.
 */
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Models {
	public delegate void HouseAction(House house);
}
