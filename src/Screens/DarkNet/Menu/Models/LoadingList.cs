/*
 * Paged list that records whether its first page has arrived and whether more pages may follow.
 * addItems appends or prepends a page and calls updateItems, which a data source sets to reload
 * its table; reset returns the list to its empty, unloaded state.
 */
using HackmeGameUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Screens.DarkNet.Menu.Models
{
    [System.Serializable]
    public class LoadingList<T>
    {
        public List<T> items = new List<T>();
        public bool isLoaded = false;
        public bool existMore = true;

		public Action updateItems;

        public LoadingList() {}

        /// <summary>
        /// The parameter shadows the field, so this.items is the stored list and items is the new
        /// page.
        /// </summary>
        public void addItems(List<T> items, bool insertInTheBegins = false)
        {
            if (insertInTheBegins)
            {
                this.items.InsertRange(0, items);
            }
            else
            {
                this.items.AddRange(items);
            }
            isLoaded = true;
            // An empty page ends paging: adding 0 items sets isLoaded true and existMore false,
            // while a page of 5 leaves existMore true.
            existMore = items.Count > 0;
			if (this.updateItems != null)
			{
				this.updateItems();
			}
        }

        public void reset()
        {
            items.Clear();
            isLoaded = false;
            existMore = true;
        }
    }
}
