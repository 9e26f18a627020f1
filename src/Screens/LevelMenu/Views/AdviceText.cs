/*
 * Scrolls a text label leftward across its parent like a ticker and fills it with one advice
 * string, picked at random and localized. Start caches the components and loads the first advice.
 * OnEnable loads a new one each time the object is re-enabled. Update moves the label every frame
 * and wraps it back to the right edge.
 */
using System;
using Common.Managers;
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Screens.LevelMenu.Views
{
	public class AdviceText : MonoBehaviour
	{
		private const float speed = 50f;
		public GameObject scrollRectObject;
		private RectTransform rectTransform;
		private RectTransform parentRectTransform;
		private Text textLabel;

		private static string[] advicesKeys =
		{
		    "advices.advice1", "advices.advice2", "advices.advice3", "advices.advice4", "advices.advice5",
		    "advices.advice6", "advices.advice7", "advices.advice8", "advices.advice9", "advices.advice10",
		    "advices.advice11", "advices.advice12", "advices.advice13"
		};

		private void Start()
		{
			textLabel = GetComponent<Text>();
			rectTransform = GetComponent<RectTransform>();
			parentRectTransform = transform.parent.gameObject.GetComponent<RectTransform>();
			reloadAdvice();
		}

		private void Update()
		{
			// Moves the left edge 50 units per second, scaled by frame time so the speed does not
			// depend on frame rate.
			rectTransform.offsetMin -= new Vector2(AdviceText.speed * Time.deltaTime, 0f);
			// With a parent 400 wide, once offsetMin.x drops below -400 it jumps to 400 and
			// scrolls in again from the right.
			if (rectTransform.offsetMin.x < -parentRectTransform.rect.width)
			{
				rectTransform.offsetMin = new Vector2(parentRectTransform.rect.width, 0f);
			}
		}

		private void OnEnable()
		{
			reloadAdvice();
		}

		public void reloadAdvice()
		{
			// OnEnable runs before Start on the first activation, when textLabel is still unset,
			// so that call does nothing and Start loads the text instead.
			if (textLabel == null)
			{
				return;
			}
			// The integer Range excludes its upper bound, so this yields 0 to 12 for the 13 keys.
			int rand = UnityEngine.Random.Range(0, AdviceText.advicesKeys.Length);
			textLabel.text = LocalizationManager.SharedManager.getLocalizeStringByKey(AdviceText.advicesKeys[rand]);
		}
	}
}
