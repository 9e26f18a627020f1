using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Models
{
	/// <summary>
	/// A position that can be saved and sent, where Vector3 cannot.
	/// </summary>
	[Serializable]
	public class MyVector
	{
		public float x;
		public float y;
		public float z;

		public MyVector (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		[JsonIgnore]
		public Vector3 unityPos {
			get {
				return new Vector3 (this.x, this.y, this.z);
			}
		}
	}
}
