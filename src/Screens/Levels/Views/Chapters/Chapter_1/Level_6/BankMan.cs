/*
 * A man who walks the route his owner assigns to currentMarshrute before calling setup. setup puts
 * him back on the first waypoint with a fixed color and passes 70 to the base setup. Reaching the
 * last waypoint raises manDestroy instead of continuing, and didInfect recolors him.
 */
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_6 {
    public class BankMan : Man {

        void Start () {
            indexPath = 0;
            addNumber = 1;
        }

        public void didInfect () {
            GetComponent<SpriteRenderer> ().color = Colors.ManBlueInfected;
        }

        public override void setup (float manualTtl = -1f) {
            indexPath = 0;
            this.transform.position = this.currentMarshrute [indexPath].transform.position;
            GetComponent<SpriteRenderer> ().color = new Color32 (180, 244, 62, 255);
            base.setup (70f);
        }

        protected override void updateEndedCoordinates () {
            // On the last waypoint the owner is notified and the base update is skipped.
            if (indexPath == this.currentMarshrute.Count - 1) {
                manDestroy (this);
                return;
            }
            base.updateEndedCoordinates ();
        }
    }
}
