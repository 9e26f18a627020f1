/*
 * Holds the state of one infection level and the rules that advance it. A level is loaded from a
 * JSON resource by initFromConfigLevel, and setupWindowsAndLines then builds its houses once. The
 * selection methods move windows or lines into in-progress states and return their indices;
 * infectWindow, healthWindow and showLine later settle them, so the processing counters stay
 * balanced only if every selection is followed by its settling call. Infections add money scaled
 * by the virus profit coefficient and save the current user, while tick, forceVirus and
 * forceAntivirus drive the antivirus race that checkWin and checkLose judge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Managers;
using Config;
using UnityEngine;

namespace Common.Models
{
    [Serializable]
    public class Level : ObjectWithMoneyInterface
    {
        public Dictionary<string, object> additionalObjects = new Dictionary<string, object>();

        /// <summary>
        /// Static, so JsonUtility neither reads nor writes it along with a level's fields; it is
        /// reached through CurrentLevel.
        /// </summary>
        private static Level currentLevel;
        public LevelDifficult difficult = LevelDifficult.Normal;
        public bool isWin, isLose;
        public bool penaltyAntivirusAfterLosingMinigame = true;
        /// <summary>
        /// countWindows is overwritten by setupWindowsAndLines with the sum of the per-house
        /// counts; countTicks grows by one on each tick call.
        /// </summary>
        public int countPhones = 100, countTicks, countWindows;
        public int maxProcessingInfectingPhones = 1;
        /// <summary>
        /// processingWindows counts windows in either in-progress state; processingHealthWindows
        /// counts only those being healed, so it is a subset of processingWindows.
        /// </summary>
        public int processingHealthWindows, processingWindows;
        public int countVirusPhones = 1;
        /// <summary>
        /// maxInfectedCountPhones is the highest infectedPhones value reached; infectPhone pays the
        /// full phone profit only when that peak is passed.
        /// </summary>
        public int infectedWindows, infectedPhones, maxInfectedCountPhones;
        public int timeActiveVirusPhone = 10;
        public int timeInactiveVirusPhone = 10;

        public string chapterId, levelId, nameScene;

        public List<string> availableCodes = new List<string>() { "invisibility_1" };

        public List<Secret> secrets;
        public List<SpecialHouse> specialHouses;

        public List<House> houses;
        public List<string> hiddenAbilities = new List<string>();
        /// <summary>
        /// Guards setupWindowsAndLines so that the houses are built only once per level.
        /// </summary>
        public bool isSetup = false;

        public double profitPhone = 4, profitWindow = 7;
        public Virus virus;

        public bool isEndless;
        public string leaderboardId;
        public bool liveAntivirus, showAds, disableAllAds;

        public double countMoney = 60;

        /// <summary>
        /// coefAntivirus is the base term of the antivirus force; decreaseCoefAntivirus is what
        /// each tick adds to ticksLivingAntivirus while the antivirus is live.
        /// </summary>
        public double coefAntivirus = 1.9;
        public double decreaseCoefAntivirus = 1;
        public double coefHardAntivirus;

        public int procentForActivateAntivirus = 20;
        public int procentHardForActivateAntivirus = 0;
        public bool isCustom;

        /// <summary>
        /// Accumulated antivirus lifetime; forceAntivirus grows linearly with it.
        /// </summary>
        public double ticksLivingAntivirus = 0;

        public Level()
        {
            virus = new Virus();
        }

        public static Level CurrentLevel
        {
            get { return currentLevel; }
            set { currentLevel = value; }
        }

        public double CountMoney
        {
            get { return countMoney; }
            set { countMoney = value; }
        }

        /// <summary>
        /// Parses the text asset at configLevel.pathToJson from Resources, then sets levelId,
        /// chapterId and nameScene from the config entry, overriding any values in the JSON.
        /// </summary>
        public static Level initFromConfigLevel(string chapterId, LevelDescription configLevel)
        {
            var jsonPath = configLevel.pathToJson;
            var jsonText = Resources.Load<TextAsset>(jsonPath);
            var level = JsonUtility.FromJson<Level>(jsonText.text);
            level.levelId = configLevel.id;
            level.chapterId = chapterId;
            level.nameScene = configLevel.nameScene;
            return level;
        }

        public int countDays
        {
            // Twelve ticks make a day, counting from day 1: countTicks 0 to 11 gives 1 and 12
            // gives 2. The division is integer, so FloorToInt only converts the type.
            get { return Mathf.FloorToInt(countTicks / 12) + 1; }
        }

        /// <summary>
        /// Builds one House per entry, pairing countWindows[i] with arrayListLines[i], so
        /// arrayListLines must be at least as long as countWindows. Once isSetup is true the call
        /// does nothing, and the first layout is kept.
        /// </summary>
        public void setupWindowsAndLines(List<int> countWindows, List<List<Line>> arrayListLines)
        {
            if (isSetup)
                return;
            houses = new List<House>();
            for (var i = 0; i < countWindows.Count; i++) houses.Add(new House(countWindows[i], arrayListLines[i]));

            // this. is needed because the parameter shadows the field; e.g. counts [3, 5, 2] give
            // 10 windows.
            this.countWindows = countWindows.Sum();
            isSetup = true;
        }

        /// <summary>
        /// Replaces any existing special houses with countSpecial new ones. Zero gives an empty
        /// list, which checkWin treats as no extra condition.
        /// </summary>
        public void setupSpecialHouses(int countSpecial)
        {
            specialHouses = new List<SpecialHouse>();
            for (var i = 0; i < countSpecial; i++)
                specialHouses.Add(new SpecialHouse());
        }


        /// <summary>
        /// Replaces the secrets list with countSecrets new Secret objects; openSecrets and
        /// PassedLevelData read this list.
        /// </summary>
        public void setupSecrets(int countSecrets)
        {
            secrets = new List<Secret>();
            for (var i = 0; i < countSecrets; i++)
                secrets.Add(new Secret());
        }

        public bool isFullInfected(int houseIndex)
        {
            return houses[houseIndex].isFullInfected();
        }

        public List<Secret> openSecrets()
        {
            return secrets.FindAll(x => x.isOpened).ToList();
        }

        /// <summary>
        /// Picks up to countForInfecting not-infected windows in the house, marks each
        /// ProcessingInfect with the wifi flag, and returns their indices in the house's window
        /// list. It returns {-1} when none are left. In endless mode the last candidate is taken
        /// each time instead of a random one.
        /// </summary>
        public int[] selectWindowsForInfect(int houseIndex, bool wifiAuto, int countForInfecting = 1)
        {
            var notInfectedWindows = houses[houseIndex].windows.FindAll(x => x.state == StateWindow.NotInfected);

            if (notInfectedWindows.Count == 0)
                return new[] { -1 };
            var countSelectWindows = Mathf.Min(countForInfecting, notInfectedWindows.Count);
            var result = new int[countSelectWindows];
            // Counted as processing until infectWindow settles each one; e.g. asking for 3 when 2
            // windows are free adds 2.
            processingWindows += countSelectWindows;
            for (var i = 0; i < countSelectWindows; i++)
            {
                var random = UnityEngine.Random.Range(0, notInfectedWindows.Count);
                if (isEndless)
                    random = notInfectedWindows.Count - 1;
                notInfectedWindows[random].state = StateWindow.ProcessingInfect;
                notInfectedWindows[random].isWifiInfecting = wifiAuto;
                // IndexOf gives the position in the full window list, because notInfectedWindows
                // is a filtered copy whose positions differ.
                result[i] = houses[houseIndex].windows.IndexOf(notInfectedWindows[random]);
                // Removing the picked window keeps it from being chosen twice in one call.
                notInfectedWindows.RemoveAt(random);
            }

            return result;
        }

        /// <summary>
        /// Picks up to maxCount infected windows across houses to heal, marks each
        /// ProcessingHealthing and returns (house index, window index) pairs. A house leaves the
        /// pool once isEmptyInfected reports true after a pick, so the loop stops early when the
        /// candidates run out.
        /// </summary>
        public Vector2Int[] selectHousesAndWindowsForHealth(int maxCount)
        {
            var result = new List<Vector2Int>();
            if (maxCount <= 0)
                return result.ToArray();

            var optionalHouses = houses.FindAll(house => !house.isEmptyInfected());
            var count = maxCount;
            while (count > 0 && optionalHouses.Count > 0)
            {
                var randomHouse = UnityEngine.Random.Range(0, optionalHouses.Count);
                if (isEndless)
                    randomHouse = optionalHouses.Count - 1;

                var optionalWindows = optionalHouses[randomHouse].windows.FindAll(w => w.state == StateWindow.Infected);
                var randomWindow = UnityEngine.Random.Range(0, optionalWindows.Count);
                // Both counters rise here and fall together in healthWindow.
                processingWindows++;
                processingHealthWindows++;
                optionalWindows[randomWindow].state = StateWindow.ProcessingHealthing;
                count--;
                result.Add(new Vector2Int(houses.IndexOf(optionalHouses[randomHouse]),
                    optionalHouses[randomHouse].windows.IndexOf(optionalWindows[randomWindow])));
                if (optionalHouses[randomHouse].isEmptyInfected())
                    optionalHouses.RemoveAt(randomHouse);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Finds hidden lines where both the owning house and the house at toIndex report
        /// isFullInfected, marks each IsShowing, and returns (line.fromIndex, position in the
        /// house's lines) pairs. The first FindAll only narrows the search to houses that have at
        /// least one such line.
        /// </summary>
        public Vector2Int[] indexHouseAndLinesBetweenFullHouses()
        {
            var fullInfectedHouses = houses.FindAll(house => house.isFullInfected() &&
                                                             house.lines.Find(line =>
                                                                 houses[line.toIndex].isFullInfected() &&
                                                                 line.state == StateLine.Hidden) != null);
            var res = new List<Vector2Int>();
            foreach (var house in fullInfectedHouses)
            foreach (var line in house.lines)
            {
                var item = new Vector2Int(line.fromIndex, house.lines.IndexOf(line));
                // Because the state becomes IsShowing here, a later call skips these lines; the
                // Contains check drops repeats within this call.
                if (line.state == StateLine.Hidden && houses[line.toIndex].isFullInfected() && !res.Contains(item))
                {
                    res.Add(item);
                    line.state = StateLine.IsShowing;
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Returns the indices of houses whose isEmptyInfected is true, taken from Visible lines on
        /// houses that have a Visible line touching houseIndex, with each index listed once.
        /// </summary>
        public int[] houseIndexLineAfterInfectingHouseWithIndex(int houseIndex)
        {
            var optionalHouses = houses.FindAll(house =>
                house.lines.Find(line =>
                (line.toIndex == houseIndex || line.fromIndex == houseIndex) && line.state == StateLine.Visible) != null);
            var res = new List<int>();
            if (optionalHouses.Count == 0) return res.ToArray();

            foreach (var optionalHouse in optionalHouses)
            {
                foreach (var line in optionalHouse.lines)
                {
                    if (line.state != StateLine.Visible) continue;

                    // A line whose fromIndex is houseIndex yields its toIndex; any other line
                    // yields its fromIndex.
                    var findedIndex = line.fromIndex == houseIndex ? line.toIndex : line.fromIndex;
                    var findedHouse = houses[findedIndex];
                    if (!findedHouse.isEmptyInfected() || res.Contains(findedIndex)) continue;
                    res.Add(findedIndex);
                }
            }

            return res.ToArray();
        }

        public Vector2Int selectHouseAndLineForShowing()
        {
            List<House> optionalHouses = null;
            // ищем дома, которые уже заражены, к которым ведут еще не видимые линии
            var halfInfectedHouses = houses.FindAll(x =>
                !x.isEmptyInfected() && x.lines.Select(l => l.state).ToList().Contains(StateLine.Hidden));
            // иного варианта нет - ищем вообще дом с скрытой линией
            if (halfInfectedHouses.Count == 0)
                optionalHouses = houses.FindAll(x => x.lines.Select(l => l.state).ToList().Contains(StateLine.Hidden));
            else
                optionalHouses = halfInfectedHouses;
            // если нехде открывать, то возвращаем некорректное знач.
            if (optionalHouses == null || optionalHouses.Count == 0)
                return new Vector2Int(-1, -1);
            // Unlike the other selectors, this choice is random even when isEndless is set.
            var randomHouse = UnityEngine.Random.Range(0, optionalHouses.Count);
            var selectedHouse = optionalHouses[randomHouse];
            var optionalLines = selectedHouse.lines.FindAll(x => x.state == StateLine.Hidden);
            var randomLine = UnityEngine.Random.Range(0, optionalLines.Count);
            var selectedLine = optionalLines[randomLine];
            var lineIndex = selectedHouse.lines.IndexOf(selectedLine);
            // Marked IsShowing now so that a later call cannot pick the same line; showLine makes
            // it Visible.
            selectedHouse.lines[lineIndex].state = StateLine.IsShowing;
            return new Vector2Int(houses.IndexOf(selectedHouse), lineIndex);
        }

        /// <summary>
        /// Completes a reveal begun by selectHouseAndLineForShowing or
        /// indexHouseAndLinesBetweenFullHouses by making the line Visible, then saves the user.
        /// </summary>
        public void showLine(int houseIndex, int lineIndex)
        {
            houses[houseIndex].lines[lineIndex].state = StateLine.Visible;
            UserManager.SharedManager.saveCurrentUser();
        }


        /// <summary>
        /// Settles a window picked by selectWindowsForInfect. A window's first infection pays
        /// profitWindow times the coefficient; later infections pay only the coefficient. E.g.
        /// profitWindow 7 with coefficient 1.5 pays 10.5 the first time and 1.5 after that.
        /// healthWindow never clears alreadyInfected, so healed windows count as re-infections.
        /// </summary>
        public double infectWindow(int houseIndex, int windowIndex)
        {
            infectedWindows++;
            // Balances the increment made in selectWindowsForInfect.
            processingWindows--;
            houses[houseIndex].windows[windowIndex].state = StateWindow.Infected;
            var profit = profitWindow * virus.profit.increaseCoeff;
            if (houses[houseIndex].windows[windowIndex].alreadyInfected)
            {
                profit = virus.profit.increaseCoeff;
            }
            else
            {
                houses[houseIndex].windows[windowIndex].alreadyInfected = true;
            }

            countMoney += profit;
            UserManager.SharedManager.saveCurrentUser();
            return profit;
        }

        /// <summary>
        /// Settles a window picked by selectHousesAndWindowsForHealth, undoing the three counters
        /// raised by the infection and the healing pick; alreadyInfected stays set.
        /// </summary>
        public void healthWindow(int houseIndex, int windowIndex)
        {
            infectedWindows--;
            processingWindows--;
            processingHealthWindows--;
            houses[houseIndex].windows[windowIndex].state = StateWindow.NotInfected;
            UserManager.SharedManager.saveCurrentUser();
        }

        /// <summary>
        /// Adds one infected phone, capped at countPhones. The full profit is paid only when this
        /// passes the previous peak maxInfectedCountPhones: with a peak of 5, going from 4 to 5
        /// pays just the coefficient, and going from 5 to 6 pays profitPhone times the coefficient.
        /// Once the cap is reached, later calls pay only the coefficient.
        /// </summary>
        public double infectPhone()
        {
            infectedPhones++;
            if (infectedPhones > countPhones)
                infectedPhones = countPhones;
            var profit = profitPhone * virus.profit.increaseCoeff;
            if (infectedPhones > maxInfectedCountPhones)
                maxInfectedCountPhones = infectedPhones;
            else
                profit = virus.profit.increaseCoeff;
            countMoney += profit;
            UserManager.SharedManager.saveCurrentUser();
            return profit;
        }

        /// <summary>
        /// While invisibility ticks remain, one is used up and the antivirus lifetime does not
        /// grow; otherwise a live antivirus gains decreaseCoefAntivirus.
        /// </summary>
        public void tick()
        {
            countTicks++;
            if (virus.codes.countTicksInvisibility > 0)
                virus.codes.countTicksInvisibility--;
            else if (liveAntivirus)
                ticksLivingAntivirus += decreaseCoefAntivirus;
        }

        /// <summary>
        /// Virus force is 2 plus a quarter of the IsShowing lines, plus houses times the wifi
        /// partAutomatic, plus 30% of the phones expected from the bluetooth and network percentage
        /// chances times countVirusPhones, all doubled. Each part is truncated separately. E.g. 8
        /// showing lines, 10 houses at 0.5, and 100 phones at 10% and 0% with one virus phone give
        /// (2 + 2 + 5 + 3) * 2 = 24.
        /// </summary>
        public int forceVirus()
        {
            return (2 + (int)(houses.Select(h => h.lines)
                        .Aggregate(0, (acc, list) => acc + list.Aggregate(0, (sum, line) => sum + (line.state == StateLine.IsShowing ? 1 : 0))) * 0.25)
                      + (int)(houses.Count * virus.propagation.wifi.partAutomatic * 1)
                      + (int)(countPhones * virus.propagation.bluetooth.chance / 100 * 0.3 +
                              countPhones * virus.propagation.network.chance / 100 * 0.3) * countVirusPhones) * 2;
        }

        /// <summary>
        /// Zero during invisibility or before setup. Otherwise the coefficient sum (coefAntivirus +
        /// 0.3 * detection + 0.2 * infected share) is multiplied by 0.028 per unit of lifetime and
        /// truncated. E.g. coefficient 1.9, no detection, nothing infected and a lifetime of 100
        /// give 1.9 * 2.8 = 5.32, so 5.
        /// </summary>
        public int forceAntivirus()
        {
            if (virus.codes.countTicksInvisibility > 0 || !isSetup)
                return 0;
            return (int) ((coefAntivirus +
                          virus.profit.detection * 0.3 +
                          (double) (infectedWindows + infectedPhones) / (countWindows + countPhones) * 0.2)
                          * (ticksLivingAntivirus * 0.014 * 2));
        }

        /// <summary>
        /// Inverts forceAntivirus by returning the ticksLivingAntivirus amount that would produce
        /// force at the current coefficients, ignoring invisibility and setup. E.g. force 28 with a
        /// coefficient sum of 2 gives 28 / 0.014 / 2 / 2 = 500.
        /// </summary>
        public int ticksByForceAntivirus(double force)
        {
            return (int) (force
                      / 0.014 / 2
                      /(coefAntivirus +
                        virus.profit.detection * 0.3 +
                        (double) (infectedWindows + infectedPhones) / (countWindows + countPhones) * 0.2));
        }
        

        /// <summary>
        /// After this, each tick outside invisibility adds to ticksLivingAntivirus.
        /// </summary>
        public void activateAntivirus()
        {
            liveAntivirus = true;
        }

        /// <summary>
        /// Requires procentInfected to be 100 or more and, when special houses exist, every one of
        /// them at progress 100 or more; a null or empty list adds no condition.
        /// </summary>
        public bool checkWin()
        {
            bool check = true;
            if (specialHouses != null)
                foreach (var specialHouse in specialHouses)
                    check = check && specialHouse.progress >= 100;
            return procentInfected() >= 100 && check;
        }

        /// <summary>
        /// Loses when the antivirus lead over the virus, halved by integer division, reaches the
        /// count of infected windows and phones. An antivirus force that truncates to 0 never
        /// loses. E.g. antivirus 60 and virus 24 give 18, which loses against 18 infected.
        /// </summary>
        public bool checkLose()
        {
            var value = forceAntivirus();
            if (value == 0) return false;
            return (value - forceVirus()) / 2 >= infectedWindows + infectedPhones;
        }

        public int procentInfected()
        {
            // Zero totals report 0 here, while the two per-type percentages below report 100.
            if (countWindows + countPhones == 0)
                return 0;
            // Windows still being infected count as infected, so this can reach 100 before every
            // infection finishes; windows being healed are already in infectedWindows.
            return 100 * (infectedPhones + infectedWindows + processingWindows - processingHealthWindows) / (countPhones + countWindows);
        }

        /// <summary>
        /// Applies procentInfected's in-progress rule to windows alone; e.g. 6 infected plus 2
        /// being infected out of 10 gives 80.
        /// </summary>
        public int procentWindowsInfected()
        {
            if (countWindows == 0)
                return 100;
            return 100 * (infectedWindows + processingWindows - processingHealthWindows) / countWindows;
        }

        /// <summary>
        /// Integer percentage of phones infected, or 100 when there are no phones.
        /// </summary>
        public int procentPhonesInfected()
        {
            if (countPhones == 0)
                return 100;
            return 100 * infectedPhones / countPhones;
        }
    }
}
