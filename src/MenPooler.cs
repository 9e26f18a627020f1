/*
 * Pools "Man" prefab instances under the background object, creating 500 in Start and 100 more
 * whenever none are free. Each instance takes the background's layer and sorting layer at sorting
 * order 1 and starts inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenPooler : MonoBehaviour {

	public static MenPooler SharedInstance;
	public GameObject background;

	private List<GameObject> pooledObjects = new List<GameObject>();
	private int amountPool;

	public float scale = 0.4f;
	// Use this for initialization
	void Start () {
		// SharedInstance is set only in Start, so callers before that see null.
		SharedInstance = this;
		increasePool (500);
	}

	// Update is called once per frame
	void Update () {
		
	}

	public GameObject pooledObject() {
		GameObject man = pooledObjects.Find (obj => !obj.activeInHierarchy);
		// When every instance is active, the pool grows. The last instance added is one of the new
		// inactive ones, so it is returned.
		if (man == null) {
			increasePool (100);
			man = pooledObjects [pooledObjects.Count - 1];
		}
		man.SetActive (true);
		return man;
	}

	private void increasePool(int count) {
		// amountPool tracks how many instances have been created. For example, a growth from 500
		// to 600 creates indices 500 to 599.
		int start = amountPool;
		amountPool += count;
		for (int i = start; i < amountPool; i++) {
			GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/Man", typeof(GameObject)));
			obj.transform.parent = background.transform;
			obj.transform.SetSiblingIndex (0);
			obj.layer = background.layer;
			obj.GetComponent<SpriteRenderer> ().sortingLayerName = background.GetComponent<SpriteRenderer> ().sortingLayerName;
			obj.GetComponent<SpriteRenderer> ().sortingOrder = 1;
			pooledObjects.Add (obj);
			obj.transform.localScale = new Vector3 (scale, scale);
			obj.SetActive (false);
		}
	}
}
