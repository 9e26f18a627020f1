/*
 * Base table cell for one news item: it keeps the item it shows, and subclasses fill their own
 * fields and supply their own height measurement.
 */
using UnityEngine;
using UnityEngine.UI;
using Common.Managers;
using Assets.Scripts.TableView;
using HackmeGameUtils;
using Screens.DarkNet.Menu.Models;

namespace Screens.DarkNet.Menu.Views {
    public class NewCell : TableViewCell {
        
		public override string ReuseIdentifier { get { return "NewCellReuseIdentifier"; } }

        protected New currentNew;

		protected RectTransform rectTransform;

        public override void SetHighlighted() {

        }

        public override void SetSelected() {

        }

        public override void Display() {
        }

		public virtual void updateContent(New currentNew) {
            this.currentNew = currentNew;
        }

		/// <summary>
		/// Gives a fixed height of 100 for any item; this is a static method, so subclasses declare
		/// their own rather than override it.
		/// </summary>
		public static float heightOfContent(New currentNew) {
            return 100;
        }

		/// <summary>
		/// Caches the RectTransform; subclasses call it lazily the first time they measure.
		/// </summary>
		protected void setup(){
            this.rectTransform = this.GetComponent<RectTransform>();
		}
    }
}
