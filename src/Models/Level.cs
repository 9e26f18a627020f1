/*
 * Three kinds of virus upgrade apply their effect to the level now being played, each time their
 * progress step runs. Each progress call first runs the base Ability step. It then finds which of
 * three slots in Level.CurrentLevel.virus.codes holds this very instance, and reads that slot's
 * profit for the instance's current level from Modification.SharedConfig. Invisibility adds ticks
 * to the counter kept on Codes, Masking shrinks the level's antivirus coefficient, and Rollback
 * shifts the antivirus living ticks. Codes holds all nine slots and can list their levels as text.
 */
using Config;
using System;
using UnityEngine;
using HackmeStateMachine;
using System.Linq;
using System.Collections.Generic;
using Models;
using HackmeGameUtils;

namespace Models
{
    [System.Serializable]
    public class Invisibility : Ability
    {
        /// <summary>
        /// The slot is found by comparing this instance against the current level's slots, so an
        /// Invisibility held in no slot adds zero ticks. The profits array is indexed by
        /// currentLevel - 1, so level 1 reads profits[0] and currentLevel must be at least 1.
        /// </summary>
        public override void progress()
        {
            base.progress();

            int forceInvisibility = 0;
            if (Level.CurrentLevel.virus.codes.invisibility_1 == this)
            {
                // The cast truncates the profit, so a profit of 2.7 counts as 2.
                forceInvisibility = (int)Modification.SharedConfig.virus.codes.invisibility_1.profits[currentLevel - 1];
            }
            else if (Level.CurrentLevel.virus.codes.invisibility_2 == this)
            {
                forceInvisibility = (int)Modification.SharedConfig.virus.codes.invisibility_2.profits[currentLevel - 1];
            }
            else if (Level.CurrentLevel.virus.codes.invisibility_3 == this)
            {
                forceInvisibility = (int)Modification.SharedConfig.virus.codes.invisibility_3.profits[currentLevel - 1];
            }

            // Each unit of profit buys 12 ticks: a profit of 3 adds 36 ticks to the shared
            // counter, on top of what is already there.
            Level.CurrentLevel.virus.codes.countTicksInvisibility += forceInvisibility * 12;
        }
    }

    [System.Serializable]
    public class Masking : Ability
    {
        /// <summary>
        /// The coefficient is scaled by (1 - profit) of the slot that holds this instance. With a
        /// coefficient of 0.5 and a profit of 0.2 it becomes 0.5 - 0.1 = 0.4. Repeated calls
        /// compound, so a second call gives 0.32. An instance held in no slot leaves the
        /// coefficient unchanged.
        /// </summary>
        public override void progress()
        {
            base.progress();

            if (Level.CurrentLevel.virus.codes.masking_1 == this)
            {
                Level.CurrentLevel.decreaseCoefAntivirus -= Level.CurrentLevel.decreaseCoefAntivirus * Modification.SharedConfig.virus.codes.masking_1.profits[currentLevel - 1];
            }
            else if (Level.CurrentLevel.virus.codes.masking_2 == this)
            {
                    Level.CurrentLevel.decreaseCoefAntivirus -= Level.CurrentLevel.decreaseCoefAntivirus * Modification.SharedConfig.virus.codes.masking_2.profits[currentLevel - 1];
            }
            else if (Level.CurrentLevel.virus.codes.masking_3 == this)
            {
                    Level.CurrentLevel.decreaseCoefAntivirus -= Level.CurrentLevel.decreaseCoefAntivirus * Modification.SharedConfig.virus.codes.masking_3.profits[currentLevel - 1];
            }
        }
    }

    [System.Serializable]
    public class Rollback : Ability
    {
        /// <summary>
        /// The slot's profit is first turned into a tick count by ticksByForceAntivirus on the
        /// current level, and that count is then added to the antivirus living ticks.
        /// </summary>
        public override void progress()
        {
            base.progress();

            int ticks = 0;
            if (Level.CurrentLevel.virus.codes.rollback_1 == this)
            {
                ticks = Level.CurrentLevel.ticksByForceAntivirus(Modification.SharedConfig.virus.codes.rollback_1.profits[currentLevel - 1]);
            }
            else if (Level.CurrentLevel.virus.codes.rollback_2 == this)
            {
                ticks = Level.CurrentLevel.ticksByForceAntivirus(Modification.SharedConfig.virus.codes.rollback_2.profits[currentLevel - 1]);
            }
            else if (Level.CurrentLevel.virus.codes.rollback_3 == this)
            {
                ticks = Level.CurrentLevel.ticksByForceAntivirus(Modification.SharedConfig.virus.codes.rollback_3.profits[currentLevel - 1]);
            }

            Level.CurrentLevel.ticksLivingAntivirus += ticks;
            // The count is held at zero: with 10 living ticks and an added -25, the result is 0
            // and not -15.
            if (Level.CurrentLevel.ticksLivingAntivirus < 0) Level.CurrentLevel.ticksLivingAntivirus = 0;
        }
    }

    [System.Serializable]
    public class Codes
    {
        public Invisibility invisibility_1 = new Invisibility();
        public Invisibility invisibility_2 = new Invisibility();
        public Invisibility invisibility_3 = new Invisibility();

        public Masking masking_1 = new Masking();
        public Masking masking_2 = new Masking();
        public Masking masking_3 = new Masking();

        public Rollback rollback_1 = new Rollback();
        public Rollback rollback_2 = new Rollback();
        public Rollback rollback_3 = new Rollback();

        /// <summary>
        /// Builds one "name: level" entry per slot, joined by ";\n" with no trailing separator, for
        /// example "invisibility_1: 2;\ninvisibility_2: 0;…".
        /// </summary>
        public string description()
        {
            var dict = new Dictionary<string, int>();
            dict.Add("invisibility_1", invisibility_1.currentLevel);
            dict.Add("invisibility_2", invisibility_2.currentLevel);
            dict.Add("invisibility_3", invisibility_3.currentLevel);
            dict.Add("masking_1", masking_1.currentLevel);
            dict.Add("masking_2", masking_2.currentLevel);
            dict.Add("masking_3", masking_3.currentLevel);
            dict.Add("rollback_1", rollback_1.currentLevel);
            dict.Add("rollback_2", rollback_2.currentLevel);
            dict.Add("rollback_3", rollback_3.currentLevel);

            return String.Join(";\n", dict.Select(x => x.Key + ": " + x.Value).ToArray());
        }

        /// <summary>
        /// Grows through Invisibility.progress by 12 ticks per unit of profit.
        /// </summary>
        public int countTicksInvisibility;
    }
}
