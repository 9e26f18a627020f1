/*
 * A man who walks the bank route. Each setup puts him back at the first route point with ttl 70
 * and a fixed color, then runs the base setup. At the last point he fires manDestroy instead of
 * moving on. didInfect recolors him.
 */
using LevelViews;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Chapter_1.Level_6 {
    public class BankMan : Man {

        void Start() {
            indexPath = 0;
            addNumber = 1;
        }

        public void didInfect() {
            GetComponent<SpriteRenderer>().color = Colors.ManBlueInfected;
        }

        public override void setup(float manualTtl = -1) {
            ttl = 70;
            indexPath = 0;
            transform.position = currentMarshrute[indexPath].transform.position;
            GetComponent<SpriteRenderer>().color = new Color32(180, 244, 62, 255);
            base.setup(-1);
        }

        override protected void updateEndedCoordinates() {
            // Stops at the final point. Bank and BankSecret react to manDestroy.
            if (indexPath == currentMarshrute.Count - 1) {
                manDestroy(this);
                return;
            }
            base.updateEndedCoordinates();
        }
    }
}
