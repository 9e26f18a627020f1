/*
 * Tracks the selected skin id and the owned skin ids, and loads the selected skin's sprite from
 * Resources when it is first needed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Common.Models
{
    [Serializable]
    public class SkinPlayer
    {
        public int selectedIdSkin;

        public List<int> availableIdSkins = new List<int>();

        /// <summary>
        /// Not serialized, so it is null after loading and the Image getter loads it again.
        /// </summary>
        [NonSerialized] private Sprite image;

        public void addSkinId(int id)
        {
            if (!availableIdSkins.Contains(id))
                availableIdSkins.Add(id);
        }

        /// <summary>
        /// Loads on first access. After selectedIdSkin changes, call updateSprite, or the cached
        /// sprite stays in use.
        /// </summary>
        [JsonIgnore]
        public Sprite Image
        {
            get
            {
                if (image == null)
                    updateSprite();
                return image;
            }
        }

        public void updateSprite()
        {
            image = Resources.Load<Sprite>("img/UI/Upgrade/balls/ball_" + selectedIdSkin.ToString("D"));
        }
    }
}
