/*
 * A man that walks its assigned route from the first point and is deactivated on reaching the last
 * point.
 */
using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_4
{
    public class FreeMan : Man
    {
        private void Start()
        {
            indexPath = 0;
            addNumber = 1;

            // Tints the sprite green.
            GetComponent<SpriteRenderer>().color = new Color32(0, 255, 12, 255);
        }

        public override void setup(float manualTtl = -1)
        {
            // Ignores manualTtl and always passes 20.
            base.setup(20.0f);
        }

        protected override void updateEndedCoordinates()
        {
            // At the last index it deactivates instead of advancing.
            if (indexPath == currentMarshrute.Count - 1)
            {
                gameObject.SetActive(false);
            }
            else
                base.updateEndedCoordinates();
        }
    }
}
