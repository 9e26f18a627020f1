/*
 * Runs a special building that needs a quota of infected people to walk each election route before
 * a deadline. Start builds the routes from child objects and prepares the quota texts. trySetup is
 * polled each frame and, when ready, restores saved remaining quotas from the level model,
 * subscribes tick and shows the days-left label. Each tick updates the countdown, and then either
 * loses the level at the deadline, raises progress once every quota is met, or with a 12% chance
 * sends infected men down a route with quota left. manEndPath lowers that route's quota, saves the
 * list into the level model, and refreshes lines and texts.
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

namespace Chapter_1.Level_8
{
    public class Duma: SpecialHouse
    {
        float ticksForInfecting = 700f;
        /// <summary>
        /// Deadline in level ticks; at or past it the level is lost.
        /// </summary>
        int countTicksForInfectingLevel = 1800;
        /// <summary>
        /// Required people per route, matched by index to the route objects, lines and text meshes.
        /// </summary>
        List<int> countsPeopleForInfecting = new List<int> { 15, 20, 25, 20 };
        /// <summary>
        /// Remaining quota per route. The same list object is stored in additionalObjects and read
        /// back by trySetup.
        /// </summary>
        public List<int> lastCountsPeopleForInfecting;
        private List<TextMesh> texts = new List<TextMesh>();

        bool isSetupDuma;
        public List<GameObject> lines;
        public List<GameObject> textMeshObjects;
        public List<GameObject> electingMarshrutObjects;
        public List<GameObject> electingBuildings;
        public List<GameObject> windows;
        List<List<GameObject>> electingMarshruts = new List<List<GameObject>>();
        public TutorialManager tutorial;
        public Text lastDaysLabel;

        private bool showWinLoseView;
        string lastCountsPeopleForInfectingKey = "lastCountsPeopleForInfectingKey";

        void Start()
        {
            lastDaysLabel.gameObject.SetActive(false);

            // Copies the totals so lowering the remaining counts leaves countsPeopleForInfecting
            // intact for the texts.
            lastCountsPeopleForInfecting = countsPeopleForInfecting.Select((obj) => obj).ToList();

            foreach (GameObject obj in electingMarshrutObjects)
            {
                List<GameObject> marshrute = new List<GameObject>();
                // A route's waypoints are the object's children in their order.
                marshrute.AddRange(obj.childrenGameObjects());
                electingMarshruts.Add(marshrute);
            }

            foreach (GameObject obj in textMeshObjects)
            {
                texts.Add(obj.GetComponent<TextMesh>());

                // Puts each text mesh on this sprite's sorting layer so it draws together with the
                // building.
                obj.GetComponent<MeshRenderer>().sortingLayerName = GetComponent<SpriteRenderer>().sortingLayerName;
                obj.GetComponent<MeshRenderer>().sortingOrder = 1;
            }

            foreach (TextMesh t in texts)
            {
                t.text = string.Empty;
            }

            // Runs after the routes and texts are collected and blanked, so a setup done here
            // fills the texts.
            trySetup();
        }


        void Update()
        {
            trySetup();

            if (Models.Level.CurrentLevel != null)
            {
                if (Models.Level.CurrentLevel.isWin || Models.Level.CurrentLevel.isLose)
                {
                    // Hides the countdown once the level is won or lost.
                    lastDaysLabel.gameObject.SetActive(false);
                }
            }
        }

        void showLoseView()
        {
            // Makes the loss happen once, though tick keeps calling here every tick after the
            // deadline.
            if (showWinLoseView == true)
            {
                return;
            }
            showWinLoseView = true;

            Level.CurrentLevel.isLose = true;

            LevelUIManager.currentManager.showWinOrLose(false);
        }

        void tick()
        {
            if (countTicksForInfectingLevel - Level.CurrentLevel.countTicks <= 0)
            {
                lastDaysLabel.text = "0";
                showLoseView();
                return;
            }

            // Integer division by 12 ticks plus one: 5 ticks left shows 1, 24 ticks left shows 3.
            lastDaysLabel.text = ((countTicksForInfectingLevel - Level.CurrentLevel.countTicks) / 12 + 1).ToString();

            // Once every quota is met, progress climbs 100/700 percent per tick, so 700 ticks fill
            // the building.
            if (lastCountsPeopleForInfecting.Exists((obj) => obj > 0) == false)
            {
                float distanceTick = (1f / ticksForInfecting) * 100f;
                if (progress + distanceTick < 100f)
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
            else if (UnityEngine.Random.Range(0, 100) < 12)
            {
                // Reached on about 12% of ticks (12 of the values 0..99 pass). A route with quota
                // left is then picked at random.
                List<int> remainingCounts = lastCountsPeopleForInfecting.FindAll((obj) => obj > 0);
                int randomNum = UnityEngine.Random.Range(0, remainingCounts.Count);

                // Maps the picked count back to a route index by value; IndexOf returns the first
                // route holding that count.
                int routeIndex = lastCountsPeopleForInfecting.IndexOf(remainingCounts[randomNum]);

                // Every infected phone not yet represented by an infected man is turned into one
                // and spent here; if the count is zero or negative, nobody spawns and nothing is
                // spent.
                int count = Level.CurrentLevel.infectedPhones - LevelManager.currentManager.infectedMen.Count;
                for (int left = count; left > 0; left--)
                {
                    GameObject man = MenPooler.SharedInstance.pooledObject();
                    // Each man starts at the route's first waypoint, walks forward and gets a
                    // 20-second lifetime.
                    man.transform.position = electingMarshruts[routeIndex][0].transform.position;
                    man.GetComponent<Man>().Type = TypeMan.infected;
                    man.GetComponent<Man>().currentMarshrute = electingMarshruts[routeIndex];
                    man.GetComponent<Man>().addNumber = 1;
                    man.GetComponent<Man>().indexPath = 0;
                    man.GetComponent<Man>().marshrutes = electingMarshruts;
                    man.GetComponent<Man>().setup(20f);
                    // Arrival at the route's last waypoint reaches manEndPath below.
                    man.GetComponent<Man>().manEndPath += manEndPath;
                }

                Level.CurrentLevel.infectedPhones -= Math.Max(count, 0);
            }
        }

        void manEndPath(Man man)
        {
            // The man is deactivated on arrival, which ends its walk.
            man.gameObject.SetActive(false);

            // The route is found by list reference, since each spawned man holds one of
            // electingMarshruts' inner lists.
            int index = electingMarshruts.IndexOf(man.currentMarshrute);
            // A quota stops at zero; extra arrivals on that route change nothing.
            if (lastCountsPeopleForInfecting[index] > 0)
            {
                lastCountsPeopleForInfecting[index]--;
            }
            // Saves the list into the level model so trySetup can restore the remaining quotas.
            Level.CurrentLevel.additionalObjects[lastCountsPeopleForInfectingKey] = lastCountsPeopleForInfecting;

            if (lastCountsPeopleForInfecting[index] == 0)
            {
                updateLineShowing();
            }
            updateTexts();
        }

        /// <summary>
        /// Shows the line of every route whose remaining quota is zero. Nothing here hides a line
        /// again.
        /// </summary>
        void updateLineShowing(bool force = false)
        {
            for (int i = 0; i < lastCountsPeopleForInfecting.Count; i++)
            {
                 if (lastCountsPeopleForInfecting[i] == 0)
                {
                    lines[i].GetComponent<Animator>().SetBool("isShowed", true);
                }
            }
        }

        private void updateHouseFilling()
        {
            // Same window fade as the security building: each window spans 100/windows.Count of
            // progress, and its alpha rises from 0 to 255 across that span.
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

        void updateTexts()
        {
            for (int i = 0; i < texts.Count; i++)
            {
                // Shows people delivered over the quota; 15 required with 4 left reads 11/15.
                texts[i].text = (countsPeopleForInfecting[i] - lastCountsPeopleForInfecting[i]).ToString() + "/" + countsPeopleForInfecting[i].ToString();
            }
        }

        void trySetup()
        {
            // Also waits for the UI manager, which the date title and the lose view need.
            if (isSetupDuma == false && LevelManager.currentManager != null && isSetup == true && LevelHouseManager.currentManager != null && LevelSpecialHouseManager.currentManager != null && Models.Level.CurrentLevel.isSetup && LevelUIManager.currentManager != null)
            {
                isSetupDuma = true;

                LevelManager.currentManager.tickDelegate += tick;

                // Restores remaining quotas that manEndPath saved earlier in this level.
                if (Level.CurrentLevel.additionalObjects.ContainsKey(lastCountsPeopleForInfectingKey))
                {
                    lastCountsPeopleForInfecting = (List<int>)Level.CurrentLevel.additionalObjects[lastCountsPeopleForInfectingKey];
                }

                updateHouseFilling();
                updateLineShowing(true);
                updateTexts();

                //дни до вируса
                lastDaysLabel.gameObject.SetActive(true);
                // The countdown label takes the place of the regular date title.
                LevelUIManager.currentManager.dateTitle.SetActive(false);

            }
        }
    }
}
