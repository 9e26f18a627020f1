/*
 * Table cell for one background choice, reused under the id "BackgroundCellId". updateAvailable
 * shows the lock overlay when the background is unavailable and fills the level label from a
 * localized format string with the level number.
 */
using Assets.Scripts.TableView;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Screens.DarkNet.MapCreator.Views
{
    public class BackgroundCell : TableViewCell
    {
        public Image image;
        public GameObject unavailable;
        public Text needLevelNum;

        // Use this for initialization
        void Start()
        {

        }

        override public string ReuseIdentifier
        {
            get { return "BackgroundCellId"; }
        }

        public override void SetSelected()
        {
        }

        public override void Display()
        {
        }

        public override void SetHighlighted()
        {
        }

        public void updateAvailable(bool available, int numLevel = 0)
        {
            this.unavailable.SetActive(!available);
            // The label is filled even when available is true, using numLevel, which defaults to
            // 0.
            this.needLevelNum.text = String.Format(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.mapcreator.openlevelformat"), numLevel);
        }
    }
}
