/*
 * Caches sprites loaded from Resources by path, so repeated requests reuse the same Sprite until
 * clearCache empties the dictionary.
 */
using Screens.DarkNet.MapCreator.Models;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HackmeGameUtils {
	public class ImageCacher {
		public static ImageCacher sharedManager = new ImageCacher ();

		private Dictionary<string, Sprite> library = new Dictionary<string, Sprite>();

		public ImageCacher(){
		}

		public Sprite getImageByPath(string path) {
			if (path == null) {
				return null;
			}
			if (library.ContainsKey (path)) {
				return library[path];
			}
			// Only successful loads are stored, so a path that loads nothing is looked up again on
			// every call.
			Sprite spr = Resources.Load<Sprite> (path);
			if (spr != null) {
				library.Add (path, spr);
			}
			return spr;
		}

		public void clearCache() {
			library.Clear ();
		}

	}
}
