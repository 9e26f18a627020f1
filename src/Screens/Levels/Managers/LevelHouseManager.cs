/*
 * Binds the scene's house, window and line objects to the Level model and drives their infection
 * and healing animations. Setup waits until Level.CurrentLevel and LevelManager.currentManager
 * exist, retrying every frame. It then collects the objects by name, hooks their animation-end
 * events, and either builds the model from the counts found or restores animator states from the
 * saved model. Each LevelManager tick starts line reveals and wifi infections. When an animation
 * ends, endAnimationWindow or endAnimationLine commits the change to the model and spreads
 * infection further. The indices of houses, houseObjects and currentLevel.houses must refer to the
 * same houses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Managers;
using Common.Models;
using Screens.Levels.Models;
using Screens.Levels.Views;
using UnityEngine;

namespace Screens.Levels.Managers
{
    public class LevelHouseManager : MonoBehaviour
    {
        /// <summary>
        /// Points to the live instance from Start until OnDestroy.
        /// </summary>
        public static LevelHouseManager currentManager;
        public GameObject housesContainer;

        /// <summary>
        /// The order of this list defines the house indices shared with the model and the window
        /// and line views.
        /// </summary>
        private List<GameObject> houses = new List<GameObject>();
        public List<GameObject> Houses { get { return houses; } }
        private List<HouseObject> houseObjects;
        public List<HouseObject> HouseObjects { get { return houseObjects; } }

        /// <summary>
        /// Holds one entry per window whose infection animation is running, so a house can appear
        /// several times; each finished window removes one entry.
        /// </summary>
        private List<GameObject> infectingHouses = new List<GameObject>();
        /// <summary>
        /// Houses with a running wifi infection, counted against the limit for simultaneous wifi
        /// infections.
        /// </summary>
        private List<GameObject> autoInfectingHouses = new List<GameObject>();
        /// <summary>
        /// Window objects whose healing animation is running.
        /// </summary>
        private List<GameObject> healthingWindows = new List<GameObject>();

        private Level currentLevel;
        public bool isSetuped = false;

        void Start()
        {
            LevelHouseManager.currentManager = this;
            trySetup();
        }

        void OnDestroy()
        {
            LevelHouseManager.currentManager = null;
        }

        /// <summary>
        /// Repeats the setup attempt until its dependencies exist; after that trySetup does
        /// nothing.
        /// </summary>
        void Update()
        {
            trySetup();
        }

        public void doHealthWindows(int countWindows)
        {
            // The argument is the total number of windows that should be healing, so windows
            // already healing are subtracted: asking for 5 while 2 are healing selects 3 more.
            countWindows -= healthingWindows.Count;
            Vector2Int[] windowsForHealth = currentLevel.selectHousesAndWindowsForHealth(countWindows);
            foreach (Vector2Int houseAndWindow in windowsForHealth)
            {
                SoundManager.SharedManager.playHealthWindow();
                // The heal is committed later, when the window reports the end of its animation
                // with isHealthing true.
                houseObjects[houseAndWindow.x].windows[houseAndWindow.y].GetComponent<Animator>().SetBool("isHealthing", true);
                healthingWindows.Add(houseObjects[houseAndWindow.x].windows[houseAndWindow.y]);
            }
        }

        /// <summary>
        /// Merges another house's windows into house 0. Each new window is indexed from the end of
        /// house 0's list: if house 0 has 6 windows, the added ones become 6, 7 and so on. Matching
        /// model windows are appended and the level's window count is raised.
        /// </summary>
        public void addWindowsFromHouse(HouseObject houseObject, GameObject house)
        {
            List<Common.Models.Window> windows = new List<Common.Models.Window>();
            foreach (GameObject window in houseObject.windows)
            {
                window.GetComponent<Screens.Levels.Views.Window>().animationEnd += endAnimationWindow;
                window.GetComponent<Screens.Levels.Views.Window>().setupIndexes(0, houseObjects[0].windows.Count);
                houseObjects[0].windows.Add(window);
                windows.Add(new Common.Models.Window());
            }
            Level.CurrentLevel.houses[0].windows.AddRange(windows);
            Level.CurrentLevel.countWindows += houseObject.windows.Count;
        }

        private void endAnimationLine(int houseIndex, int lineIndex)
        {
            // An end event for a line that is already visible is ignored, so the spread below
            // happens once per line.
            if (currentLevel.houses[houseIndex].lines[lineIndex].state == StateLine.Visible) return;
            currentLevel.showLine(houseIndex, lineIndex);

            // Infection crosses the line both ways: if this house is infected, one window of the
            // far house is infected, and if the far house is infected, one window of this house
            // is.
            if (!currentLevel.houses[houseIndex].isEmptyInfected())
            {
                GameObject house = houseObjects[houseIndex].lines[lineIndex].GetComponent<EthernetLine>().connectHouse;
                infectWindowInHouse(house, false);
            }
            int connectedHouse = currentLevel.houses[houseIndex].lines[lineIndex].toIndex;
            if (!currentLevel.houses[connectedHouse].isEmptyInfected())
            {
                infectWindowInHouse(houses[houseIndex]);
            }
        }

        private void endAnimationWindow(int houseIndex, int windowIndex, bool isHealthing)
        {
            // Commits only a window that is still ProcessingInfect in the model, during an
            // infection animation, in a house with pending infections; other end events are
            // ignored.
            if (infectingHouses.Contains(houses[houseIndex]) && !isHealthing && currentLevel.houses[houseIndex].windows[windowIndex].state == StateWindow.ProcessingInfect)
            {
                // The value returned by the model's infectWindow is shown on the UI sum label.
                LevelUIManager.currentManager.showUpSumLabel(currentLevel.infectWindow(houseIndex, windowIndex));

                // Removes one entry, so other windows of this house that are still animating stay
                // tracked.
                infectingHouses.Remove(houses[houseIndex]);
                // Infection spreads one window into each house the model links to this house.
                int[] connectedHouses = currentLevel.houseIndexLineAfterInfectingHouseWithIndex(houseIndex);
                foreach (int i in connectedHouses)
                {
                    infectWindowInHouse(houses[i]);
                }
                // A house's wifi infection ends when one of its windows finishes infecting, which
                // frees a slot for infectHousesThroughWifi.
                if (autoInfectingHouses.Contains(houses[houseIndex]))
                {
                    autoInfectingHouses.Remove(houses[houseIndex]);
                    houses[houseIndex].GetComponent<Animator>().SetBool("isWifiInfecting", false);
                }
            }
            // Finishes a heal: clears both animator flags, updates the model and hides the window
            // sprite.
            if (healthingWindows.Contains(houseObjects[houseIndex].windows[windowIndex]) && isHealthing)
            {
                healthingWindows.Remove(houseObjects[houseIndex].windows[windowIndex]);
                houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isInfected", false);
                houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isHealthing", false);
                currentLevel.healthWindow(houseIndex, windowIndex);
                houseObjects[houseIndex].windows[windowIndex].GetComponent<SpriteRenderer>().enabled = false;
            }
        }

        public void infectWindowInHouse(GameObject house, bool isAuto = false, MinigameType type = MinigameType.Tapper)
        {
            // The house must be in houses, because IndexOf would give -1 and the lookups below
            // would fail.
            int houseIndex = houses.IndexOf(house);
            if (currentLevel.houses[houseIndex].isFullInfected()) return;
            // Window count per infection: 1 for wifi and Tapper, 3 for Logic, 5 for Electric.
            int countWindows = 1;
            if (!isAuto)
            {
                if (type == MinigameType.Logic)
                {
                    countWindows = 3;
                }
                else if (type == MinigameType.Electric)
                {
                    countWindows = 5;
                }
            }
            int[] infects = currentLevel.selectWindowsForInfect(houseIndex, isAuto, countWindows);
            // The model signals that there is nothing to infect by returning a single -1.
            if (infects.Length == 1 && infects[0] == -1) return;
            if (isAuto)
            {
                house.GetComponent<Animator>().SetBool("isWifiInfecting", true);
                autoInfectingHouses.Add(house);
            }
            // Adds one entry per window so that each finished animation consumes exactly one.
            foreach (int i in infects)
            {
                infectingHouses.Add(house);
                houseObjects[houseIndex].windows[i].GetComponent<Animator>().SetBool("isInfected", true);
            }
        }

        /// <summary>
        /// Order per tick: reveal pending ethernet lines, show lines between fully infected houses,
        /// then start wifi infections.
        /// </summary>
        void tick()
        {
            infectEthernetIfCan();
            connectLinesOnFullHousesIfCan();
            infectHousesThroughWifi();
        }

        void infectEthernetIfCan()
        {
            // lastCountLines holds the number of line reveals that are pending; it is reset to 0
            // once they are started.
            if (currentLevel.virus.propagation.ethernet.lastCountLines == 0)
                return;

            for (int i = 0; i < currentLevel.virus.propagation.ethernet.lastCountLines; i++)
            {
                Vector2Int houseAndLine = currentLevel.selectHouseAndLineForShowing();
                // A -1 in either index means the model found no line to show.
                if (houseAndLine.x != -1 && houseAndLine.y != -1)
                {
                    houseObjects[houseAndLine.x].lines[houseAndLine.y].GetComponent<Animator>().SetBool("isShowed", true);
                }
            }
            currentLevel.virus.propagation.ethernet.lastCountLines = 0;
        }

        void infectHousesThroughWifi()
        {
            // With partAutomatic 0.25 and 10 houses, up to 2 houses may infect over wifi at once,
            // and at least 1 always may. With 1 already active, 1 more starts.
            int canInfect = (int)(currentLevel.virus.propagation.wifi.partAutomatic * houses.Count);
            if (canInfect < 1) canInfect = 1;
            int countCanInfect = canInfect - autoInfectingHouses.Count;
            if (countCanInfect > 0)
            {
                // Candidates are houses that are partly infected, below the wifi window share
                // limit and not already infecting over wifi; the IndexOf mapping relies on both
                // house lists sharing one order.
                List<House> findedHouses = currentLevel.houses.FindAll((House h) =>
                                    !h.isFullInfected() && !h.isEmptyInfected() &&
                                    h.partInfectedWindows() < currentLevel.virus.propagation.wifi.maxPartWindows &&
                                    !autoInfectingHouses.Contains(houses[currentLevel.houses.IndexOf(h)]));

                // Takes candidates in model order until the free slots are used.
                for (int i = 0; i < Math.Min(countCanInfect, findedHouses.Count); i++)
                {
                    House houseToInfect = findedHouses[i];
                    GameObject house = houses[currentLevel.houses.IndexOf(houseToInfect)];
                    infectWindowInHouse(house, true);
                }
            }
        }

        void connectLinesOnFullHousesIfCan()
        {
            Vector2Int[] houseIndexesAndLinesIndexes = currentLevel.indexHouseAndLinesBetweenFullHouses();
            foreach (Vector2Int indexes in houseIndexesAndLinesIndexes)
            {
                houseObjects[indexes.x].lines[indexes.y].GetComponent<Animator>().SetBool("isShowed", true);
            }
        }

        /// <summary>
        /// Pausing sets every house, window and line animator to speed 0, and resuming sets them
        /// back to 1.
        /// </summary>
        void changeSpeed(bool toPaused)
        {
            foreach (GameObject house in houses)
            {
                // Skips house objects that have been destroyed.
                if (house == null)
                {
                    continue;
                }
                house.GetComponent<Animator>().speed = toPaused ? 0 : 1;

                int houseIndex = houses.IndexOf(house);
                HouseObject houseObject = houseObjects[houseIndex];

                foreach (GameObject window in houseObject.windows)
                {
                    window.GetComponent<Animator>().speed = toPaused ? 0 : 1;
                }
                foreach (GameObject line in houseObject.lines)
                {
                    line.GetComponent<Animator>().speed = toPaused ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// Setup runs only once, after both the current level and the level manager exist.
        /// </summary>
        void trySetup()
        {
            if (!isSetuped && Level.CurrentLevel != null && LevelManager.currentManager != null)
            {
                setup();
                isSetuped = true;
            }
        }

        void setup()
        {
            // Takes only direct children whose names contain "house" in any case, in hierarchy
            // order.
            foreach (Transform house in housesContainer.transform)
            {
                if (house.gameObject.name.ToLower().Contains("house"))
                {
                    houses.Add(house.gameObject);
                }
            }

            // Ticks and pause or resume changes come from LevelManager through these delegates.
            LevelManager.currentManager.changeSpeedDelegate += changeSpeed;
            LevelManager.currentManager.tickDelegate += tick;

            currentLevel = Level.CurrentLevel;

            List<int> windowsOnHouse = new List<int>();
            List<List<Line>> linesOfHouses = new List<List<Line>>();

            houseObjects = new List<HouseObject>();

            foreach (GameObject house in houses)
            {
                int houseIndex = houses.IndexOf(house);
                int windowIndex = 0;
                int lineIndex = 0;

                List<Line> lines = new List<Line>();
                houseObjects.Add(new HouseObject());

                // Children are sorted by name; a name containing both "window" and "line" would be
                // registered as both.
                foreach (Transform item in house.transform)
                {
                    if (item.gameObject.name.ToLower().Contains("window"))
                    {
                        item.GetComponent<Screens.Levels.Views.Window>().animationEnd += endAnimationWindow;
                        item.GetComponent<Screens.Levels.Views.Window>().setupIndexes(houseIndex, windowIndex);
                        houseObjects[houseIndex].windows.Add(item.gameObject);
                        windowIndex++;
                    }
                    if (item.gameObject.name.ToLower().Contains("line"))
                    {
                        houseObjects[houseIndex].lines.Add(item.gameObject);
                        item.gameObject.GetComponent<EthernetLine>().animationEnd += endAnimationLine;
                        item.gameObject.GetComponent<EthernetLine>().setup(houseIndex, lineIndex);
                        lineIndex++;
                        // Every line must name the house it connects to, or setup stops with an
                        // exception.
                        if (item.gameObject.GetComponent<EthernetLine>().connectHouse == null)
                        {
                            throw new Exception("Connect House is Null");
                        }
                        lines.Add(new Line(houseIndex, houses.IndexOf(item.gameObject.GetComponent<EthernetLine>().connectHouse)));
                    }
                }
                // After the loop, windowIndex equals the number of windows in this house.
                windowsOnHouse.Add(windowIndex);
                linesOfHouses.Add(lines);
            }

            // On the first run the model is built from the counts found in the scene and saved; on
            // later runs the animators are brought into line with the saved state.
            if (!currentLevel.isSetup)
            {
                currentLevel.setupWindowsAndLines(windowsOnHouse , linesOfHouses);
                UserManager.SharedManager.saveCurrentUser();
            }
            else
            {
                for (int houseIndex = 0; houseIndex < currentLevel.houses.Count; houseIndex++)
                {
                    House house = currentLevel.houses[houseIndex];
                    for (int windowIndex = 0; windowIndex < currentLevel.houses[houseIndex].windows.Count; windowIndex++)
                    {
                        if (house.windows[windowIndex].state == StateWindow.Infected)
                        {
                            houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isInfected",true);
                            // Playing at normalized time 1 jumps to the end of the infected state,
                            // so the window appears already infected without replaying the
                            // animation.
                            houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1);
                        }
                        else if (house.windows[windowIndex].state == StateWindow.ProcessingInfect)
                        {
                            // A window left mid-infection by wifi also restores the house's wifi
                            // animation and its slot.
                            if (house.windows[windowIndex].isWifiInfecting)
                            {
                                houses[houseIndex].GetComponent<Animator>().SetBool("isWifiInfecting", true);
                                autoInfectingHouses.Add(houses[houseIndex]);
                            }

                            // Windows left mid-infection are tracked again, so their animation end
                            // still commits them.
                            infectingHouses.Add(houses[houseIndex]);
                            houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isInfected", true);
                        }
                        else if (house.windows[windowIndex].state == StateWindow.ProcessingHealthing)
                        {
                            // A window left mid-heal is shown fully infected first, then its heal
                            // flag restarts the heal animation, whose end completes the heal.
                            healthingWindows.Add(houseObjects[houseIndex].windows[windowIndex]);
                            houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isInfected", true);
                            houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1);
                            houseObjects[houseIndex].windows[windowIndex].GetComponent<Animator>().SetBool("isHealthing", true);
                        }
                    }
                    for (int lineIndex = 0; lineIndex < currentLevel.houses[houseIndex].lines.Count; lineIndex++)
                    {
                        if (house.lines[lineIndex].state == StateLine.Visible)
                        {
                            houseObjects[houseIndex].lines[lineIndex].GetComponent<Animator>().SetBool("isShowed", true);
                            // Visible lines jump to the end of the show state; lines that were
                            // still showing only get the flag, so endAnimationLine completes them.
                            houseObjects[houseIndex].lines[lineIndex].GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.show"), 0, 1);
                        }
                        else if (house.lines[lineIndex].state == StateLine.IsShowing)
                        {
                            houseObjects[houseIndex].lines[lineIndex].GetComponent<Animator>().SetBool("isShowed", true);
                        }
                    }
                }
            }
        }
    }
}
