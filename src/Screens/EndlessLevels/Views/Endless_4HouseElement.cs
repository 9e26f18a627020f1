/*
 * Builds a house whose windows are picked at random from the prefab's alternatives, and then thins
 * them to a smaller random subset. It first calls the same per-segment pick as the base class, but
 * sizes it with allWindowsCount. Then it keeps countWindows / 2 distinct left windows and the same
 * number of right windows, and destroys the rest. For example, allWindowsCount 8 gives 4 left and
 * 4 right windows. With countWindows 4, two of each side are kept, so 4 windows are returned.
 */
using System;
using System.Collections.Generic;
using HackmeGameUtils;
using Screens.EndlessLevels.Views;
using UnityEngine;
using Utils = HackmeGameUtils.Utils;

namespace Screens.EndlessLevels.Views
{
    public class Endless_4HouseElement : HouseElement
    {
        /// <summary>
        /// Sets how many window segments exist in the prefab. The inherited countWindows instead
        /// sets how many windows survive.
        /// </summary>
        public int allWindowsCount;

        public Endless_4HouseElement()
        {
        }

        void Start()
        {
        }

        public override List<GameObject> getLastWindows()
        {
            // The segment pick is repeated inline rather than calling the base method, because the
            // base method sizes the pick with countWindows.
            int segmentsWindowsCount = allWindowsCount / 2;
            
            List<GameObject> emptyWindows =
                Utils.childrenGameObjects(gameObject);

            List<GameObject> windows = new List<GameObject>();

            for (int i = 1; i <= segmentsWindowsCount; i++)
            {
                 List<GameObject> segmentWindows = emptyWindows.FindAll(
                 		    obj => obj.name == "LeftWindow_" + i);

                 int randomIndex = UnityEngine.Random.Range(0, segmentWindows.Count);
                 windows.Add(segmentWindows[randomIndex]);
                 destroyAllObjectsExcludeIndex(segmentWindows, randomIndex);

                 segmentWindows = emptyWindows.FindAll(
                 		    obj => obj.name == "RightWindow_" + i);

                 randomIndex = UnityEngine.Random.Range(0, segmentWindows.Count);
                 // Destroy is deferred by Unity, so the reference kept at this index can still be
                 // added to the list afterwards.
                 destroyAllObjectsExcludeIndex(segmentWindows, randomIndex);
                 windows.Add(segmentWindows[randomIndex]);
            }

            segmentsWindowsCount = countWindows / 2;

            List<GameObject> leftWindows = windows.FindAll(
                		    obj => obj.name.Contains("LeftWindow"));

            List<int> usedIndexLeft = new List<int>();
            // Draws distinct indexes by redrawing on repeats, so countWindows / 2 must not exceed
            // the number of left windows.
            for (int i = 0; i < segmentsWindowsCount; i++)
            {
                 int randomIndex = UnityEngine.Random.Range(0, leftWindows.Count);
                 while (usedIndexLeft.Contains(randomIndex))
                 {
                     randomIndex = UnityEngine.Random.Range(0, leftWindows.Count);
                 }

                 usedIndexLeft.Add(randomIndex);
            }

            foreach (var window in leftWindows)
            {
                // Left windows whose index was not drawn are dropped from the result before they
                // are destroyed.
                if (!usedIndexLeft.Contains(leftWindows.IndexOf(window)))
                {
                    windows.Remove(window);
                }
            }
           
            destroyAllObjectsExcludeIndexes(leftWindows, usedIndexLeft);

            List<GameObject> rightWindows = windows.FindAll(
                		    obj => obj.name.Contains("RightWindow"));

            // The same index list is reused for the right side after clearing it.
            usedIndexLeft.Clear();
            
            for (int i = 0; i < segmentsWindowsCount; i++)
            {
                 int randomIndex = UnityEngine.Random.Range(0, rightWindows.Count);
                 while (usedIndexLeft.Contains(randomIndex))
                 {
                     randomIndex = UnityEngine.Random.Range(0, rightWindows.Count);
                 }

                 usedIndexLeft.Add(randomIndex);
            }

            foreach (var window in rightWindows)
            {
                if (!usedIndexLeft.Contains(rightWindows.IndexOf(window)))
                {
                    windows.Remove(window);
                }
            }
           
            destroyAllObjectsExcludeIndexes(rightWindows, usedIndexLeft);

            return windows;
        }

        /// <summary>
        /// Destroys every object whose position in the list is not among the kept indexes.
        /// </summary>
        protected void destroyAllObjectsExcludeIndexes(List<GameObject> objects, List<int> indexes)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (!indexes.Contains(i))
                {
                    Destroy(objects[i]);
                }
            }
        }
    }
}
