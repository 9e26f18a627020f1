/*
 * Drives a step-by-step tutorial overlay: a subclass calls setup once to find the text panel, the
 * Skip button and the sibling shadow, then uses showTutorialWithText to show a hint and
 * doActionWithDelay to queue the next step. Objects passed to showTutorialWithText are lifted
 * above the shadow (sprites by sorting layer and order, UI elements by reparenting next to the
 * shadow), and their old values are recorded so hideTutorialObject can put them back. The queued
 * step runs when its delay expires or when Skip is pressed, whichever comes first. The step number
 * and the level-text flag live in the current level's additionalObjects, so they outlast this
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.Levels.Views.UI
{
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Kept in the current level's additionalObjects under "step" rather than in a field; reads
        /// give 0 until the first write adds the key.
        /// </summary>
        protected int step
        {
            get
            {
                if (Level.CurrentLevel.additionalObjects.ContainsKey("step"))
                {
                    return (int)Level.CurrentLevel.additionalObjects["step"];
                }
                return 0;
            }
            set
            {
                if (Level.CurrentLevel.additionalObjects.ContainsKey("step"))
                {
                    Level.CurrentLevel.additionalObjects["step"] = value;
                }
                else
                {
                    Level.CurrentLevel.additionalObjects.Add("step",value);
                }
            }
        }

        /// <summary>
        /// One flat list per lifted object, in the same order as lastObjectsOnTop: the object's
        /// sorting layer and order, then a layer/order pair per child, then the sibling index if it
        /// has a RectTransform. A sprite with two children and a RectTransform gives [L, O, L1, O1,
        /// L2, O2, S], seven entries.
        /// </summary>
        private List<List<int>> previousPositionsObjects = new List<List<int>>();
        /// <summary>
        /// Original parent of each UI object moved beside the shadow; only objects on the shadow's
        /// own canvas get an entry, and hideTutorialObject removes each entry as it restores the
        /// object.
        /// </summary>
        private Dictionary<GameObject, RectTransform> parentsTransforms = new Dictionary<GameObject, RectTransform>();

        public GameObject tutorialObject;
        private GameObject textTutorialObject;
        protected GameObject backgroundMask;
        private Text textTutorial;
        RectTransform parentRectTransform;
        RectTransform rectTransform;

        protected bool isSetuped;   //Флаг настроен ли
        protected bool isShownLevelText;   //Флаг показан ли текст с указанием номера уровня
        protected bool isShowing;   //Флаг показывается ли сейчас обучение
        /// <summary>
        /// Objects lifted by the latest showTutorialWithText call that had a list; indexes line up
        /// with previousPositionsObjects.
        /// </summary>
        private List<GameObject> lastObjectsOnTop;
        protected GameObject skipButton;
        /// <summary>
        /// Step waiting to run, either from the delay coroutine or from skip; null when nothing is
        /// queued.
        /// </summary>
        protected Action nextAction;
        protected IEnumerator currentEnumenator;

        private void Start()
        {
        }

        private void Update()
        {

        }

        /// <summary>
        /// auto pins the panel to the top of its parent, otherwise to the bottom. Objects passed
        /// in are lifted above the shadow until hideTutorialObject puts them back; manual hides
        /// the Skip button.
        /// </summary>
        protected void showTutorialWithText(string text, bool auto = false, List<GameObject> objects = null, bool manual = false)
        {
            // Not auto: an anchored y of 0. Auto: parent height minus panel height, e.g. 1920 -
            // 300 = 1620.
            if (!auto)
            {
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);
            }
            else
            {
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, parentRectTransform.rect.height - rectTransform.rect.height);
            }
            AdManager.SharedManager.showTutorialBottom = !auto;
            // Puts back whatever the previous call lifted before lastObjectsOnTop and the saved
            // positions are overwritten; without this, those objects would stay above the shadow.
            hideTutorialObject();
            skipButton.SetActive(!manual);
            backgroundMask.SetActive(objects != null);
            if(objects != null)
            {
                this.lastObjectsOnTop = objects;
                this.previousPositionsObjects.Clear();
                this.parentsTransforms.Clear();

                foreach(GameObject obj in objects)
                {
                    List<int> positions = new List<int>();
                    // Sprites move to the sorting layer of the canvas holding the tutorial, with
                    // order 1 for the object and 2 for its children, so the children still draw
                    // above it; every direct child is expected to carry a SpriteRenderer.
                    if(obj.GetComponent<SpriteRenderer>() != null)
                    {
                        int spriteLayerId = obj.GetComponent<SpriteRenderer>().sortingLayerID;
                        positions.Add(spriteLayerId);
                        positions.Add(obj.GetComponent<SpriteRenderer>().sortingOrder);

                        int newSpriteLayerId = tutorialObject.GetComponentInParent<Canvas>().sortingLayerID;
                        obj.GetComponent<SpriteRenderer>().sortingLayerID = newSpriteLayerId;
                        obj.GetComponent<SpriteRenderer>().sortingOrder = 1;
                        foreach(Transform child in obj.transform)
                        {
                            positions.Add(child.gameObject.GetComponent<SpriteRenderer>().sortingLayerID);
                            positions.Add(child.gameObject.GetComponent<SpriteRenderer>().sortingOrder);
                            child.gameObject.GetComponent<SpriteRenderer>().sortingOrder = 2;
                            child.gameObject.GetComponent<SpriteRenderer>().sortingLayerID = newSpriteLayerId;
                        }
                    }
                    // A UI element on the shadow's canvas is reparented to the shadow's parent at
                    // the index right after the shadow, which draws it on top; its sibling index
                    // is saved last in either case.
                    if(obj.GetComponent<RectTransform>() != null)
                    {
                        RectTransform tr = obj.GetComponent<RectTransform>();
                        int siblinIndex = tr.GetSiblingIndex();
                        positions.Add(siblinIndex);
                        if(obj.GetComponentInParent<Canvas>() == backgroundMask.GetComponent<RectTransform>().GetComponentInParent<Canvas>())
                        {
                            parentsTransforms.Add(obj, tr.parent.gameObject.GetComponent<RectTransform>());
                            tr.parent = backgroundMask.GetComponent<RectTransform>().parent;
                            tr.SetSiblingIndex(backgroundMask.GetComponent<RectTransform>().GetSiblingIndex() + 1);
                        }
                    }
                    // An object with neither component still gets an empty entry, so indexes keep
                    // matching lastObjectsOnTop.
                    previousPositionsObjects.Add(positions);
                }
            }

            textTutorial.text = text;
            tutorialObject.SetActive(true);
            if (!auto)
            {
                AdManager.SharedManager.hideBanner();
            }
                
        }

        /// <summary>
        /// Must run before any show, hide or skip, because it resolves every reference they use;
        /// the shadow is looked up by name among the children of the panel's parent. A saved
        /// isShownLevelText flag is read back from the level.
        /// </summary>
        protected virtual void setup()
        {
            textTutorialObject = tutorialObject.transform.Find("TextTutorial").gameObject;
            backgroundMask = Utils.childrenGameObjects(tutorialObject.transform.parent.gameObject).Find(
                (obj) => obj.name == "ShadowTutorial"
            );
            backgroundMask.SetActive(false);

            textTutorial = textTutorialObject.GetComponent<Text>();
            parentRectTransform = tutorialObject.transform.parent.gameObject.GetComponent<RectTransform>();
            rectTransform = tutorialObject.GetComponent<RectTransform>();

            skipButton = tutorialObject.transform.Find("Skip").gameObject;
            tutorialObject.transform.Find("Skip").gameObject.GetComponent<Button>().onClick.AddListener(skip);

            if (Level.CurrentLevel.additionalObjects.ContainsKey("isShownLevelText"))
            {
                isShownLevelText = (bool)Level.CurrentLevel.additionalObjects["isShownLevelText"];

            }

            isSetuped = true;
        }

        /// <summary>
        /// A delay of zero or less only stores the action; it then runs only when skip is pressed.
        /// A delayed action still pending is dropped.
        /// </summary>
        protected void doActionWithDelay(float delay, Action action)
        {
            // Replaces any pending timer, so only the latest queued step can fire.
            if (currentEnumenator != null)
            {
                StopCoroutine(currentEnumenator);
                currentEnumenator = null;
            }
            nextAction = action;
            if (delay > 0)
            {
                currentEnumenator = Utils.asyncActionWithDelay(delay, () =>
                {
                    if (nextAction != null)
                    {
                        var delayed = nextAction;
                        nextAction();
                        // The action may queue its follow-up through doActionWithDelay, which
                        // replaces nextAction; clearing it only when unchanged keeps that
                        // follow-up.
                        if (nextAction == delayed)
                        {
                            nextAction = null;
                        }
                    }
                }
                );
                StartCoroutine(currentEnumenator);
            }
        }

        public virtual void skip()
        {
            LevelManager.currentManager.disableTapHouse(0.5f);
            hideTutorialObject();

            // The timer is stopped first so the action run below isn't run again when the delay
            // would have expired.
            if(currentEnumenator != null)
            {
                StopCoroutine(currentEnumenator);
                currentEnumenator = null;
            }
            if(nextAction != null)
            {
                var action = nextAction;
                // Runs the queued step at once; as in the delayed path, a step that queues another
                // one keeps it.
                nextAction();
                if (nextAction == action)
                {
                    nextAction = null;
                }
            }
        }

        /// <summary>
        /// Undoes the lifting done by showTutorialWithText using the saved lists. Clearing
        /// previousPositionsObjects at the end means a second call restores nothing.
        /// </summary>
        protected void hideTutorialObject()
        {
            AdManager.SharedManager.showTutorialBottom = false;
            tutorialObject.SetActive(false);
            backgroundMask.SetActive(false);
            for (int i = 0; i < previousPositionsObjects.Count;i++)
            {
                List<int> lastPositions = previousPositionsObjects[i];
                if (lastObjectsOnTop[i].GetComponent<SpriteRenderer>() != null)
                {
                    lastObjectsOnTop[i].GetComponent<SpriteRenderer>().sortingLayerID = lastPositions[0];
                    lastObjectsOnTop[i].GetComponent<SpriteRenderer>().sortingOrder = lastPositions[1];
                    // Child pairs start at index 2, after the object's own layer and order: child
                    // j reads j*2 and j*2+1, so the second child uses 4 and 5. This relies on the
                    // children matching, in order, those present when the values were saved.
                    int j = 1;
                    foreach(Transform child in lastObjectsOnTop[i].transform)
                    {
                        child.gameObject.GetComponent<SpriteRenderer>().sortingLayerID = lastPositions[j * 2];
                        child.gameObject.GetComponent<SpriteRenderer>().sortingOrder = lastPositions[j * 2 + 1];
                        j++;
                    }
                }
               if (lastObjectsOnTop[i].GetComponent<RectTransform>() != null && parentsTransforms.ContainsKey(lastObjectsOnTop[i]))
                {
                    RectTransform tr = lastObjectsOnTop[i].GetComponent<RectTransform>();
                    // The parent is restored before the sibling index, because the index applies
                    // within whatever parent the object has at that moment.
                    tr.parent = parentsTransforms[lastObjectsOnTop[i]];
                    parentsTransforms.Remove(lastObjectsOnTop[i]);
                    // The sibling index was saved last, after any sprite layers and orders.
                    tr.SetSiblingIndex(lastPositions[lastPositions.Count - 1]);
                }
            }
            previousPositionsObjects.Clear();
        }

        /// <summary>
        /// Marks the level-number text as shown and ends the showing state, copying the flag into
        /// the level's additionalObjects so a later setup on the same level reads it back.
        /// </summary>
        protected void didShowWelcomeLevelText()
        {
            isShownLevelText = true;
            isShowing = false;

            if (Level.CurrentLevel.additionalObjects.ContainsKey("isShownLevelText"))
            {
                Level.CurrentLevel.additionalObjects["isShownLevelText"] = isShownLevelText;
            }
            else
            {
                Level.CurrentLevel.additionalObjects.Add("isShownLevelText", isShownLevelText);
            }
        }
    }
}
