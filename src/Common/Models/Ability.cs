/*
 * Serializable level counter; progress raises currentLevel by one per call.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class Ability
    {
        public int currentLevel;

        public virtual void progress()
        {
            this.currentLevel++;
        }
    }
}
