/*
 * House variant whose child windows fall into a left set and a right set by name. When asked for
 * its windows it keeps countWindows / 2 randomly chosen windows from each set, destroys the rest
 * and returns the kept ones, left ones first.
 */
using System.Collections.Generic;
using UnityEngine;
using HackmeGameUtils;

namespace Screens.EndlessLevels.Views {
    public class Endless_2HouseElement : HouseElement {
        // Use this for initialization
        void Start() {

        }

        public override List<GameObject> getLastWindows() {
            // Integer division: 7 windows gives 3 per side, 6 in all.
            int count = this.countWindows / 2;

            List<GameObject> childrens = Utils.childrenGameObjects(this.gameObject);
            List<GameObject> selectedWindows = new List<GameObject>();

            List<GameObject> accordingWindows = childrens.FindAll((GameObject obj) => {
                return obj.name.Contains("LeftWindow");
            });

            List<int> indexes = new List<int>();

            for (int i = 0; i < count; i++) {
                // Redraws until the index is new, so count must not exceed the number of windows
                // on that side, or the loop cannot finish.
                int r = Random.Range(0, accordingWindows.Count);

                while (indexes.Contains(r)) {
                    r = Random.Range(0, accordingWindows.Count);
                }

                selectedWindows.Add(accordingWindows[r]);

                indexes.Add(r);
            }

            // Destroys the unchosen left windows before the right side is handled.
            this.destroyAllObjectsExcludeIndexes(accordingWindows, indexes);

            accordingWindows = childrens.FindAll((GameObject obj) => {
                return obj.name.Contains("RightWindow");
            });

            // The index list is reused for the right side.
            indexes.Clear();

            for (int i = 0; i < count; i++) {
                int r = Random.Range(0, accordingWindows.Count);

                while (indexes.Contains(r)) {
                    r = Random.Range(0, accordingWindows.Count);
                }

                selectedWindows.Add(accordingWindows[r]);

                indexes.Add(r);
            }

            this.destroyAllObjectsExcludeIndexes(accordingWindows, indexes);

            return selectedWindows;
        }

        /// <summary>
        /// Destroys every object whose position is not in indexes.
        /// </summary>
        protected void destroyAllObjectsExcludeIndexes(List<GameObject> objects, List<int> indexes) {
            for (int i = 0; i < objects.Count; i++) {
                if (!indexes.Contains(i)) {
                    Destroy(objects[i]);
                }
            }
        }
    }
}
