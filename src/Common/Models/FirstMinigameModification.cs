/*
 * Holds the first minigame's two ability states, each created with new so neither field starts
 * null.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class FirstMinigameModification
    {
        public FirewallsHidden_FirstLevel firewallsHidden = new FirewallsHidden_FirstLevel();
        public SpeedPlayer speedPlayer = new SpeedPlayer();
    }
}
