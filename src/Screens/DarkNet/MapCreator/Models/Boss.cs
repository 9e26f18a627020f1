using System;
using Newtonsoft.Json;
using UnityEngine;
using HackmeGameUtils;
using Screens.DarkNet.MapCreator.Models.Bosses;
using Screens.DarkNet.CustomMap.Managers.Bosses;

namespace Screens.DarkNet.MapCreator.Models
{
	/// <summary>
	/// A placed boss: a house of the map creator that carries the settings of its boss type.
	/// </summary>
	[Serializable]
	public class Boss : House
	{
		/// <summary>
		/// The settings class of each boss type, indexed by the BossType value.
		/// </summary>
		public static readonly Type[] bossDataTypes = { typeof(EthernetBossData) };

		/// <summary>
		/// The component that plays each boss type in a custom level, indexed by the BossType
		/// value.
		/// </summary>
		public static readonly Type[] bossDataComponents = { typeof(BossEthernetManager) };

		[JsonConverter (typeof(BossConverter))]
		public BossData data;

		public Boss (string prefabPath, GameObject obj) : base(prefabPath, obj)
		{
			this.data = new EthernetBossData ();
		}

		/// <summary>
		/// Used when loading.
		/// </summary>
		public Boss () : base ()
		{
		}
	}
}
