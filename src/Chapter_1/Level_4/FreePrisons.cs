/*
 * A secret that frees prisoners. Start builds a route from freeMarshrutObject's children, and
 * Update polls the first ending touch until the secret opens. A tap on this object counts only
 * when the linked special house's progress is 100 or more. Opening activates each man in men and
 * starts him on that route.
 */
using System.Collections.Generic;
using HackmeGameUtils;
using Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Chapter_1.Level_4
{
    public class FreePrisons : Secret
    {
        public GameObject freeMarshrutObject;
        /// <summary>
        /// Filled once in Start. Every freed man receives this same list instance as his route.
        /// </summary>
        List<GameObject> freeMarshrut = new List<GameObject>();
        public List<GameObject> men;

        public GameObject specialHouse;

        // Use this for initialization
        void Start()
        {
            freeMarshrut.AddRange(Utils.childrenGameObjects(freeMarshrutObject));
        }

        // Update is called once per frame
        void Update()
        {
            if (!isSetuped || Level.CurrentLevel == null || isOpened)
            {
                return;
            }

            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    checkObjectTap(Input.GetTouch(0).position);
                }
            }
        }

        void checkObjectTap(Vector3 pos)
        {
            if (Utils.isPointerOverUIObject() || LevelManager.currentManager.speedGame == Speed.Stop || SceneManager.GetActiveScene() != gameObject.scene)
            {
                return;
            }

            var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
            // The position of specialHouse in the special-house manager is used to index
            // Level.CurrentLevel.specialHouses, so both lists must keep the same order.
            int indexHouse = LevelSpecialHouseManager.currentManager.houses.IndexOf(specialHouse);
            if (hit.collider != null)
            {
                GameObject obj = hit.collider.gameObject;
                // Below 100 progress the tap is ignored, and a later tap can still open the
                // secret.
                if (obj == gameObject && Level.CurrentLevel.specialHouses[indexHouse].progress >= 100)
                {
                    didOpen();
                }
            }
        }

        protected override void didOpen()
        {
            Debug.Log("opened free prizons");
            foreach (var obj in men)
            {
                obj.SetActive(true);
                // The route is assigned before setup is called on each man.
                obj.GetComponent<FreeMan>().currentMarshrute = freeMarshrut;
                obj.GetComponent<FreeMan>().setup();
            }
            base.didOpen();
        }

        public override void setup(int index)
        {
            base.setup(index);
        }
    }
}
