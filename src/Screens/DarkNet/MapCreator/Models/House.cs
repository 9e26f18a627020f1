/*
 * A house placed on the map and linked to a scene object. Each updateGameObject finds the Frame
 * child with its Close and Rotate buttons and the Delete child. It hooks their pointer events to
 * the deleteHouse, rotateHouse and removeEthernet callbacks. Selection shows the frame instead of
 * tinting the sprite, and delete destroys the house together with the cables it owns. prefabPath,
 * isRotated and the cables are serialized. The callbacks, the frame and the button are rebuilt at
 * run time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HackmeGameUtils;
using Common.Models;
using UnityEngine.EventSystems;

namespace Screens.DarkNet.MapCreator.Models
{
	[Serializable]
	public class House : ContainerGameObject
	{
		public string prefabPath;
		[NonSerialized]
		public HouseAction deleteHouse = null;
		[NonSerialized]
		public HouseAction rotateHouse = null;
		[NonSerialized]
		public HouseAction removeEthernet = null;
		public bool isRotated = false;

		public List<Ethernet> ethernetLines = new List<Ethernet> ();
		[NonSerialized]
		private bool canRotate = true;

		[NonSerialized]
		private GameObject frameSelected;
		[NonSerialized]
		public GameObject removeEthernetButton;

		/// <summary>
		/// The object must have children named Frame and Delete, and Frame needs Close and Rotate,
		/// or setup fails. The base constructor sets it up through updateGameObject.
		/// </summary>
		public House (string prefabPath, GameObject obj) : base(obj)
		{
			this.prefabPath = prefabPath;
		}

		/// <summary>
		/// Leaves the house unlinked; calling updateGameObject later runs setup.
		/// </summary>
		public House () : base ()
		{
			
		}

		private void setup ()
		{
			this.frameSelected = HackmeGameUtils.Utils.childrenGameObjects (this.linkGameObject)
				.Find (o => o.name == "Frame");
			List<GameObject> frameChildren = HackmeGameUtils.Utils.childrenGameObjects (this.frameSelected);
			EventTrigger triggerClose = frameChildren.Find (o => o.name == "Close").GetComponent<EventTrigger> ();
			EventTrigger.Entry entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener (delegate(BaseEventData data) {
				// The callbacks are read at click time, so managers may set them after setup; a
				// null callback makes the button do nothing.
				if (this.deleteHouse != null) {
					this.deleteHouse(this);
				}
			});
			triggerClose.triggers.Add (entry);

			EventTrigger triggerRotate = frameChildren.Find (o => o.name == "Rotate").GetComponent<EventTrigger> ();
			entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener (delegate(BaseEventData data) {
				// The first press rotates and clears canRotate, and further presses are ignored
				// until a pointer up or exit on the button.
				if (this.rotateHouse != null && this.canRotate) {
					this.rotateHouse(this);
				}
				this.canRotate = false;
			});
			triggerRotate.triggers.Add (entry);

			entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.PointerUp;
			entry.callback.AddListener (delegate(BaseEventData data) {
				this.canRotate = true;
			});
			triggerRotate.triggers.Add (entry);

			entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.PointerExit;
			entry.callback.AddListener (delegate(BaseEventData data) {
				this.canRotate = true;
			});
			triggerRotate.triggers.Add (entry);
			// The frame starts hidden and is shown only while the house is selected.
			this.frameSelected.SetActive (false);

			this.removeEthernetButton = HackmeGameUtils.Utils.childrenGameObjects (this.linkGameObject)
				.Find (o => o.name == "Delete");
			EventTrigger triggerDelete = this.removeEthernetButton.GetComponent<EventTrigger> ();
			entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener (delegate(BaseEventData data) {
				if(this.removeEthernet != null) {
					this.removeEthernet(this);
				}
			});
			triggerDelete.triggers.Add (entry);
		}

		public override void updateGameObject (GameObject obj)
		{
			base.updateGameObject (obj);
			// setup runs after the base call because it needs linkGameObject. Each call adds new
			// listeners to the triggers of the given object.
			this.setup ();
		}

		public void updateRotated (bool isRotated)
		{
			this.isRotated = isRotated;
			if (this.frameSelected != null) {
				// isRotated picks one of two fixed rotations, applied to the frame when it exists
				// and always to the house object.
				this.frameSelected.transform.rotation = new Quaternion(0, isRotated ? 180 : 0, 0, 0);
			}
			this.linkGameObject.transform.rotation = new Quaternion(0, isRotated ? 180 : 0, 0, 0);;
		}

		public override void delete ()
		{
			base.delete ();
			// Only the cables owned by this house are destroyed here; cables from other houses
			// aimed at it are handled by removeEthernetsFromAllHousesAndBosses.
			foreach (Ethernet line in ethernetLines) {
				line.delete ();
			}
		}

		public override void setSelected (bool isSelected, Color selectedColor)
		{
			// Selection only shows or hides the frame; the colour argument is not used.
			this.frameSelected.SetActive (isSelected);
		}
	}
}
