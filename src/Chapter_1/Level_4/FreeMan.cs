/*
 * A man who walks his route once and then disappears. Start sets indexPath to 0, addNumber to 1
 * and a fixed sprite tint. setup sets ttl to 20 before the base setup runs. At the last waypoint
 * he deactivates himself instead of taking the base behaviour.
 */
using HackmeGameUtils;
using Models;
using UnityEngine;

namespace Chapter_1.Level_4
{
    public class FreeMan : Man
    {
        // Use this for initialization
        void Start()
        {
            indexPath = 0;
            addNumber = 1;
            GetComponent<SpriteRenderer>().color = new Color32(000, 255, 12, 255);
        }

        public override void setup(float manualTtl = -1f)
        {
            // Assigned before base.setup, which receives manualTtl unchanged.
            ttl = 20f;
            base.setup(manualTtl);
        }

        protected override void updateEndedCoordinates()
        {
            if (indexPath == currentMarshrute.Count - 1)
            {
                gameObject.SetActive(false);
                return;
            }
            base.updateEndedCoordinates();
        }
    }
}
