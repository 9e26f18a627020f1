/*
 * Serializable game state for a level in which the windows of houses and a pool of phones get
 * infected while an antivirus grows. Level holds the houses, counters and money. Its select
 * methods mark windows or lines as in progress and return their indices, and infectWindow,
 * healthWindow and showLine finish those changes, adjust counters and save through UserManager.
 * Virus groups ability trees whose progress methods read per-level values from SharedConfig, and
 * Profit sums their coefficients for rewards and detection. User keeps opened and passed levels
 * and merges repeated passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Config.Modification;
using UnityEngine;

namespace Models {
  [Serializable]
  public class Line {
    public int toIndex;
    public int fromIndex;
    public StateLine state;

    public Line(int fromIndex, int toIndex) {
      this.toIndex = toIndex;
      this.fromIndex = fromIndex;
    }
  }

  [Serializable]
  public class Window {
    public StateWindow state;
    /// <summary>
    /// Set on first infection and never cleared by healthWindow, so infectWindow pays the full
    /// window reward only once per window.
    /// </summary>
    public bool alreadyInfected = false;
    public bool isWifiInfecting = false;
  }

  [Serializable]
  public class House {
    public List<Window> windows = new List<Window>();
    public List<Line> lines;
    
    public House(int countWindows, List<Line> lines) {
      for (int i = 0; i < countWindows; i++) {
        this.windows.Add(new Window());
      }
      this.lines = lines;
    }
    
    /// <summary>
    /// True when no window is NotInfected, so windows still in a processing state count as infected
    /// here. A house with no windows returns true.
    /// </summary>
    public bool isFullInfected() {
      return !windows.Select(w => w.state).Contains(StateWindow.NotInfected);
    }
    
    /// <summary>
    /// Only the Infected state counts, so a house whose windows are all processing is reported as
    /// empty.
    /// </summary>
    public bool isEmptyInfected() {
      return !windows.Select(w => w.state).Contains(StateWindow.Infected);
    }

    /// <summary>
    /// Share of windows in the Infected state, for example 3 of 12 gives 0.25. With no windows the
    /// double division yields NaN.
    /// </summary>
    public double partInfectedWindows() {
      return ((double)windows.FindAll(window => window.state == StateWindow.Infected).Count) / ((double)windows.Count);
    }
  }

  [Serializable]
  public class SpecialHouse {
    public float progress;
  }

  [Serializable]
  public class Secret {
    public bool isOpened;
  }

  [Serializable]
  public class Level {
    public Dictionary<string, object> additionalObjects = new Dictionary<string, object>();

#region GameState
    public bool isWin = false;
    public bool isLose = false;
    public bool penaltyAntivirusAfterLosingMinigame = true;
    public int countTicks = 0;
    public int countWindows = 0;
    public int processingWindows = 0;
    public int infectedWindows = 0;
    public int infectedPhones = 0;
    public int maxInfectedCountPhones = 0;
    public int countPhones = 100;
    public int maxProcessingInfectingPhones = 1;
    public int countVirusPhones = 1;
    public int timeActiveVirusPhone = 10;
    public int timeInactiveVirusPhone = 10;
    public List<String> availableCodes = new List<string> {
      "invisibility_1"
    };
    public List<String> hiddenAbilities = new List<string>();
    public double profitPhone = 4;
    public double profitWindow = 7;
    public double countMoney = 60;
    public double coefAntivirus = 1.9;
    public double decreaseCoefAntivirus = 1.0;
    public int procentForActivateAntivirus = 20;
    public string chapterId;
    public string levelId;
    public string nameScene;
    public bool isSetup = false;
    public string leaderboardId;

    public bool liveAntivirus = false;
    public double ticksLivingAntivirus = 0;

    /// <summary>
    /// Reads the JSON text asset at the config's pathToJson from Resources, then overwrites the ids
    /// and scene name with the config's values.
    /// </summary>
    public static Level initFromConfigLevel(string chapterId, Config.Level configLevel){
      string json = configLevel.pathToJson;
      var loaded = Resources.Load<TextAsset>(json);
      var level = JsonUtility.FromJson<Level> (loaded.text);
      level.levelId = configLevel.id;
      level.chapterId = chapterId;
      level.nameScene = configLevel.nameScene;
      return level;
    }

    /// <summary>
    /// Integer division makes each 12 ticks one day, starting at day 1: ticks 0 to 11 give 1, and
    /// 25 gives 3.
    /// </summary>
    public int countDays {
      get {
        return Mathf.FloorToInt(countTicks / 12) + 1;
      }
    }

    /// <summary>
    /// Builds one House per entry, pairing countWindows[i] with arrayListLines[i], so the second
    /// list needs at least as many entries. Runs once: after isSetup is set, later calls keep the
    /// existing houses. forceAntivirus returns 0 until this has run.
    /// </summary>
    public void setupWindowsAndLines(List<int> countWindows, List<List<Line>> arrayListLines) {
      if (isSetup) {
        return;
      }

      this.houses = new List<House>();
      for (int i = 0; i < countWindows.Count; i++) {
        houses.Add(new House(countWindows[i], arrayListLines[i]));
      }
      this.countWindows = countWindows.Sum();

      isSetup = true;
    }

    /// <summary>
    /// Replaces any existing list on each call, resetting all progress to zero.
    /// </summary>
    public void setupSpecialHouses(int countSpecial) {
      this.specialHouses = new List<SpecialHouse>();
      for (int i = 0; i < countSpecial; i++) {
        this.specialHouses.Add(new SpecialHouse());
      }
    }

    /// <summary>
    /// Each call starts every secret closed again.
    /// </summary>
    public void setupSecrets(int countSecrets) {
      this.secrets = new List<Secret>();
      for (int i = 0; i < countSecrets; i++) {
        this.secrets.Add(new Secret());
      }
    }

    /// <summary>
    /// Shared static slot for the level being played; MoneySecret ignores touches while it is null.
    /// </summary>
    public static Level CurrentLevel { get; set; } = null;

    public List<House> houses;
    public List<SpecialHouse> specialHouses = null;
    public List<Secret> secrets = null;
#endregion

    public Virus virus = new Virus();

    public Level() {
      
    }

    public bool isFullInfected(int houseIndex) {
      return houses[houseIndex].isFullInfected();
    }
    
    public List<Secret> openSecrets() {
      return this.secrets.FindAll(x => x.isOpened).ToList();
    }

    /// <summary>
    /// Picks up to countForInfecting distinct random NotInfected windows, marks them
    /// ProcessingInfect and returns their indices; infectWindow later finishes each one. Removing
    /// each pick from the candidate list prevents duplicates. Returns {-1} when none are free.
    /// Asking for 3 with 2 free returns two indices and adds 2 to processingWindows.
    /// </summary>
    public int[] selectWindowsForInfect(int houseIndex, bool wifiAuto, int countForInfecting = 1) {
      var windows = this.houses[houseIndex].windows.FindAll(x => x.state == StateWindow.NotInfected);
      
      if (windows.Count == 0) {
        return new int[]{-1};
      }
      
      int count = Mathf.Min(countForInfecting, windows.Count);
      int[] ids = new int[count];
      // The count is added up front, and infectWindow subtracts one per finished window, so each
      // returned index should be completed once.
      this.processingWindows += count;
      for (int i = 0; i < count; i++) {
        int index = UnityEngine.Random.Range(0, windows.Count);
        windows[index].state = StateWindow.ProcessingInfect;
        windows[index].isWifiInfecting = wifiAuto;

        // Converts the position in the filtered list back to the window's index in the house.
        ids[i] = this.houses[houseIndex].windows.IndexOf(windows[index]);
        windows.RemoveAt(index);
      }

      return ids;
    }

    /// <summary>
    /// Marks up to maxCount random Infected windows across houses as ProcessingHealthing and
    /// returns (house index, window index) pairs for healthWindow. A picked window leaves the
    /// Infected state, so it cannot be chosen twice. A house is dropped once it has none left,
    /// which ends the loop when the supply runs out before maxCount.
    /// </summary>
    public Vector2Int[] selectHousesAndWindowsForHealth(int maxCount) {
      List<Vector2Int> indices = new List<Vector2Int>();
      if (maxCount <= 0) {
        return indices.ToArray();
      }
      List<House> housesWithInfected = houses.FindAll(house => {
        return !house.isEmptyInfected();
      });

      int countForChoise = maxCount;
      while (countForChoise > 0 && housesWithInfected.Count > 0) {
        int indexHouse = UnityEngine.Random.Range(0, housesWithInfected.Count);
        var windowsWithInfected = housesWithInfected[indexHouse].windows.FindAll(w => w.state == StateWindow.Infected);

        int indexWindow = UnityEngine.Random.Range(0, windowsWithInfected.Count);
        this.processingWindows += 1;
        windowsWithInfected[indexWindow].state = StateWindow.ProcessingHealthing;
        countForChoise -= 1;
        indices.Add(new Vector2Int(houses.IndexOf(housesWithInfected[indexHouse]), housesWithInfected[indexHouse].windows.IndexOf(windowsWithInfected[indexWindow])));

        if (housesWithInfected[indexHouse].isEmptyInfected()) {
          housesWithInfected.RemoveAt(indexHouse);
        }
      }
      
      return indices.ToArray();
    }

    /// <summary>
    /// Finds fully infected houses that have a Hidden line to another fully infected house. It
    /// flags each such line IsShowing and returns (line.fromIndex, line position in the house's
    /// list). The flag keeps a line from being returned on a later call, and the Contains check
    /// skips repeats within one call.
    /// </summary>
    public Vector2Int[] indexHouseAndLinesBetweenFullHouses() {
      var housesFullInfected = houses.FindAll(house => {
        var hiddenLinesToFullHouses = house.lines.FindAll(line => {
          return houses[line.toIndex].isFullInfected() && line.state == StateLine.Hidden;
        });
        return house.isFullInfected() && hiddenLinesToFullHouses.Count != 0;
      });

      List<Vector2Int> indices = new List<Vector2Int>();
      foreach (var house in housesFullInfected) {
        foreach (var line in house.lines) {
          Vector2Int index = new Vector2Int(line.fromIndex, house.lines.IndexOf(line));
          if (line.state == StateLine.Hidden && houses[line.toIndex].isFullInfected() && !indices.Contains(index)) {
            indices.Add(index);
            line.state = StateLine.IsShowing;
          }
        }
      }

      return indices.ToArray();
    }

    /// <summary>
    /// Collects the houses holding a Visible line that touches houseIndex, then walks every Visible
    /// line of those houses. The other end is toIndex when fromIndex equals houseIndex, and
    /// fromIndex otherwise. Each such house with no Infected windows is returned once.
    /// </summary>
    public int[] houseIndexLineAfterInfectingHouseWithIndex(int houseIndex) {
      var housesWithInfectedRelating = this.houses.FindAll(house => {
        var relatingLine = house.lines.Find(line => {
          return (line.toIndex == houseIndex || line.fromIndex == houseIndex) && line.state == StateLine.Visible;
        });
        return relatingLine != null;
      });

      List<int> indices = new List<int>();
      if (housesWithInfectedRelating.Count != 0) {
        foreach (var house in housesWithInfectedRelating) {
          foreach (var line in house.lines) {
            if (line.state == StateLine.Visible) {
              int relatingHouseIndex = line.fromIndex == houseIndex ? line.toIndex : line.fromIndex;
              var relatingHouse = this.houses[relatingHouseIndex];

              if (relatingHouse.isEmptyInfected() && !indices.Contains(relatingHouseIndex)) {
                indices.Add(relatingHouseIndex);
              }
            }
          }
        }
      }
      
      return indices.ToArray();
    }

    /// <summary>
    /// Chooses a random Hidden line, preferring houses that already have an Infected window and
    /// otherwise taking any house with a Hidden line. The line is flagged IsShowing and returned as
    /// (house index, line index) for showLine; (-1, -1) means no Hidden line remains.
    /// </summary>
    public Vector2Int selectHouseAndLineForShowing() {
      List<House> optionalHouses = null;
      var halfInfectedHouses = houses.FindAll(x => !x.isEmptyInfected() && x.lines.Select(l => l.state).Contains(StateLine.Hidden));
      if (halfInfectedHouses.Count == 0) {
        optionalHouses = houses.FindAll(x => x.lines.Select(l => l.state).Contains(StateLine.Hidden));
      } else {
        optionalHouses = halfInfectedHouses;
      }
      if (optionalHouses == null || optionalHouses.Count == 0) {
        return new Vector2Int(-1, -1);
      }

      int indexHouse = UnityEngine.Random.Range(0, optionalHouses.Count);
      var house = optionalHouses[indexHouse];
      var hiddenLines = house.lines.FindAll(x => x.state == StateLine.Hidden);

      int indexLine = UnityEngine.Random.Range(0, hiddenLines.Count);
      var line = hiddenLines[indexLine];
      int index = house.lines.IndexOf(line);
      house.lines[index].state = StateLine.IsShowing;
      return new Vector2Int(houses.IndexOf(house), index);
    }

    /// <summary>
    /// Completes a line flagged by selectHouseAndLineForShowing or
    /// indexHouseAndLinesBetweenFullHouses, then saves the user.
    /// </summary>
    public void showLine(int houseIndex, int lineIndex) {
      houses[houseIndex].lines[lineIndex].state = StateLine.Visible;
      UserManager.SharedManager.saveCurrentUser();
    }

    /// <summary>
    /// Moves one window from processing to infected and pays for it. A first infection earns
    /// profitWindow times the profit coefficient, and a reinfection earns only the coefficient.
    /// With profitWindow 7 and a coefficient of 1.5 that is 10.5, then 1.5.
    /// </summary>
    public double infectWindow(int houseIndex, int windowIndex) {
      this.infectedWindows += 1;
      this.processingWindows -= 1;
      houses[houseIndex].windows[windowIndex].state = StateWindow.Infected;

      double increaseCoeffMoney = this.profitWindow * this.virus.profit.increaseCoeff;
      if (houses[houseIndex].windows[windowIndex].alreadyInfected) {
        increaseCoeffMoney = this.virus.profit.increaseCoeff;
      } else {
        houses[houseIndex].windows[windowIndex].alreadyInfected = true;
      }

      this.countMoney += increaseCoeffMoney;
      UserManager.SharedManager.saveCurrentUser();
      return increaseCoeffMoney;
    }

    /// <summary>
    /// Counterpart for the windows picked by selectHousesAndWindowsForHealth. alreadyInfected stays
    /// set.
    /// </summary>
    public void healthWindow(int houseIndex, int windowIndex) {
      this.infectedWindows -= 1;
      this.processingWindows -= 1;
      houses[houseIndex].windows[windowIndex].state = StateWindow.NotInfected;
      UserManager.SharedManager.saveCurrentUser();
    }

    /// <summary>
    /// The infected phone count is capped at countPhones. The full profitPhone reward is paid only
    /// when the count passes the highest count reached before; otherwise only the coefficient is
    /// paid. At a cap of 100 the count stays 100, sets no new maximum and so pays just the
    /// coefficient.
    /// </summary>
    public double infectPhone() {
      this.infectedPhones += 1;
      this.infectedPhones = this.infectedPhones > this.countPhones ? this.countPhones : this.infectedPhones;
      
      double increaseCoefMoney = this.profitPhone * this.virus.profit.increaseCoeff;
      if (this.infectedPhones > this.maxInfectedCountPhones) {
        this.maxInfectedCountPhones = this.infectedPhones;
      } else {
        increaseCoefMoney = this.virus.profit.increaseCoeff;
      }

      this.countMoney += increaseCoefMoney;
      UserManager.SharedManager.saveCurrentUser();
      return increaseCoefMoney;
    }

    /// <summary>
    /// While invisibility ticks remain, one is used up and the antivirus does not age. Otherwise a
    /// live antivirus gains decreaseCoefAntivirus per tick, which drives forceAntivirus.
    /// </summary>
    public void tick() {
      this.countTicks += 1;
      
      if (this.virus.codes.countTicksInvisibility > 0) {
        virus.codes.countTicksInvisibility -= 1;
      } else if(liveAntivirus) {
        ticksLivingAntivirus += decreaseCoefAntivirus;
      }
    }

    /// <summary>
    /// Integer score built from four parts. It starts with 2 and adds the number of lines whose
    /// state casts to 2. It adds houses.Count times the wifi automatic part. Last, the bluetooth
    /// and network terms (countAutomatic times chance over 100) are summed, truncated and
    /// multiplied by countVirusPhones. The whole total is then doubled.
    /// </summary>
    public int forceVirus() {
      return (2 + houses.Select(h => h.lines).Aggregate(0, (acc, list) => acc + list.Aggregate(0, (sum, line) => sum + ((int) line.state == 2 ? 1 : 0))) + (int) (houses.Count * this.virus.propagation.wifi.partAutomatic * 1.0) + (int) ((this.virus.propagation.bluetooth.countAutomatic * this.virus.propagation.bluetooth.chance / 100) * 1 + (this.virus.propagation.network.countAutomatic * this.virus.propagation.network.chance / 100) * 1) * this.countVirusPhones) * 2;
    }

    /// <summary>
    /// Zero during invisibility or before setupWindowsAndLines. Otherwise it multiplies the
    /// coefficient sum (coefAntivirus, 0.6 times detection, and 0.2 times the infected share of all
    /// windows and phones) by ticksLivingAntivirus times 0.028 and truncates. Example: 1.9 + 0 +
    /// 0.2*0.5 gives 2.0, and with 50 ticks that is 2.8, returned as 2.
    /// </summary>
    public int forceAntivirus() {
      if (virus.codes.countTicksInvisibility > 0 || !isSetup) {
        return 0;
      }
      
      return (int) ((coefAntivirus + (this.virus.profit.detection *0.6) + ((double)(this.infectedWindows + this.infectedPhones) / (double)(this.countWindows + this.countPhones) * 0.2)) * (ticksLivingAntivirus * 0.014 * 2.0));
    }

    /// <summary>
    /// Divides force by 0.014 and by the same coefficient sum as forceAntivirus, truncating to
    /// whole ticks.
    /// </summary>
    public int ticksByForceAntivirus(double force) {
      return (int)(force / 0.014 / (coefAntivirus + (this.virus.profit.detection *0.6) + ((double)(this.infectedWindows + this.infectedPhones) / (double)(this.countWindows + this.countPhones) * 0.2)));
    }

    /// <summary>
    /// Until this is called, tick does not grow ticksLivingAntivirus.
    /// </summary>
    public void activateAntivirus() {
      this.liveAntivirus = true;
    }

    /// <summary>
    /// Needs a truncated infection percentage of at least 100 and every special house at progress
    /// 100 or more. A null or empty special house list does not block the win.
    /// </summary>
    public bool checkWin() {
      bool checkSpecial = true;
      if (specialHouses != null) {
        foreach(var house in this.specialHouses) {
          checkSpecial = checkSpecial && (house.progress >= 100);
        }
      }
      
      return (this.procentInfected() >= 100) && checkSpecial;
    }

    /// <summary>
    /// No antivirus force means no loss. Otherwise the antivirus lead over the virus is halved with
    /// integer division and must reach the total of infected windows and phones. A force of 50
    /// against 10 gives 20, so the player loses with 20 or fewer infected.
    /// </summary>
    public bool checkLose() {
      int forceAnti = this.forceAntivirus();
      if (forceAnti == 0) {
        return false;
      }
      return ((forceAnti - this.forceVirus()) / 2) >= (this.infectedWindows + this.infectedPhones);
    }

    /// <summary>
    /// processingWindows is added to the infected counts, and integer math truncates. For example,
    /// 30 phones and 6 windows infected out of 120 gives 30. Returns 0 when there are no windows or
    /// phones.
    /// </summary>
    public int procentInfected() {
      if (this.countWindows + this.countPhones == 0) {
        return 0;
      }
      return 100 * (this.infectedPhones + this.infectedWindows + this.processingWindows)/(this.countPhones + this.countWindows);
    }

    /// <summary>
    /// Unlike procentInfected, a zero count reports 100 rather than 0.
    /// </summary>
    public int procentWindowsInfected() {
      if (this.countWindows == 0) {
        return 100;
      }
      return 100 * (this.infectedWindows + this.processingWindows)/(this.countWindows);
    }

    public int procentPhonesInfected() {
      if (this.countPhones == 0) {
        return 100;
      }
      return 100 * (this.infectedPhones)/(this.countPhones);
    }
  }

  [Serializable]
  public class SpamAbility : ProfitAbility {
    public SpamAbility() { }

    /// <summary>
    /// base.progress raises currentLevel first, so level 1 adds element 0 of the config arrays.
    /// Profit and detection accumulate across levels, so the arrays need an entry for every level
    /// reached.
    /// </summary>
    public override void progress() {
      base.progress();
      this.increaseCoeff += SharedConfig.virus.profit.spam.profits[this.currentLevel - 1];
      this.detection += SharedConfig.virus.profit.spam.detections[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class TheftAbility : ProfitAbility  {
    public TheftAbility() { }

    public override void progress() {
      base.progress();
      this.increaseCoeff += SharedConfig.virus.profit.theft.profits[this.currentLevel - 1];
      this.detection += SharedConfig.virus.profit.theft.detections[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class ControlAbility : ProfitAbility {
    public ControlAbility() { }

    public override void progress() {
      base.progress();
      this.increaseCoeff += SharedConfig.virus.profit.control.profits[this.currentLevel - 1];
      this.detection += SharedConfig.virus.profit.control.detections[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class ProfitAbility : Ability {
    /// <summary>
    /// Bonus added on top of the base 1.0 in Profit.increaseCoeff.
    /// </summary>
    public double increaseCoeff = 0;
    /// <summary>
    /// Summed by Profit.detection, which raises forceAntivirus by 0.6 per unit.
    /// </summary>
    public double detection = 0;
    
    public ProfitAbility() {}
  }

  [Serializable]
  public class Profit {
    public TheftAbility theft = new TheftAbility();
    public SpamAbility spam = new SpamAbility();
    public ControlAbility control = new ControlAbility();
    
    /// <summary>
    /// Base of 1.0 plus each ability's bonus. Bonuses of 0.2, 0.3 and 0 give 1.5, the multiplier
    /// used by infectWindow and infectPhone.
    /// </summary>
    public double increaseCoeff {
      get {
        return 1.0 + this.theft.increaseCoeff + this.spam.increaseCoeff + this.control.increaseCoeff;
      }
    }
    public double detection {
      get {
        return this.theft.detection + this.spam.detection + this.control.detection;
      }
    }
    
    /// <summary>
    /// Produces entries like "theft: 1", joined by a semicolon and a newline.
    /// </summary>
    public String description() {
      Dictionary<string, int> dict = new Dictionary<string, int>();
      dict.Add("theft", this.theft.currentLevel);
      dict.Add("spam", this.spam.currentLevel);
      dict.Add("control", this.control.currentLevel);
      return string.Join(";\n", dict.Select(x => x.Key + ": " + x.Value).ToArray());
    }
  }

  [Serializable]
  public class EthernetAbility : Ability {
    /// <summary>
    /// Adds the ethernet profit for each new level, truncated to int each time.
    /// </summary>
    public int lastCountLines = 0;

    public EthernetAbility() {}

    public override void progress() {
      base.progress();
      this.lastCountLines += (int)SharedConfig.virus.propagation.ethernet.profits[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class WifiAbility : Ability {
    public double partAutomatic = 0;
    public double maxPartWindows = 0;

    public WifiAbility() {}

    public override void progress() {
      base.progress();
      // Unlike the profit abilities, wifi and the phone abilities overwrite their values with the
      // current level's entries instead of adding to them.
      this.partAutomatic = SharedConfig.virus.propagation.wifi.profits[this.currentLevel - 1];
      this.maxPartWindows = SharedConfig.virus.propagation.wifi.partWindows[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class NetworkAbility : PhoneAbility {
    public NetworkAbility() {}
    
    public override void progress() {
      base.progress();
      this.chance = SharedConfig.virus.propagation.network.profits[this.currentLevel - 1];
      this.countAutomatic = SharedConfig.virus.propagation.network.increaseCountAutomatic[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class BluetoothAbility : PhoneAbility {
    public BluetoothAbility() {}

    public override void progress() {
      base.progress();
      this.chance = SharedConfig.virus.propagation.bluetooth.profits[this.currentLevel - 1];
      this.countAutomatic = SharedConfig.virus.propagation.bluetooth.increaseCountAutomatic[this.currentLevel - 1];
    }
  }

  [Serializable]
  public class PhoneAbility : Ability {
    /// <summary>
    /// Treated as a percentage by forceVirus, which divides it by 100.
    /// </summary>
    public double chance = 0;
    public int countAutomatic = 0;

    public PhoneAbility() {}
  }

  [Serializable]
  public class Propagation {
    public WifiAbility wifi = new WifiAbility();
    public EthernetAbility ethernet = new EthernetAbility();
    public BluetoothAbility bluetooth = new BluetoothAbility();
    public NetworkAbility network = new NetworkAbility();

    public String description() {
      Dictionary<string, int> dict = new Dictionary<string, int>();
      dict.Add("wifi", this.wifi.currentLevel);
      dict.Add("ethernet", this.ethernet.currentLevel);
      dict.Add("bluetooth", this.bluetooth.currentLevel);
      dict.Add("network", this.network.currentLevel);
      return string.Join(";\n", dict.Select(x => x.Key + ": " + x.Value).ToArray());
    }
  }

  [Serializable]
  public class PassedLevelData  {
    public string chapterId;
    public string levelId;
    public int ticks;
    public List<Secret> achivements;

    /// <summary>
    /// Stores the level's secrets list itself rather than a copy, so later changes to those Secret
    /// objects show here as well.
    /// </summary>
    public PassedLevelData(Level level) {
      this.chapterId = level.chapterId;
      this.levelId = level.levelId;
      this.ticks = level.countTicks;
      this.achivements = level.secrets;
    }
  }

  [Serializable]
  public class OpenLevelData {
    public string chapterId;
    public string levelId;

    public OpenLevelData(string chapterId, string levelId) {
      this.chapterId = chapterId;
      this.levelId = levelId;
    }

    /// <summary>
    /// Returns null when the config gives no next level id.
    /// </summary>
    public static OpenLevelData getNextLevelDataByLevel(Level level) {
      var lev = ChapterConfig.SharedConfig.getLevelByChapterAndLevelIds(level.chapterId, level.levelId);
      if (lev.nextLevelId == null) {
        return null;
      }
      return new OpenLevelData(level.chapterId, lev.nextLevelId);
    }
  }

  [Serializable]
  public class User {
    public List<PassedLevelData> passedLevels = new List<PassedLevelData>();
    public List<OpenLevelData> openLevels = new List<OpenLevelData>();
    public double countBitcoins = 0;
    public DateTime lastDateTimePlay = DateTime.MinValue;
    /// <summary>
    /// Excluded from serialization, so it is not persisted with the rest of the user.
    /// </summary>
    [NonSerialized]
    public Level lastLevelData = null;
    public bool disableAds = false;
    #region AdditionalObjects

    #endregion

    /// <summary>
    /// Adds the level only if no entry with the same chapter and level ids exists yet.
    /// </summary>
    public void addOpenLevel(OpenLevelData data) {
      if (openLevels.Find(lev => lev.chapterId == data.chapterId && lev.levelId == data.levelId) == null) {
        openLevels.Add(data);
      }
    }

    /// <summary>
    /// A first pass is stored as given. A repeat keeps the lowest tick count and takes the new
    /// achievements only when more of them are opened. Returns the stored entry.
    /// </summary>
    public PassedLevelData addPassedLevel(PassedLevelData data) {
      var finded = passedLevels.Find(lev => lev.chapterId == data.chapterId && lev.levelId == data.levelId);
      if (finded == null) {
        passedLevels.Add(data);
        finded = data;
      } else {
        finded.ticks = Mathf.Min(data.ticks, finded.ticks);

        if (data.achivements.FindAll(b => b.isOpened).Count > finded.achivements.FindAll(b => b.isOpened).Count) {
          finded.achivements = data.achivements;  
        }
      }

      return finded;
    }
  }

  [Serializable]
  public class Ability {
    public int currentLevel = 0;

    public virtual void progress() {
      currentLevel += 1;
    }
  }

  [Serializable]
  public class ProgressingAbility {
    public string tabName;
    public string abilityName;
    public DateTime dateFinish;
    
    public ProgressingAbility(string tabName, string abilityName, DateTime dateFinish) {
      this.tabName = tabName;
      this.abilityName = abilityName;
      this.dateFinish = dateFinish;
    }
  }

  [Serializable]
  public class Virus {
    public Propagation propagation = new Propagation();
    public Profit profit = new Profit();
    public Codes codes = new Codes();
    public ProgressingAbility progressingAbility = null;
    public string name = "Hackme";

    public Virus() {}

    /// <summary>
    /// Each of the seven ability levels adds a third, then the sum is halved and 1 is added. All
    /// levels at 0 give 1, and six levels in total give 2.
    /// </summary>
    public float increaseMinigameCoef() {
      return ((((float)this.propagation.bluetooth.currentLevel) / 3f)
        + ((float)this.propagation.wifi.currentLevel / 3f)
        + ((float)this.propagation.network.currentLevel / 3f)
        + ((float)this.propagation.ethernet.currentLevel / 3f)
        + ((float)this.profit.theft.currentLevel / 3f)
        + ((float)this.profit.spam.currentLevel / 3f)
        + ((float)this.profit.control.currentLevel / 3f)) / 2f + 1;
    }

    /// <summary>
    /// Matches a public field of Virus by tabName, then a public field of that object by name, both
    /// case-insensitively. An unknown name leaves a null match, so GetValue throws
    /// NullReferenceException. A matched field that is not an Ability fails the cast.
    /// </summary>
    public Ability getAbilityByName(string tabName, string name) {
      var fieldForTab = this.GetType().GetFields().ToList().Find(x => x.Name.ToLower() == tabName.ToLower());
      var field = fieldForTab.GetValue(this).GetType().GetFields().ToList().Find(x => x.Name.ToLower() == name.ToLower());
      return (Ability)field.GetValue(fieldForTab.GetValue(this));
    }

    public string description() {
      Dictionary<string, string> dict = new Dictionary<string, string>();
      dict.Add("propagation", this.propagation.description());
      dict.Add("profit", this.profit.description());
      dict.Add("codes", this.codes.description());
      return string.Join(";\n", dict.Select(x => ("{\n" + x.Key + ": " + "{\n" + x.Value + "\n}\n}")).ToArray());
    }

    /// <summary>
    /// Rounds the remaining invisibility ticks up to whole blocks of 12: 13 ticks give 2, and 12
    /// give 1.
    /// </summary>
    public int lastCodeTime() {
      if (this.codes.countTicksInvisibility > 0) {
        return (this.codes.countTicksInvisibility + 11) / 12;
      }
      return 0;
    }

    /// <summary>
    /// Applies a pending upgrade once its finish time has passed, or at once when force is set,
    /// then clears it. Returns whether an ability progressed.
    /// </summary>
    public bool makeProgressingAbility(bool force = false) {
      if (this.progressingAbility != null) {
        if (this.progressingAbility.dateFinish < System.DateTime.Now || force) {
          var ability = this.getAbilityByName(this.progressingAbility.tabName, this.progressingAbility.abilityName);
          ability.progress();
          this.progressingAbility = null;
          return true;
        }
      }
      return false;
    }
  }
}
