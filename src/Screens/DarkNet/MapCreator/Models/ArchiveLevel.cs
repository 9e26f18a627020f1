/*
 * A saved level as stored and sent as JSON: an id, owner, name, visibility, rating with rates, a
 * base64 thumbnail and a version that defaults to 1.0. The level content itself is in data. The
 * static currentArchive is the shared slot that the editor managers read as the level being
 * edited.
 */
using System;
using UnityEngine;
using Common.Models;
using Newtonsoft.Json;
using Screens.DarkNet.CustomMap.Models;
using System.Collections.Generic;

namespace Screens.DarkNet.MapCreator.Models
{
	[Serializable]
	public class ArchiveLevel
	{
		public static ArchiveLevel currentArchive;

		public string _id;
		public User user;
		public DataArchiveLevel data;
		public string name;
		public bool isPublic;
		public float rating;
		public List<Rate> rates;
		public string thumbnail;
		public double version = 1.0;

		private Sprite thumbnailImage;

		[JsonIgnore]
		public Sprite ThumnailImage {
			get {
				// The thumbnail is decoded from base64 on first read and then cached. LoadImage
				// resizes the 1x1 texture, and the sprite uses a centre pivot and 100 pixels per
				// unit.
				if (thumbnailImage == null) {
					byte[] imageData = Convert.FromBase64String (thumbnail);
					Texture2D texture = new Texture2D (1, 1);
					texture.LoadImage (imageData);
					thumbnailImage = Sprite.Create(texture, new Rect (0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
				}
				return thumbnailImage;
			}
			set {
				// The given value is ignored; setting only clears the cache, so the next get
				// decodes the thumbnail string again.
				this.thumbnailImage = null; // will load image while get
			}
		}
	}
}
