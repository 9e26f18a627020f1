/*
 * A secret that opens by painting. Start replaces the sprite with a transparent texture of the
 * same size. Each tap on the object paints a filled circle of radius 30 texels in InitialColor
 * around the tapped point. Once more than 95% of the texels have that color, the secret opens.
 * Each tap also turns off all level interactions and checks every half second whether to turn them
 * back on. When setup finds the secret already open, it fills the whole texture.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Models;
using System;

namespace Chapter_1.Level_5 {
    public class VirusSecret : Secret {
        SpriteRenderer spriteRenderer;
        /// <summary>
        /// The paint color. Coverage compares texels with this exact color, so only texels this
        /// code paints are counted.
        /// </summary>
        Color InitialColor = new Color32(31, 35, 44, 255);
        private float radius = 30;
        private DateTime lastTime;
        private Vector2 texturePos;

        void Start() {
            spriteRenderer = GetComponent<SpriteRenderer>();
            // A new texture is created, so painting writes to this object's own texture. Point
            // filtering keeps the circle edges hard.
            Texture2D emptyTexture = new Texture2D(spriteRenderer.sprite.texture.width, spriteRenderer.sprite.texture.height);
            emptyTexture.filterMode = FilterMode.Point;
            emptyTexture.wrapMode = TextureWrapMode.Clamp;
            for (int i = 0; i < emptyTexture.width; i++) {
                for (int j = 0; j < emptyTexture.height; j++) {
                    emptyTexture.SetPixel(i, j, new Color(0, 0, 0, 0));
                }
            }

            emptyTexture.Apply();
            var savedName = spriteRenderer.sprite.name;
            // The new sprite keeps the old rect and name, with a centered pivot.
            spriteRenderer.sprite = Sprite.Create(emptyTexture, spriteRenderer.sprite.rect, new Vector2(0.5f, 0.5f));
            spriteRenderer.sprite.name = savedName;
        }

        void Update() {
            if (!isSetuped || Level.CurrentLevel == null || isOpened) {
                return;
            }
            if (Input.touchCount > 0) {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Ended) {
                    checkObjectTap(Input.GetTouch(0).position);
                }
            }
        }

        /// <summary>
        /// Only one repeating check runs at a time. Each tap moves lastTime forward, which extends
        /// the lock.
        /// </summary>
        void disableInterations() {
            if (!IsInvoking("enableInterations")) {
                InvokeRepeating("enableInterations", 0, 0.5f);
            }
            lastTime = DateTime.Now;
            LevelManager.currentManager.disableAllInteractions = true;
        }

        /// <summary>
        /// Runs every 0.5 s. It clears the lock and stops repeating once the elapsed time reaches
        /// at least one second.
        /// </summary>
        void enableInterations() {
            TimeSpan span = DateTime.Now.Subtract(lastTime);
            if (span.Seconds >= 1) {
                LevelManager.currentManager.disableAllInteractions = false;
                CancelInvoke("enableInterations");
            }
        }

        void checkObjectTap(Vector3 pos) {
            if (HackmeGameUtils.Utils.isPointerOverUIObject()
                || LevelManager.currentManager.speedGame == SpeedGame.stopped
                || SceneManager.GetActiveScene() != gameObject.scene) {
                return;;
            }
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
            if (hit.collider != null) {
                GameObject obj = hit.collider.gameObject;
                if (obj == gameObject) {
                    disableInterations();
                    // The hit point is moved into local space, turned into a 0–1 fraction of the
                    // sprite bounds, then scaled to texels. For example, with bounds -1..1 and a
                    // local x of 0.5, ux is 0.75; on a texture 200 wide that gives texel x 150.
                    Vector3 hitPosition = transform.InverseTransformPoint(hit.point);
                    float ux = (hitPosition.x - spriteRenderer.sprite.bounds.min.x) / (spriteRenderer.sprite.bounds.max.x - spriteRenderer.sprite.bounds.min.x);
                    float uy = (hitPosition.y - spriteRenderer.sprite.bounds.min.y) / (spriteRenderer.sprite.bounds.max.y - spriteRenderer.sprite.bounds.min.y);
                    texturePos = new Vector2(hitPosition.x, hitPosition.y);
                    texturePos.x = ux * spriteRenderer.sprite.texture.width;
                    texturePos.y = uy * spriteRenderer.sprite.texture.height;
                    UpdateTexture();
                }
            }
        }

        protected override void didOpen() {
            base.didOpen();
        }

        public override void setup(int index) {
            base.setup(index);
            // An already-opened secret is drawn fully painted. This fills the sprite's current
            // texture.
            if (isOpened) {
                Texture2D texture = spriteRenderer.sprite.texture;
                for (int i = 0; i < texture.width; i++) {
                    for (int j = 0; j < texture.height; j++) {
                        texture.SetPixel(i, j, InitialColor);
                    }
                }
                texture.Apply();
            }
        }

        /// <summary>
        /// One full pass over every texel both paints and counts, so each tap costs width × height
        /// steps. A texel at offset (18, 24) has 18² + 24² = 900 ≤ 30², so it is painted.
        /// </summary>
        public void UpdateTexture() {
            Texture2D texture = spriteRenderer.sprite.texture;
            int countBlack = 0;
            for (int i = 0; i < texture.width; i++) {
                for (int j = 0; j < texture.height; j++) {
                    int x = i - (int)texturePos.x;
                    int y = j - (int)texturePos.y;
                    if (Math.Pow(x, 2) + Math.Pow(y, 2) <= Math.Pow(radius, 2)) {
                        texture.SetPixel(i, j, InitialColor);
                    }
                    if (texture.GetPixel(i, j) == InitialColor) {
                        countBlack += 1;
                    }
                }
            }

            texture.Apply();
            // On a 256×256 texture (65,536 texels), more than 62,259 painted texels are needed to
            // open the secret.
            float procent = (float)countBlack / (float)(texture.width * texture.height);
            if (procent > 0.95) {
                didOpen();
            }
        }
    }
}
