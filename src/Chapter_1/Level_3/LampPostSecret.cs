/*
 * Opens the lamp post secret when the lamp post itself is tapped while healing men stand within
 * one world unit of it. Every such man is then moved from the healing list to the infected men.
 * Update polls the first ending touch until the secret opens. setup restores the opened pose when
 * the secret was already open.
 */
using System;
using System.Collections.Generic;
using AdsCore;
using HackmeGameUtils;
using Models;
using Spine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Chapter_1.Level_3
{
    public class LampPostSecret : Secret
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
            // Ignores taps over UI, taps while the game is stopped, and taps from a scene that is
            // not the active one.
            if (Utils.isPointerOverUIObject() || LevelManager.currentManager.speedGame == Speed.Stop || SceneManager.GetActiveScene() != gameObject.scene)
            {
                return;
            }

            var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);

            // Here the tap must hit the lamp post's own collider. The nearby men are found by
            // distance, not by the tap.
            if (hit.collider != null && hit.collider.gameObject == gameObject)
            {
                // FindAll builds a new list, so removing men from HealthingMen inside the loop
                // below does not disturb the iteration.
                var objs = LevelManager.currentManager.HealthingMen.FindAll((obj) => Vector2.Distance(obj.transform.position, transform.position) < 1f);
                if (objs != null && objs.Count > 0)
                {
                    didOpen();
                    foreach (var obj in objs)
                    {
                        LevelManager.currentManager.HealthingMen.Remove(obj);
                        LevelManager.currentManager.addInfectedMan(obj, true);
                    }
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

                // Normalized time 1 jumps straight to the last frame of the Opened state.
                GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.Opened"), 0, 1f);
            }
        }
    }
}
