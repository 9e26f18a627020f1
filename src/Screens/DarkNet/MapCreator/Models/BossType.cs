/*
 * Declares the boss kinds; BossEthernet is the only member, value 0.
 */
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Models {
	public enum BossType {
		BossEthernet,
	}
}
