/*
 * Opens the lamp secret when the player lifts a finger on an infected man who stands within one
 * world unit of the lamp, then plays the lamp's on animation. Update polls the first touch each
 * frame until the secret is open. setup restores the lit pose when the secret was already open.
 */
using System;
using AdsCore;
using HackmeGameUtils;
using Models;
using Spine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

namespace Chapter_1.Level_2
{
    public class LampSecret : Secret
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
                // Only the first touch is checked, and only on the frame it ends.
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    checkObjectTap(Input.GetTouch(0).position);
                }
            }
        }

        void checkObjectTap(Vector3 pos)
        {
            if (LevelManager.currentManager.speedGame == Speed.Stop || SceneManager.GetActiveScene() != gameObject.scene)
            {
                return;
            }

            // A ray of no length at the tap point picks the 2D collider under the finger.
            var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);

            if (hit.collider != null)
            {
                GameObject obj = hit.collider.gameObject;
                // The tapped collider has to belong to an infected man, not to the lamp. That man
                // must stand less than 1 unit from the lamp's position.
                if (LevelManager.currentManager.infectedMen.Contains(obj) && Vector2.Distance(obj.transform.position, transform.position) < 1f)
                {
                    didOpen();
                }
            }
        }

        protected override void didOpen()
        {
            base.didOpen();
            GetComponent<Animator>().SetTrigger("lampOn");
        }

        public override void setup(int index)
        {
            base.setup(index);
            if (isOpened)
            {
                GetComponent<Animator>().SetTrigger("lampOn");

                // Playing the state at normalized time 1 jumps to its last frame, so a lamp that
                // was already open shows as lit without replaying the animation.
                GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.LampSecret"), 0, 1f);
            }
        }
    }
}
