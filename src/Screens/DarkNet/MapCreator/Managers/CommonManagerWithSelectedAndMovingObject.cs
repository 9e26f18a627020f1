/*
 * Base for map editor managers that track one selected object and one moving object. A tap clears
 * the moving object, and also the selection unless the pointer is over UI. Swipes drag the moving
 * object to the world touch position. Setting a moving object turns off camera swiping, and
 * clearing it turns swiping back on. Subclasses subscribe tapMap and swipeMap, and OnDestroy
 * unsubscribes them.
 */
using Common.Managers;
using Screens.DarkNet.MapCreator.Models;
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Managers {
	public class CommonManagerWithSelectedAndMovingObject : MonoBehaviour {
		protected ContainerGameObject selectedObject, movingObject;
		protected ArchiveLevel currentArchive;

		// Use this for initialization
		void Start () {
		
		}
		#region delegate touches
		protected virtual void OnDestroy() {
			TouchesManager.SharedManager.swipeDelegate -= swipeMap;
			TouchesManager.SharedManager.tapDelegate -= tapMap;
		}

		/// <summary>
		/// A press on a UI button is ignored entirely. Other UI still clears the moving object but
		/// keeps the selection.
		/// </summary>
		protected virtual void tapMap(Vector3 pos) {
			if (HackmeGameUtils.Utils.isPointerOverUIButton ()) {
				return;
			}
			if (MapCreatorManager.currentManager.allowTouchForSelectingMovingObject) {
				this.removeMovingObject ();
				if (!HackmeGameUtils.Utils.isPointerOverUIObject()) {
					this.removeSelectedObject ();
				}
			}
		}

		protected void removeMovingObject() {
			this.movingObject = null;
			if (CameraManager.currentManager != null) {
				CameraManager.currentManager.disableSwipe = false;	
			}
		}

		protected void updateMovingObject(ContainerGameObject obj) {
			this.movingObject = obj;
			if (CameraManager.currentManager != null) {
				// Turns off camera swiping so a drag moves the object instead of the camera.
				CameraManager.currentManager.disableSwipe = true;		
			}
		}

		protected virtual void swipeMap(float x, float y) {
			if (this.movingObject != null) {
				Vector3 worldTouches = TouchesManager.SharedManager.worldTouchPos();
				// Takes z from selectedObject, so this needs the selected object to be set
				// whenever a moving object is.
				this.movingObject.linkGameObject.transform.position = new Vector3 (worldTouches.x, worldTouches.y, this.selectedObject.linkGameObject.transform.position.z);
				this.movingObject.updateCoordinates ();
			}
		}
		#endregion
		protected virtual void updateSelectedObject(ContainerGameObject obj) {
			// Runs through the virtual removeSelectedObject, so the previous object is deselected
			// and any subclass cleanup runs before the new one is set.
			this.removeSelectedObject ();
			this.selectedObject = obj;
			if (this.selectedObject != null) {
				this.selectedObject.setSelected (true);				
			}

		}

		protected virtual void removeSelectedObject() {
			if (this.selectedObject != null) {
				this.selectedObject.setSelected (false);
			}
			this.selectedObject = null;

		}

		public virtual void reset() {
			this.removeMovingObject ();
			this.removeSelectedObject ();
		}

		public virtual void prepareForScreenshot() {
			this.removeMovingObject ();
			this.removeSelectedObject ();
		}

		public virtual void screenshotDone() {
		}
	}
}
