/*
 * A cable is a route drawn in the infected blue with width 0.05, plus its target. toHouseIndex
 * indexes houses, or bosses when toBoss is true, and -1 means no target is set yet.
 */
using System;
using UnityEngine;
using Common.Managers;

namespace Screens.DarkNet.MapCreator.Models
{
	[Serializable]
	public class Ethernet : Marshrute
	{
		public bool toBoss = false;
		public int toHouseIndex = -1;

		public Ethernet (GameObject obj) : base(obj)
		{
			this.setup ();
		}

		public Ethernet () : base()
		{
			this.setup ();
		}

		protected override void setup ()
		{
			this.color = Colors.ManBlueInfected;
			this.width = 0.05f;
		}
	}
}
