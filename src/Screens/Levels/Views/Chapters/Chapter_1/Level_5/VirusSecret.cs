/*
 * A secret that is revealed by scratching. Start swaps the sprite for a fully transparent texture
 * of the same size. Each tap on the sprite paints a circle of radius 30 texture pixels in
 * InitialColor, and once more than 95% of the pixels hold that color, didOpen is called. Every tap
 * also blocks interactions across the level until a repeating half-second check finds that at
 * least a second has passed since the last tap. An already opened secret is painted fully in
 * setup.
 */
using System;
using System.IO;
using Common.Managers;
using Common.Models;
using HackmeGameUtils;
using Screens.Levels.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Screens.Levels.Views.Chapters.Chapter_1.Level_5 {
    public class VirusSecret : Secret {
        private SpriteRenderer spriteRenderer;
        /// <summary>
        /// Radius of each painted circle, in texture pixels.
        /// </summary>
        float radius = 30f;
        /// <summary>
        /// The paint color; the fill-ratio check counts pixels that compare equal to it.
        /// </summary>
        private Color InitialColor = new Color32(31,35,44,255);
        private DateTime lastTime;
        private Vector2 texturePos;

        // Use this for initialization
        void Start () {
            spriteRenderer = this.GetComponent<SpriteRenderer> ();

            // A new texture is created so the scratching draws on its own pixels rather than on
            // the original sprite texture.
            Texture2D fog = new Texture2D (spriteRenderer.sprite.texture.width, spriteRenderer.sprite.texture.height);
            fog.filterMode = FilterMode.Bilinear;
            fog.wrapMode = TextureWrapMode.Clamp;

            for(int x = 0; x < fog.width; ++x) {
                for(int y = 0; y < fog.height; ++y) {
                    fog.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f, 0.0f));
                }
            }

            // Apply uploads the transparent pixels set above; SetPixel alone only changes the CPU
            // copy.
            fog.Apply();

            var name = this.spriteRenderer.sprite.name;

            // Keeps the original sprite's rect with a centered pivot, and restores the name on the
            // next line.
            this.spriteRenderer.sprite = Sprite.Create(fog, spriteRenderer.sprite.rect, new Vector2(0.5f, 0.5f));
            this.spriteRenderer.sprite.name = name;

            TouchesManager.SharedManager.tapDelegate += new TapDelegate(checkObjectTap);
        }

        void OnDestroy () {
            TouchesManager.SharedManager.tapDelegate -= new TapDelegate(checkObjectTap);
        }

        /// <summary>
        /// Only one repeating check is started, but lastTime is refreshed on every tap, so tapping
        /// again extends the block.
        /// </summary>
        void disableInterations () {
            if (!IsInvoking ("enableInterations")) {
                InvokeRepeating ("enableInterations", 0f, 0.5f);
            }
            lastTime = DateTime.Now;
            LevelManager.currentManager.disableAllInteractions = true;
        }
        void enableInterations () {

            TimeSpan timeDiff = DateTime.Now.Subtract (lastTime);
            // Checked every 0.5 s, so interactions return between about 1 and 1.5 seconds after
            // the last tap.
            if (timeDiff.Seconds >= 1) {
                LevelManager.currentManager.disableAllInteractions = false;
                CancelInvoke ("enableInterations");
            }
        }

        void checkObjectTap (Vector3 pos) {
            if (!isSetuped || Level.CurrentLevel == null || isOpened) {
                return;
            }

            if (Utils.isPointerOverUIButton () || LevelManager.currentManager.speedGame == Screens.Levels.Models.SpeedGame.Pause || SceneManager.GetActiveScene() != gameObject.scene) {
                return;
            }

            // A ray of no length at the tap point finds the collider under the finger.
            var hit = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (pos), Vector2.zero);

            if (hit.collider != null && hit.collider.gameObject == this.gameObject) {
                disableInterations ();
                Vector3 localPos = this.transform.InverseTransformPoint(hit.point);
                // Maps the local hit point to 0–1 across the sprite bounds; for example, a hit in
                // the middle gives 0.5, which on a 256-pixel-wide texture becomes x = 128.
                float fromMapX = (localPos.x - this.spriteRenderer.sprite.bounds.min.x) / (this.spriteRenderer.sprite.bounds.max.x - this.spriteRenderer.sprite.bounds.min.x);
                float fromMapY = (localPos.y - this.spriteRenderer.sprite.bounds.min.y) / (this.spriteRenderer.sprite.bounds.max.y - this.spriteRenderer.sprite.bounds.min.y);
                // Immediately replaced with pixel coordinates on the following lines.
                this.texturePos = new Vector2(fromMapX, fromMapY);
                this.texturePos.x = fromMapX * this.spriteRenderer.sprite.texture.width;
                this.texturePos.y = fromMapY * this.spriteRenderer.sprite.texture.height;
                this.UpdateTexture();
            }
        }

        protected override void didOpen () {
            base.didOpen ();
        }

        public override void setup (int index) {
            base.setup (index);

            // Restores the revealed look for a secret that was opened earlier.
            if (isOpened) {
                var texture = this.spriteRenderer.sprite.texture;
                for(int x = 0; x < texture.width; ++x) {
                    for(int y = 0; y < texture.height; ++y) {
                        texture.SetPixel(x, y, InitialColor);
                    }
                }
                texture.Apply();
            }
        }

        public void UpdateTexture () {
            var texture = this.spriteRenderer.sprite.texture;
            int clear = 0;
            for(int x = 0; x < texture.width; ++x) {
                for(int y = 0; y < texture.height; ++y) {
                    // Compares the squared distance with the squared radius, so no square root is
                    // needed; for example, a pixel 30 to the right of the center gives 900 <= 900
                    // and is painted.
                    float distance_to_pixel = (float)((x - (int)this.texturePos.x) * (x - (int)this.texturePos.x) + (y - (int)this.texturePos.y) * (y - (int)this.texturePos.y));
                    if(distance_to_pixel <= radius * radius) {
                        texture.SetPixel(x, y, InitialColor);
                    }
                    // Counts every painted pixel, including those from earlier taps, by scanning
                    // the whole texture on each tap.
                    if (texture.GetPixel(x, y) == InitialColor) {
                        clear++;
                    }
                }
            }
            texture.Apply();
            // The 1f makes the ratio floating point; more than 95% of all pixels must be painted
            // to open the secret.
            if ((clear / (1f * texture.width * texture.height)) > 0.95) {
                didOpen ();
            }
        }
    }
}
