/*
 * A secret that opens with a password once every Duma route quota is met. A tap on this object's
 * collider shows the password keyboard, provided no UI is under the finger, the game is running
 * and this object's scene is active. The keyboard's unlock event opens the secret through the base
 * class and fills the windows. Update ignores touches until setup has run and while the secret is
 * already open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Models;
using LevelViews;
using HackmeGameUtils;

namespace Chapter_1.Level_8
{
    public class PasswordSecret : Secret
    {
        public Duma duma;
        public List<GameObject> windows;
        public GameObject passwordKeyboard;

        void Start()
        {
            // Connects the keyboard's unlock event to unlock, which opens the secret and hides the
            // keyboard.
            passwordKeyboard.GetComponent<PasswordKeyboard>().unlock += unlock;
        }

        void Update()
        {
            if (isSetuped == false || Level.CurrentLevel == null || isOpened == true)
            {
                return;
            }


            if (Input.touchCount > 0)
            {
                // Acts only when the first touch ends, i.e. on release.
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    checkObjectTap(Input.GetTouch(0).position);
                }
            }
        }

        void unlock()
        {
            didOpen();
            passwordKeyboard.SetActive(false);
        }

        void checkObjectTap(Vector3 pos)
        {
            // Speed 0 means the game is paused. Taps are also ignored while another scene is the
            // active one.
            if (Utils.isPointerOverUIObject() || (int)LevelManager.currentManager.speedGame == 0 || SceneManager.GetActiveScene() != gameObject.scene)
            {
                return;
            }

            // A ray of no length at the tap's world point detects which collider is under the
            // finger.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
            if (hit.collider != null && hit.collider.gameObject == gameObject)
            {
                // The keyboard opens only when no route has people left to deliver.
                if (duma.lastCountsPeopleForInfecting.Exists((obj) => obj > 0) == false)
                {
                    passwordKeyboard.SetActive(true);
                }
            }
        }

        protected override void didOpen()
        {
            base.didOpen();
            updateHouseFilling();
        }

        public override void setup(int index)
        {
            base.setup(index);

            if (isOpened == true)
            {
                // When an already opened secret is set up again, its windows jump to the end of
                // the infected animation instead of playing it.
                updateHouseFilling(true);
            }
        }

        void updateHouseFilling(bool force = false)
        {
            for (int i = 0; i < windows.Count; i++)
            {
                GameObject obj = windows[i];
                // Windows already marked infected are left alone, so their animation does not
                // restart.
                if (obj.GetComponent<Animator>().GetBool("isInfected") == false)
                {
                    obj.GetComponent<Animator>().SetBool("isInfected", true);

                    if (force == true)
                    {
                        // Normalized time 1 on layer 0 shows the final frame of the infected
                        // state.
                        obj.GetComponent<Animator>().Play(Animator.StringToHash("Base Layer.infected"), 0, 1f);
                    }
                }
            }
        }
    }
}
