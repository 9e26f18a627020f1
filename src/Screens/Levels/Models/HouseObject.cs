/*
 * Plain container of two GameObject lists, windows and lines, both created empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Screens.Levels.Models
{
	public class HouseObject
	{
		public List<GameObject> 	windows = new List<GameObject> ();
		public List<GameObject> 	lines = new List<GameObject> ();
    }
}
