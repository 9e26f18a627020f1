/*
 * Enum with three members: Message is 0, SendEmail 1, and Undefined 2.
 */
using UnityEngine;

namespace Screens.DarkNet.Menu.Models {
	public enum NewType {
		Message,
		SendEmail,
		Undefined
	}
}
