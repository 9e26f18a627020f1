/*
 * Shows the chapter 1 level 4 welcome in two parts. The first text stays for 8 s. The second text
 * then appears while the houses blink for 8 s. At the end the coroutines are stopped, the houses
 * are made fully opaque, the text is hidden, the welcome is marked as done and the banner is
 * shown. After that Update does nothing more.
 */
using System.Collections.Generic;
using System.Collections;

using Common.Managers;
using Common.Models;

using UnityEngine;

using Utils = HackmeGameUtils.Utils;

using Level = Common.Models.Level;

namespace Screens.Levels.Views.Chapters.Chapter_1.Level_4
{
    public class TutorialManager : Screens.Levels.Views.UI.TutorialManager
    {
        public List<GameObject> houses;
        /// <summary>
        /// Filled in Start with one SpriteRenderer per house; fadeAnimationCycle reads renders[0],
        /// so at least one house is needed.
        /// </summary>
        private List<SpriteRenderer> renders = new List<SpriteRenderer>();
        
        private void Start()
        {            
            foreach(var house in houses)
                        renders.Add(house.GetComponent<SpriteRenderer>());
        }

        private void Update()
        {
            if (Level.CurrentLevel == null) return;

            if (!isSetuped)
                setup();

            if (!isShownLevelText)
            {
                if (!isShowing)
                    showWelcomeText();
                return;
            }
        }

        private void showWelcomeText()
        {
            isShowing = true;
            showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_4.level_inside1"), false);
            doActionWithDelay(8.0f, () =>
            {
                // fadeAnimation(15, 8.0f) gives about 0.53 s per blink: roughly 0.27 s fading out
                // to alpha 0 and 0.27 s fading back in to alpha 1.
                var enumenator = fadeAnimation(15, 8.0f);
                StartCoroutine(enumenator);
                showTutorialWithText(LocalizationManager.SharedManager.getLocalizeStringByKey("chapter_1.level_4.level_inside2"), false);
                doActionWithDelay(8.0f, () =>
                {
                    // Stops the outer loop and the fade cycle it may have running, so the
                    // colours set to opaque below stay opaque.
                    StopAllCoroutines();
                    foreach(var render in renders)
                        render.color = new Color(1, 1, 1, 1);
                    hideTutorialObject();
                    didShowWelcomeLevelText();
                    AdManager.SharedManager.showBanner();
                });
            });
        }

        /// <summary>
        /// Alternates fade-out and fade-in cycles, each started as its own coroutine and given half
        /// of aTime / count.
        /// </summary>
        IEnumerator fadeAnimation(int count, float aTime)
        {
            float timeOne = aTime / count;
            for (int i = 0; i < count; i++)
            {
                StartCoroutine(fadeAnimationCycle(0.0f, timeOne / 2.0f));
                yield return new WaitForSeconds(timeOne / 2.0f);
                StartCoroutine(fadeAnimationCycle(1.0f, timeOne / 2.0f));
                yield return new WaitForSeconds(timeOne / 2.0f);
            }
        }

        IEnumerator fadeAnimationCycle(float value, float aTime)
        {
            // Starts from the current alpha of the first renderer; every renderer is given the
            // same colour.
            var alpha = renders[0].color.a;
            // t grows by deltaTime / aTime, so the lerp covers about aTime seconds; each frame
            // writes the new colour to every renderer.
            for (float t = 0.0f; t < 1.0f; t += UnityEngine.Time.deltaTime / aTime)
            {
                Color newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, value, t));
                foreach(var render in renders)
                    render.color = newColor;
                yield return null;
            }
        }
    }
}
