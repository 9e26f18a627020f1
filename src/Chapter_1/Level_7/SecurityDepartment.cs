/*
 * Drives a special building whose fill progress grows while enough ordinary houses are heavily
 * infected. trySetup is polled from Start and Update. Once the level managers and the shared level
 * model are ready, it subscribes tick to the level tick and collects each house's
 * "PentagonConnect" child. Each tick counts houses over the infection threshold, shows their
 * connector lines, and moves progress one step toward a target proportional to that count.
 * updateHouseFilling then fades in the windows in order, and progress itself is kept in the level
 * model through the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Models;
using LevelViews;
using HackmeGameUtils;

namespace Chapter_1.Level_7
{
    public class SecurityDepartment: SpecialHouse
    {
        /// <summary>
        /// Share of infected windows a house must strictly exceed to count as infected and to show
        /// its line.
        /// </summary>
        double rangePartForInfecting = 0.7;
        /// <summary>
        /// Ticks needed for progress to go from 0 to 100; each step adds 100/1500 of a percent.
        /// </summary>
        float ticksForInfecting = 1500f;

        /// <summary>
        /// Guards trySetup so the tick subscription and the line collection happen once.
        /// </summary>
        bool isSetupPentagon;
        private List<GameObject> lines = new List<GameObject>();
        public List<GameObject> windows;

        void Start()
        {
            trySetup();
        }

        void Update()
        {
            trySetup();
        }

        private void updateHouseFilling()
        {
            // Each window covers an equal slice of 0..100. With 4 windows and progress 30, window
            // 0 is full, window 1 gets (30-25)/25 = 0.2 (alpha 51), and windows 2 and 3 are left
            // as they are.
            float distance = 100f / windows.Count;
            for (int i = 0; i < windows.Count; i++)
            {
                if (progress > i * distance)
                {
                    float value = ((progress) - (i * distance)) / distance;
                    if (value > 1)
                    {
                        value = 1;
                    }
                    byte alphaValue = (byte)((value) * 255);
                    windows[i].GetComponent<SpriteRenderer>().color = new Color32(
                        95, 237, 255, alphaValue);
                }
            }
        }

        void tick()
        {
            int countInfectedHouses = 0;
            for (int i = 0; i < Level.CurrentLevel.houses.Count; i++)
            {
                Models.House house = Level.CurrentLevel.houses[i];

                double part = house.partInfectedWindows();
                if (part > rangePartForInfecting)
                {
                    countInfectedHouses++;
                }

                // Houses without a connector child hold null in lines, so each line stays at its
                // house's index.
                if (i < lines.Count && lines[i] != null)
                {
                    lines[i].GetComponent<Animator>().SetBool("isShowed", part > rangePartForInfecting);
                }
            }

            // Target is ticks per house times infected houses. With 5 houses each is worth 300
            // ticks, and with 2 infected progress climbs while progress*15 < 600, i.e. until 40.
            // Nothing here ever lowers progress.
            float distance = ticksForInfecting /  Level.CurrentLevel.houses.Count;
            if (((progress / 100f) * ticksForInfecting) < distance * countInfectedHouses)
            {
                float distanceTick = (1f / ticksForInfecting) * 100f;
                // The last step is clamped to exactly 100.
                if ( progress + distanceTick < 100f)
                {
                    progress += distanceTick;
                    updateHouseFilling();
                }
                else
                {
                    progress = 100f;
                    updateHouseFilling();
                }
            }
        }

        void trySetup()
        {
            // Waits until every manager exists, this building has received its index, and the
            // level model is set up.
            if (isSetupPentagon == false && LevelManager.currentManager != null && isSetup == true && LevelHouseManager.currentManager != null && LevelSpecialHouseManager.currentManager != null && Models.Level.CurrentLevel.isSetup)
            {
                isSetupPentagon = true;

                LevelManager.currentManager.tickDelegate += tick;

                for (int i = 0; i < Models.Level.CurrentLevel.houses.Count; i++)
                {
                    // Relies on the manager's Houses matching the model's houses by index, so
                    // lines[i] belongs to houses[i] in tick.
                    GameObject obj = LevelHouseManager.currentManager.Houses[i];

                    GameObject line = obj.childrenGameObjects().Find((child) => child.name == "PentagonConnect");
                    lines.Add(line);
                }

                // Draws the windows from any progress already stored in the model.
                updateHouseFilling();
            }
        }
    }
}
