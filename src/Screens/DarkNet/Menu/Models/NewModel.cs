/*
 * Shapes one news entry: its language and a payload read through NewsConverter. Two arrays of
 * equal length list the payload types and the cell view types, with the base NewData and
 * MessageCell at index 0 and SendEmailData and SendEmailCell at index 1.
 */
using System;
using HackmeGameUtils;
using Newtonsoft.Json;

namespace Screens.DarkNet.Menu.Models
{
	[Serializable]
	public class New
	{
		public string lang;
		[JsonConverter(typeof(NewsConverter))]
		public NewData data;

		public static Type[] newDataTypes = { typeof(NewData), typeof(NewDatas.SendEmailData) };
		public static Type[] newDataCells = { typeof(Views.NewCells.MessageCell), typeof(Views.NewCells.SendEmailCell) };
	}

	[Serializable]
	public class NewData
	{
		public NewType type;
		public string message;
		public string title;
	}
}

namespace Screens.DarkNet.Menu.Models.NewDatas
{
	[Serializable]
	public class SendEmailData : NewData
	{
		/// <summary>
		/// Adds the fields for an email entry on top of the base message and title.
		/// </summary>
		public string email;
		public string subject;
		public string textButton;
	}
}
