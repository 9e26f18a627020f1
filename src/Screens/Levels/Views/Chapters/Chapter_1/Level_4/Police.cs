/*
 * Acts as a special house whose progress rises by 1/3 on each level tick while every linked house
 * has more than 80% of its windows infected. Its windows fade in as the progress grows, and the
 * ddos object is shown while progress is rising. Near 100 the freePrizons animator bool is set.
 * trySetup runs from Start and from every Update until the managers exist and isSetup holds. It
 * then subscribes tick once and maps houses to their indexes in the level data.
 */
using System.Collections.Generic;

using Common.Models;
using Common.Managers;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_4
{
    public class Police : SpecialHouse
    {
        public List<GameObject> houses;
        public List<GameObject> windows;

        public GameObject ddos;

        /// <summary>
        /// Holds the index of each entry in houses within LevelHouseManager.Houses; tick uses these
        /// indexes to read Level.CurrentLevel.houses.
        /// </summary>
        private List<int> indexesHouse;
        private bool isSetupPolice;

        private void Start()
        {
            trySetup();
        }

        private void Update()
        {
            trySetup();
        }

        void endAnimation()
        {
            // This is the only place in this class that sets progress to exactly 100; tick stops
            // adding before reaching it.
            progress = 100.0f;
        }

        /// <summary>
        /// Splits 100 evenly across the windows. With 4 windows of 25 each and a progress of 60,
        /// windows 0 and 1 get alpha 255, window 2 gets 0.4 × 255 = 102, and window 3 is left as it
        /// was.
        /// </summary>
        private void updateHouseFilling()
        {
            var partPerWindow = 100.0f / windows.Count;
            for (int i = 0; i < windows.Count; i++)
            {
                if (progress > i * partPerWindow)
                {
                    var updatingProgress = (progress - (i * partPerWindow)) / partPerWindow;
                    if (updatingProgress > 1)
                        updatingProgress = 1;

                    var alpha = (byte) (updatingProgress * 255);

                    windows[i].GetComponent<SpriteRenderer>().color = new Color32(95, 237, 255, alpha);
                }
            }
        }

        void tick()
        {
            // Starts as true, so an empty houses list counts as all infected; each house needs a
            // share strictly above 0.8.
            var windowsInfectedAll = true;
            foreach (var index in indexesHouse)
            {
                var infected = Level.CurrentLevel.houses[index].partInfectedWindows();
                windowsInfectedAll = windowsInfectedAll && infected > 0.8;
            }

            var increase = 1 / 3.0f;

            // Progress only rises while the sum stays under 100, so it stops one step short, at
            // about 99.67.
            if (windowsInfectedAll && progress + increase < 100)
            {
                progress = progress + increase;
                updateHouseFilling();
                ddos.SetActive(true);
            }
            else
            {
                // Once the next step would reach 100, the animator bool is set instead, on every
                // tick after that.
                if (progress + increase >= 100)
                {
                    GetComponent<Animator>().SetBool("freePrizons", true);
                    updateHouseFilling();
                }

                ddos.SetActive(false);
            }
        }

        void trySetup()
        {
            // Waits until isSetup holds and all three level managers exist; isSetupPolice then
            // stops a second subscription to tickDelegate.
            if (!isSetupPolice && Screens.Levels.Managers.LevelManager.currentManager != null && isSetup &&
                Screens.Levels.Managers.LevelHouseManager.currentManager != null &&
                Screens.Levels.Managers.LevelSpecialHouseManager.currentManager != null)
            {
                isSetupPolice = true;

                Screens.Levels.Managers.LevelManager.currentManager.tickDelegate += tick;
                indexesHouse = new List<int>();
                
                foreach (var house in houses)
                {
                    indexesHouse.Add(Screens.Levels.Managers.LevelHouseManager.currentManager.Houses.IndexOf(house));
                }
                
                // A progress of 100 or more restored on load jumps the animator to the end of
                // FreePrisons and fills the windows right away.
                if (progress >= 100)
                {
                    GetComponent<Animator>().SetBool("freePrizons", true);
                    GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.FreePrisons"), 0, 1);
                    updateHouseFilling();
                }
            }
        }
    }
}
