/*
 * Shows loading and error overlays on a UI parent from a lazily created, persistent singleton.
 * Overlays are pooled per ProgressIndicatorType, and at most one is active per parent at any time.
 * Showing takes an inactive pooled overlay or instantiates the prefab for that type and records
 * parent → overlay. Hiding deactivates the overlay, which returns it to the pool. Destroyed
 * overlays report back through DestroyDelegateObject, so both collections drop them.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Views;
using UnityEngine;
using UnityEngine.UI;

namespace HackmeGameUtils {
    public class ProgressIndicatorManager : MonoBehaviour {
        #region init

        private static ProgressIndicatorManager sharedManager;
        // Array with element index according ProgressIndicatorType
        private List<List<GameObject>> loadingIndicators = new List<List<GameObject>>();
        /// <summary>
        /// Maps each parent GameObject to the overlay currently shown on it.
        /// </summary>
        private Dictionary<GameObject, GameObject> activeIndicators = new Dictionary<GameObject, GameObject>();
        public List<GameObject> prefabsList;

        public static ProgressIndicatorManager SharedManager {
            get {
                if (sharedManager == null) {
                    // The first access builds the manager from a Resources prefab and keeps it
                    // across scene loads. Pools are added only here, so an instance created any
                    // other way has no pools.
                    GameObject prefab = Instantiate(Resources.Load("Prefabs/Managers/ProgressIndicatorManager", typeof(GameObject))) as GameObject;
                    prefab.name = "ProgressIndicatorManager";
                    sharedManager = prefab.GetComponent<ProgressIndicatorManager>();
                    for (int i = 0; i < 4; i++) {
                        sharedManager.loadingIndicators.Add(new List<GameObject>());
                    }
                    DontDestroyOnLoad(prefab);
                }
                return sharedManager;
            }
        }

        void Start() {

        }

        void OnDestroy() {

        }

        #endregion
        #region show / hide
        public void showLoadingIndicator(RectTransform parent = null) {
            getAndShowGameObjectType(ProgressIndicatorType.loading, parent);
        }

        public void showErrorView(string title, string description, RectTransform parent = null) {
            var errorView = getAndShowGameObjectType(ProgressIndicatorType.error, parent);
            if (errorView == null) {
                return;
            }
            var errorViewScript = errorView.GetComponent<ErrorView>();
            errorViewScript.titleLabel.text = title;
            errorViewScript.descriptionLabel.text = description;
        }

        private GameObject getAndShowGameObjectType(ProgressIndicatorType type, RectTransform parent = null) {
            RectTransform trans = parent;
            // With no parent given, the overlay goes on the first Canvas that FindObjectOfType
            // returns. If there is no canvas, nothing is shown.
            if (trans == null) {
                Canvas canvas = FindObjectOfType<Canvas>();
                if (canvas == null) {
                    return null;
                }
                trans = canvas.gameObject.GetComponent<RectTransform>();
            }

            // Only one indicator can be on a parent at a time; further requests return null, and
            // showErrorView then shows nothing.
            if (activeIndicators.ContainsKey(trans.gameObject)) {
                return null;
            }

            // Reuses any inactive overlay of this type. Otherwise a new one is made and tagged
            // with its type, so destroyIndicator can find the right pool.
            GameObject indicator = loadingIndicators[(int)type].Find(obj=>!obj.activeSelf);
            if (indicator == null) {
                indicator = Instantiate(prefabsList[(int)type]);
                loadingIndicators[(int)type].Add(indicator);
                var destroyDelegateScript = indicator.AddComponent<DestroyDelegateObject>();
                destroyDelegateScript.type = (int)type;
                destroyDelegateScript.destroyDelegate += destroyIndicator;
            }

            indicator.SetActive(true);
            indicator.transform.SetParent(trans, true);
            indicator.transform.position = new Vector3(0f, 0f, 0f);
            indicator.transform.localScale = new Vector3(1f, 1f, 1f);
            // Zero offsets put the overlay's edges on its anchors.
            indicator.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
            indicator.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);

            activeIndicators.Add(trans.gameObject, indicator);
            return indicator;
        }

        /// <summary>
        /// This takes a GameObject rather than a RectTransform. With no argument, it hides only if
        /// FindObjectOfType returns the same canvas used when showing.
        /// </summary>
        public void hideLoadingIndicator(GameObject parent = null) {
            GameObject obj = parent;
            if (obj == null) {
                Canvas canvas = FindObjectOfType<Canvas>();
                if (canvas == null) {
                    return;
                }
                obj = canvas.gameObject;
            }

            if (!activeIndicators.ContainsKey(obj)) {
                return;
            }

            GameObject indicator = activeIndicators[obj];
            indicator.SetActive(false);
            activeIndicators.Remove(obj);
        }
        #endregion

        /// <summary>
        /// Looks up the parent by its overlay value, because the destroyed overlay is what gets
        /// reported.
        /// </summary>
        private void destroyIndicator(GameObject obj) {
            if (activeIndicators.Keys.Count > 0) {
                var pair = activeIndicators.FirstOrDefault(kvp=>kvp.Value == obj);
                if (pair.Key != null) {
                    activeIndicators.Remove(pair.Key);
                }
            }
            loadingIndicators[obj.GetComponent<DestroyDelegateObject>().type].Remove(obj);
        }
    }
}
