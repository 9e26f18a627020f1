/*
 * Opens the police car secret when the car itself is tapped while at least one virus man stands
 * within one world unit of it, then plays the car's opened animation. Update polls the first
 * ending touch until the secret opens. setup jumps the animator to the end of the opened state
 * when the secret was already open.
 */
using System;
using AdsCore;
using HackmeGameUtils;
using Models;
using Spine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Chapter_1.Level_4
{
    public class PoliceCarSecret : Secret
    {
        // Use this for initialization
        void Start()
        {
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
            // Ignores taps over UI, taps while the game is stopped, and taps from an inactive
            // scene.
            if ((Utils.isPointerOverUIObject() || LevelManager.currentManager.speedGame == Speed.Stop) || SceneManager.GetActiveScene() != gameObject.scene)
            {
                return;
            }

            var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);

            if (hit.collider != null && hit.collider.gameObject == gameObject)
            {
                // Distance is measured from the car to each man in virusMen. The men are only
                // counted, not changed.
                var objs = LevelManager.currentManager.virusMen.FindAll((obj) => Vector2.Distance(obj.transform.position, transform.position) < 1f);
                if (objs != null && objs.Count > 0)
                {
                    didOpen();
                }
            }
        }

        protected override void didOpen()
        {
            base.didOpen();
            GetComponent<Animator>().SetTrigger("isOpened");
        }

        public override void setup(int index)
        {
            base.setup(index);
            if (isOpened)
            {
                GetComponent<Animator>().SetTrigger("isOpened");
                // Normalized time 1 shows the last frame of PoliceCarSecret without replaying it.
                GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.PoliceCarSecret"), 0, 1f);
            }
        }
    }
}
