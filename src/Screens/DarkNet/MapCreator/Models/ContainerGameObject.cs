/*
 * Wraps a scene object for the map editor together with its sprite renderer and position. Only
 * originPos is serialized. The link, the renderer and pos must be restored through
 * updateGameObject after loading, before any method that uses them. Subclasses override the hooks
 * for setup, selection, deletion and hiding during screenshots.
 */
using System;
using UnityEngine;
using Common.Managers;
namespace Screens.DarkNet.MapCreator.Models
{
	[Serializable]
	public class ContainerGameObject
	{
		public MyVector originPos;
		[NonSerialized]
		public Vector3 pos;
		[NonSerialized]
		public GameObject linkGameObject;
		[NonSerialized]
		public SpriteRenderer spriteRenderer;

		public ContainerGameObject (GameObject obj)
		{
			this.updateGameObject (obj);
		}

		/// <summary>
		/// Leaves the object unlinked, so updateGameObject must be called before any use of
		/// linkGameObject or spriteRenderer.
		/// </summary>
		public ContainerGameObject ()
		{
		}

		public virtual void updateGameObject (GameObject obj)
		{
			this.linkGameObject = obj;
			this.spriteRenderer = obj.GetComponent<SpriteRenderer> ();

			this.updateCoordinates ();
		}

		public virtual void updateCoordinates ()
		{
			// Copies the current transform position into both fields, so it must be called after
			// the object moves for the saved position to follow.
			this.pos = this.linkGameObject.transform.position;
			this.originPos = new MyVector (this.pos.x, this.pos.y, this.pos.z);
		}

		public void setSelected (bool isSelected)
		{
			this.setSelected (isSelected, Colors.ManOrangeVirus);
		}

		public virtual void delete ()
		{
			if (this.linkGameObject != null) {
				GameObject.Destroy (this.linkGameObject);
			}
		}

		public virtual void setSelected (bool isSelected, Color selectedColor)
		{
			if (isSelected) {
				// Selection tints the sprite material; deselecting always resets it to white.
				this.spriteRenderer.material.color = selectedColor;
			} else {
				this.spriteRenderer.material.color = Color.white;
			}
		}

		public virtual void prepareForScreenshot ()
		{
			this.spriteRenderer.enabled = false;
		}

		public virtual void screenshotDone ()
		{
			this.spriteRenderer.enabled = true;
		}
	}
}
