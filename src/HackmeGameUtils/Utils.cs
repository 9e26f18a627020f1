/*
 * Static helpers shared by the game screens. They switch which loaded scene is active by toggling
 * its root objects and cameras, and raycast the current mouse position against the UI event
 * system. Coroutine helpers give delayed actions, canvas fades and async scene loads; those run
 * only when passed to a MonoBehaviour's StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace HackmeGameUtils{

	public static class Utils{
		
		/// <summary>
		/// The named scene must already be loaded, since GetSceneByName only finds loaded scenes.
		/// Both scenes need a root object with a Camera, because First throws when none matches.
		/// </summary>
		public static void changeActiveSceneToSceneWithName(string name, bool disactiveElements = false, bool activeElements = true)
		{
			UnityEngine.SceneManagement.Scene current = SceneManager.GetActiveScene();
			deactivateScene(current, disactiveElements);
			
			Scene scene = SceneManager.GetSceneByName(name);

			activateScene(scene, activeElements);
		}


		#region Mouse
		
		/// <summary>
		/// Returns true if any object hit under the mouse position carries a Button component.
		/// </summary>
		public static bool isPointerOverUIButton()
		{
			var eventPointer = new PointerEventData(EventSystem.current){
				position = new Vector2(Input.mousePosition.x,Input.mousePosition.y)
			};

			var raycastResults = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventPointer,raycastResults);

			List<RaycastResult> resultCast = raycastResults.FindAll(
				delegate(RaycastResult obj) 
					{
						return obj.gameObject.GetComponent<Button>() != null;
					}
				);

			return resultCast.Count > 0;
		}
		
		/// <summary>
		/// Uses the same raycast, but any hit with a RectTransform counts, so nearly any UI element
		/// qualifies.
		/// </summary>
		public static bool isPointerOverUIObject()
		{
			var pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current){
				position = new Vector2(Input.mousePosition.x,Input.mousePosition.y)
			};
				
			var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
			UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData,results);

			var resultCast = results.FindAll(delegate(RaycastResult obj) 
			                                 {
				return obj.gameObject.GetComponent<RectTransform> () != null;
			});

			return resultCast.Count > 0;
		}


		/// <summary>
		/// Returns true when some UI hit under the mouse draws above the sprite: it has a higher
		/// sorting-layer value, or the same layer with a larger sorting order. A null sprite counts
		/// as covered.
		/// </summary>
		public static bool isSpriteOverUI(SpriteRenderer sprite)
		{
			if(sprite == null)
				return true;
			
			var pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current){
				position = new Vector2(Input.mousePosition.x,Input.mousePosition.y)
			};
			
			var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
			UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerData,results);
			
			int sortLayer = SortingLayer.GetLayerValueFromID(sprite.sortingLayerID);
			
			var resultCast = results.FindAll(delegate(RaycastResult obj) 
			                                 {
				int layerValue = SortingLayer.GetLayerValueFromID(obj.sortingLayer);

				bool firstCheck = layerValue > sortLayer;
				bool secondCheck = layerValue == sortLayer && obj.sortingOrder > sprite.sortingOrder;

				return firstCheck || secondCheck;
			});
			
			return resultCast.Count > 0;
		}
		#endregion

		#region Scenes

		public static void activateScene(Scene scene, bool activeElements = false)
		{
			SceneManager.SetActiveScene(scene);

			// True here turns every root object on.
			if(activeElements)
			for(int i = 0; i < scene.GetRootGameObjects().Length; i++)
				scene.GetRootGameObjects()[i].SetActive(true);

			// Whatever activeElements is, the first root with a Camera is switched on.
			scene.GetRootGameObjects().First(delegate(GameObject obj) 
			                                 {
				return obj.GetComponent<Camera>() != null;
			}).SetActive(true);
		}

		public static void deactivateScene(Scene scene, bool disactiveElements = false)
		{
			// The camera goes off first. With disactiveElements every root is also switched off,
			// the camera included.
			scene.GetRootGameObjects().First(delegate(GameObject obj) 
			                                 {
				return obj.GetComponent<Camera>() != null;
			}).SetActive(false);

			if(disactiveElements)
			for(int i = 0; i < scene.GetRootGameObjects().Length; i++)
				scene.GetRootGameObjects()[i].SetActive(false);
		}

		/// <summary>
		/// Returns only direct children, including inactive ones because GetComponentsInChildren is
		/// given true. The parent itself drops out, since its own parent is not itself.
		/// </summary>
		public static List<GameObject> childrenGameObjects(this GameObject parent)
		{
			return parent.GetComponentsInChildren<Transform>(true).Select(x => x.gameObject).ToList().FindAll(delegate(GameObject obj) 
		    {
				return obj.transform.parent == parent.transform;
			});
		}

		public static IEnumerator asyncActionWithDelay (float delay, System.Action action)
		{
			yield return new WaitForSeconds(delay);

			action();
		}

		/// <summary>
		/// Fading in restarts alpha at 0 and adds deltaTime/time each frame, so a time of 0.5 at 60
		/// fps adds about 0.033 a frame, roughly 30 frames. Fading out never activates the object;
		/// it deactivates the object once alpha reaches 0.
		/// </summary>
		public static IEnumerator changeActiveWithFadeCanvasGroup(CanvasGroup canvas, float time, bool toActive)
		{
			if(toActive)
				canvas.alpha = 0;
			
			while ((canvas.alpha < 1 && toActive) || (canvas.alpha > 0 && !toActive))
			{
				if(toActive)
					canvas.alpha += Time.deltaTime / time;
				else
					canvas.alpha -= Time.deltaTime / time;
				
				yield return null;
			}
			
			if(!toActive)
				canvas.gameObject.SetActive(false);
			else
				canvas.alpha = 1;
		}

		/// <summary>
		/// progressCallback receives op.progress once per frame until the load is done, and
		/// callback runs once after that.
		/// </summary>
		public static IEnumerator loadScene(string name, bool additively = false, System.Action callback = null, System.Action<float> progressCallback = null)
		{
			AsyncOperation op = SceneManager.LoadSceneAsync(name, additively? LoadSceneMode.Additive : LoadSceneMode.Single);
			
			while(!op.isDone)
			{
				if(progressCallback != null)
					progressCallback(op.progress);

				yield return null;
			}

			if(callback != null)
				callback();
		}

		public static bool IsRoot()
		{
			return false;
		}

		/// <summary>
		/// Builds a new List by calling Clone on each item and casting the result back to T.
		/// </summary>
		public static IList<T> Clone<T>(this IList<T> listToClone) where T : System.ICloneable
		{
			return listToClone.Select(item => (T)item.Clone()).ToList();
		}

		#endregion
	}
}
