/*
 * A special house that fills while the houses it watches are heavily infected. trySetup runs from
 * Start and from each Update until the managers exist, then subscribes tick once. On each level
 * tick, if every watched house has more than 80% of its windows infected, progress grows, the
 * window sprites fill in and ddos is shown. When the next step would reach 100, the freePrizons
 * animator bool is set instead. endAnimation is the only code here that sets progress to exactly
 * 100.
 */
using System.Collections.Generic;
using HackmeGameUtils;
using Models;
using UnityEngine;

namespace Chapter_1.Level_4
{
    public class Police : SpecialHouse
    {
        public List<GameObject> houses;
        public List<GameObject> windows;

        public GameObject ddos;

        /// <summary>
        /// Positions of houses in LevelHouseManager.Houses, used to index
        /// Level.CurrentLevel.houses, so the two lists must share the same order.
        /// </summary>
        List<int> indexesHouse;

        /// <summary>
        /// Ensures trySetup subscribes tick only once.
        /// </summary>
        bool isSetupPolice;

        // Use this for initialization
        void Start()
        {
            trySetup();
        }

        // Update is called once per frame
        void Update()
        {
            trySetup();
        }

        void endAnimation()
        {
            progress = 100;
        }

        void updateHouseFilling()
        {
            // Splits 0 to 100 evenly among the windows. With 4 windows each part is 25, so
            // progress 60 fills windows 0 and 1 fully and window 2 to (60 - 50) / 25 = 0.4, which
            // is an alpha of 102.
            var alphaColorParts = 100f / windows.Count;
            for (int i = 0; i < windows.Count; i++)
            {
                // Windows above the current progress are not touched, so they keep whatever color
                // they had before.
                if (progress > i * alphaColorParts)
                {
                    var color = (progress - i * alphaColorParts) / alphaColorParts;
                    if (color > 1)
                    {
                        color = 1;
                    }
                    byte alpha = (byte)(color * 255);
                    windows[i].GetComponent<SpriteRenderer>().color = new Color32(095, 237, 255, alpha);
                }
            }
        }

        void tick()
        {
            bool infected = true;
            // Every watched house must be above 0.8. With an empty houses list, infected stays
            // true.
            foreach (var houseIndex in indexesHouse)
            {
                var house = Level.CurrentLevel.houses[houseIndex];
                var part = house.partInfectedWindows();
                infected = infected && (part > 0.8);
            }

            // 100 / 30 / 10 is about 0.333 per tick, so filling from 0 takes about 300 ticks. The
            // check stops one step short of 100.
            const float addPart = (float)(100d / (float)30 / 10);
            if (infected && progress + addPart < 100)
            {
                progress += addPart;
                updateHouseFilling();
                ddos.SetActive(true);
            }
            else
            {
                // This branch also runs when infection falls below the threshold. Progress then
                // holds rather than drops, and once it is near 100 the animator bool is set again
                // on every tick.
                if (progress + addPart >= 100)
                {
                    GetComponent<Animator>().SetBool("freePrizons", true);
                    updateHouseFilling();
                }
                ddos.SetActive(false);
            }
        }

        void trySetup()
        {
            // Waits for the base isSetup flag and for all three managers before subscribing.
            if (!isSetupPolice && LevelManager.currentManager != null && isSetup &&
               LevelHouseManager.currentManager != null && LevelSpecialHouseManager.currentManager != null)
            {
                isSetupPolice = true;
                LevelManager.currentManager.tickDelegate += tick;
                indexesHouse = new List<int>();
                foreach (var house in houses)
                {
                    indexesHouse.Add(LevelHouseManager.currentManager.Houses.IndexOf(house));
                }

                // If progress is already 100 or more at setup, the animator jumps to the end of
                // the FreePrisons state and every window is filled.
                if (progress >= 100)
                {
                    GetComponent<Animator>().SetBool("freePrizons", true);
                    GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.FreePrisons"), 0, 1f);
                    updateHouseFilling();
                }
            }
        }
    }
}
