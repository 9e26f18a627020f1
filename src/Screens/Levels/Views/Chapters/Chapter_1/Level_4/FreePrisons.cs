/*
 * Acts as a secret opened by tapping it once the linked special house has reached a progress of
 * 100. Opening it activates every man in men, gives each one the route built from the children of
 * freeMarshrutObject, and calls its FreeMan setup. It then runs the base didOpen.
 */
using System.Collections.Generic;

using Common.Managers;
using Common.Models;

using UnityEngine;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_4
{
    public class FreePrisons : Secret
    {
        public GameObject freeMarshrutObject;

        /// <summary>
        /// Filled in Start from the child objects of freeMarshrutObject, in the order
        /// childrenGameObjects returns them; that order is the walking order.
        /// </summary>
        private List<GameObject> freeMarshrut = new List<GameObject>();

        public List<GameObject> men;
        public GameObject specialHouse;

        private void Start()
        {
            TouchesManager.SharedManager.tapDelegate += checkObjectTap;
            freeMarshrut.AddRange(HackmeGameUtils.Utils.childrenGameObjects(freeMarshrutObject));
        }

        void OnDestroy()
        {
            TouchesManager.SharedManager.tapDelegate -= checkObjectTap;
        }

        private void checkObjectTap(Vector3 pos)
        {
            if (!isSetuped || Level.CurrentLevel == null || isOpened) return;
            if (HackmeGameUtils.Utils.isPointerOverUIButton() || Screens.Levels.Managers.LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause ||
                UnityEngine.SceneManagement.SceneManager.GetActiveScene() != gameObject.scene) return;

            var obj = TouchesManager.SharedManager.objectInPosition(pos);
            // The position of specialHouse in LevelSpecialHouseManager's houses list is used as
            // the index into Level.CurrentLevel.specialHouses.
            var index = Screens.Levels.Managers.LevelSpecialHouseManager.currentManager.houses.IndexOf(specialHouse);
            if (obj == this.gameObject && Level.CurrentLevel.specialHouses[index].progress >= 100.0f)
            {
                didOpen();
            }
        }

        protected override void didOpen()
        {
            Debug.Log("opened free prizons");
            foreach (var man in men)
            {
                man.SetActive(true);
                // The route is assigned before setup is called on each man.
                man.GetComponent<FreeMan>().currentMarshrute = freeMarshrut;
                man.GetComponent<FreeMan>().setup();
            }

            // The men are released before the base class marks the secret as opened.
            base.didOpen();
        }

        public override void setup(int index)
        {
            base.setup(index);
        }
    }
}
