/*
 * Shows the fourth level's two welcome texts and makes the listed houses blink between them. The
 * second text appears at 8 seconds, together with a fade that swings every house sprite's alpha 15
 * times over 8 seconds. At 16 seconds the panel hides, didShowWelcomeLevelText is called and a
 * banner ad is requested. Start caches each house's SpriteRenderer for the fades.
 */
using System.Collections;
using System.Collections.Generic;
using HackmeGameUtils;
using Models;
using AdsCore;
using UnityEngine;
using UnityEngine.UI;

namespace Chapter_1.Level_4
{
    public class TutorialManager : LevelViews.TutorialManager
    {
        public List<GameObject> houses;
        /// <summary>
        /// Filled in Start. fadeAnimationCycle reads renders[0], so houses needs at least one
        /// entry.
        /// </summary>
        List<SpriteRenderer> renders = new List<SpriteRenderer>();

        // Use this for initialization
        void Start()
        {
            foreach (var house in houses)
            {
                renders.Add(house.GetComponent<SpriteRenderer>());
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (Level.CurrentLevel == null)
            {
                return;
            }

            if (!isSetuped)
            {
                setup();
            }

            if (!isShownLevelText)
            {
                if (!isShowing)
                {
                    showWelcomeText();
                }
                return;
            }
        }

        void showWelcomeText()
        {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_4.level_inside1"));
            StartCoroutine(Utils.asyncActionWithDelay(8f, () =>
            {
                StartCoroutine(fadeAnimation(15, 8));
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_4.level_inside2"));
            }));

            // Scheduled from the start of showWelcomeText, so it fires at 16 seconds, about when
            // the 8-second fade begun at 8 seconds ends.
            StartCoroutine(Utils.asyncActionWithDelay(16f, () =>
            {
                hideTutorialObject();
                didShowWelcomeLevelText();
                AdManager.SharedManager.showBanner();
            }));
        }

        /// <summary>
        /// With count 15 and aTime 8, each cycle lasts 8/15, about 0.53 seconds: a fade out over
        /// about 0.27 seconds, then a fade back in. The fades run as separate coroutines, and this
        /// one only waits out their durations.
        /// </summary>
        IEnumerator fadeAnimation(int count, float aTime)
        {
            var timeOne = aTime / count;
            for (int i = 0; i < count; i++)
            {
                StartCoroutine(fadeAnimationCycle(0f, timeOne / 2));
                yield return new WaitForSeconds(timeOne / 2);
                StartCoroutine(fadeAnimationCycle(1f, timeOne / 2));
                yield return new WaitForSeconds(timeOne / 2);
            }
        }

        IEnumerator fadeAnimationCycle(float value, float aTime)
        {
            // Each fade starts from the first renderer's current alpha and gives all renderers the
            // same white color, so the houses stay in step.
            var alpha = renders[0].color.a;
            // t grows by deltaTime / aTime each frame, so the loop spans about aTime seconds.
            for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
            {
                var newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, value, t));
                foreach(var render in renders)
                {
                    render.color = newColor;
                }
                yield return null;
            }
        }
    }
}
