/*
 * Groups the third minigame's four ability states, each created at construction so none starts
 * null when reflection reaches them by field name.
 */
using System;

namespace Common.Models
{
    [Serializable]
    public class ThirdMinigameModification
    {
        public FirewallsHidden_ThirdLevel firewallsHidden = new FirewallsHidden_ThirdLevel();
        public WallsHidden wallsHidden = new WallsHidden();
        public ControlPlayer controlPlayer = new ControlPlayer();
        public SkinPlayer skinPlayer = new SkinPlayer();
    }
}
