/*
 * Reveals a hidden collectible when tapped: each frame, once set up, with a current level and
 * while closed, it reads the first touch and on release raycasts at that point. A hit on this
 * object shows its sprite and runs the base open logic; setup shows the sprite again if it was
 * already opened.
 */
using Models;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Chapter_1.Level_1 {
  public class MoneySecret : Secret {

    public MoneySecret() { }

    // Use this for initialization
    void Start() {
        
    }
    
    // Update is called once per frame
    void Update() {
      // not setuped
      if (!this.isSetuped || Models.Level.CurrentLevel == null || this.isOpened) {
        return;
      }
      if (Input.touchCount > 0) {
        if (Input.GetTouch(0).phase == TouchPhase.Ended) {
          this.checkObjectTap(Input.GetTouch(0).position);
        }
      }
    }

    private void checkObjectTap(Vector3 pos) {
      // Taps are ignored while the game is paused or another scene is active.
      if (LevelManager.currentManager.speedGame == SpeedGame.Pause || SceneManager.GetActiveScene() != this.gameObject.scene) {
        return;
      }

      // A zero direction makes the raycast a point test at the touch's world position.
      RaycastHit2D result = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
      if (result.collider != null) {
        GameObject touchedObject = result.collider.gameObject;
        if (touchedObject == this.gameObject) {
          this.didOpen();
        }
      }
    }

    protected override void didOpen() {
      this.gameObject.GetComponent<SpriteRenderer>().enabled = true;
      base.didOpen();
    }

    public override void setup(int index) {
      base.setup(index);

      if (this.isOpened) {
        this.gameObject.GetComponent<SpriteRenderer>().enabled = true;
      } 
    }
  }
}
