/*
 * Picks one concrete window per slot of a house prefab and destroys the unused variants. Slots
 * come in numbered pairs named LeftWindow_i and RightWindow_i. For example, countWindows 6 gives
 * three pairs, so 6 windows are returned in left, right order.
 */
using System;
using System.Collections.Generic;
using HackmeGameUtils;
using UnityEngine;
using Utils = HackmeGameUtils.Utils;

namespace Screens.EndlessLevels.Views
{
    public class HouseElement : MonoBehaviour
    {
        public float sizeVertical;
        /// <summary>
        /// An odd count loses its remainder in the halving, e.g. 5 gives two pairs.
        /// </summary>
        public int countWindows;
        public float startX;

        public HouseElement()
        {
        }

        void Start()
        {
        }

        /// <summary>
        /// Each numbered name needs at least one child. Random.Range(0, 0) returns 0, and indexing
        /// an empty list throws.
        /// </summary>
        public virtual List<GameObject> getLastWindows()
        {
            int segmentsWindowsCount = countWindows / 2;
            
            List<GameObject> emptyWindows =
                Utils.childrenGameObjects(gameObject);

            List<GameObject> windows = new List<GameObject>();
            for (int i = 1; i <= segmentsWindowsCount; i++)
            {
                 List<GameObject> segmentWindows = emptyWindows.FindAll(
                 		    obj => obj.name == "LeftWindow_" + i);
                 // Random.Range with int bounds excludes the upper bound, so any of the variants
                 // can be chosen.
                 int randomIndex = UnityEngine.Random.Range(0, segmentWindows.Count);
                 windows.Add(segmentWindows [randomIndex]);
                
                 destroyAllObjectsExcludeIndex(segmentWindows, randomIndex);
                 
                 segmentWindows = emptyWindows.FindAll(
                 		    obj => obj.name == "RightWindow_" + i);
                 randomIndex = UnityEngine.Random.Range(0, segmentWindows.Count);
                 destroyAllObjectsExcludeIndex(segmentWindows, randomIndex);
                 windows.Add(segmentWindows [randomIndex]);
            }

            return windows;
        }

        /// <summary>
        /// Keeps the object at index and destroys all the other variants of that slot.
        /// </summary>
        protected void destroyAllObjectsExcludeIndex(List<GameObject> objects, int index)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (i != index)
                {
                    Destroy(objects[i]);
                }
            }
        }
    }
}
