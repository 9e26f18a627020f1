/*
 * Serializable flag that records whether a secret is opened; it starts false.
 */
using System;
namespace Common.Models {
	[Serializable]
	public class Secret{
		public bool isOpened;
	}
}
