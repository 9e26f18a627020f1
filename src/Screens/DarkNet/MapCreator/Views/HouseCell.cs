/*
 * Table cell for one house choice that fires its delegate only after a press is held. Pressing an
 * available cell clears canSelect and starts a coroutine built by Utils.asyncActionWithDelay with
 * 0.5. Pointer up or exit sets canSelect back, so the delegate runs only if it is still clear when
 * that action runs. updateAvailable sets both the lock overlay and the flag that allows presses.
 */
using Assets.Scripts.TableView;
using Common.Managers;
using HackmeGameUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Screens.DarkNet.MapCreator.Views
{
    public class HouseCell : TableViewCell, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public Image image;
        public TableCellActionDelegate delegateCell;
        public Text needLevelNum;
        /// <summary>
        /// Starts false, so presses are ignored until updateAvailable marks the cell available.
        /// </summary>
        private bool isAvailable = false;
        public GameObject unavailable;
        /// <summary>
        /// The running press coroutine, kept so a new press can stop it first.
        /// </summary>
        private IEnumerator lastEnumenator = null;
        /// <summary>
        /// Cleared by a press and set again by release, exit or SetSelected; after the delegate
        /// fires it stays cleared until one of these happens.
        /// </summary>
        private bool canSelect = true;

        // Use this for initialization
        void Start()
        {

        }

        override public string ReuseIdentifier
        {
            get { return "HouseCellId"; }
        }

        public override void SetSelected()
        {
            // The table owner calls this to let the cell take presses again.
            this.canSelect = true;
        }

        public override void Display()
        {
        }

        public override void SetHighlighted()
        {
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (this.delegateCell != null && canSelect && isAvailable)
            {
                canSelect = false;
                // Stops an earlier press coroutine so two delayed actions never run at once.
                if (this.lastEnumenator != null)
                {
                    this.StopCoroutine(this.lastEnumenator);
                }
                this.lastEnumenator = Utils.asyncActionWithDelay(0.5f, delegate ()
                {
                    // canSelect is set again on release or exit, so a short tap falls through here
                    // without calling the delegate.
                    if (!canSelect)
                    {
                        this.delegateCell(this.RowNumber, this);
                    }
                });
                this.StartCoroutine(this.lastEnumenator);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.canSelect = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            this.canSelect = true;
        }

        /// <summary>
        /// Level label uses the same localized format as the background cell.
        /// </summary>
        public void updateAvailable(bool available, int numLevel = 0)
        {
            this.unavailable.SetActive(!available);
            this.isAvailable = available;
            this.needLevelNum.text = String.Format(Common.Managers.LocalizationManager.SharedManager.getLocalizeStringByKey("darknet.mapcreator.openlevelformat"), numLevel);
        }
    }
}
