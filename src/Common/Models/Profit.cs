/*
 * Groups the theft, spam and control upgrades and combines them. increaseCoeff starts at 1.0 and
 * adds each upgrade's bonus, so bonuses of 0.2, 0.1 and 0 give 1.3. detection is a plain sum,
 * which Level.forceAntivirus reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
    [Serializable]
    public class Profit
    {
        public TheftAbility theft = new TheftAbility();
        public SpamAbility spam = new SpamAbility();
        public ControlAbility control = new ControlAbility();

        public double increaseCoeff
        {
            get { return 1.0 + theft.increaseCoeff + spam.increaseCoeff + control.increaseCoeff; }
        }

        public double detection
        {
            get { return theft.detection + spam.detection + control.detection; }
        }

        /// <summary>
        /// Builds one "name: level" entry per upgrade, joined by a semicolon and a newline.
        /// </summary>
        public string description()
        {
            var listAbility = new Dictionary<string, int>();
            listAbility.Add("theft", theft.currentLevel);
            listAbility.Add("spam", spam.currentLevel);
            listAbility.Add("control", control.currentLevel);
            return string.Join(";\n", listAbility.Select(x => x.Key + ": " + x.Value).ToArray());
        }
    }
}
