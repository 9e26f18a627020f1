/*
 * A maze-style minigame in which a joystick-driven player must touch every active point object
 * before the timer runs out. Setup wires the player's trigger, collision and touch callbacks into
 * the handlers here. Each reset puts the player on a random begin point, reactivates all points
 * and walls, then hides a share of each set taken from the current user's modification settings.
 * The round is won once no point stays active, and a wall hit freezes the player for two timer
 * ticks, counted down in decreaseTime.
 */
using System.Collections.Generic;
using Common.Managers;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ElectricMinigame : Minigame {
	public ElectricMinigamePlayer player;
	
	public List<GameObject> pointObjects;
	public List<GameObject> enemyWalls;
	
	public List<RectTransform> beginPoints;
	
	void Start () {
		setup();
	}

	protected override void setup ()
	{
		base.setup ();
		player.gameObject.GetComponent<Image>().sprite = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.Image;

		type = MinigameType.Electric;
		if(minimumTime == 0)
			minimumTime = 15;
		
		player.onTriggerEnter += onPlayerTriggerEnter;
		player.onCollisionEnter += onPlayerCollisionEnter;
		player.onTouch += onTouch;
	}

	void OnDisable()
	{
		if(Screens.Levels.Managers.LevelManager.currentManager != null)
			Screens.Levels.Managers.LevelManager.currentManager.disableAllInteractions = false;
		
		// Releasing the joystick with a null event clears its input so it does not carry over into
		// the next time the game opens.
		player.VirtualJoystick.OnPointerUp(null);
	}
	
	public override void resetGame (GameObject house)
	{
		base.resetGame(house);
		
		//set player on begin point
		Vector2 position = beginPoints[Random.Range(0, beginPoints.Count)].anchoredPosition;
		player.gameObject.GetComponent<RectTransform>().anchoredPosition = position;
		
		foreach(GameObject point in pointObjects)
			point.SetActive(true);
		foreach(GameObject enemy in enemyWalls)
			enemy.SetActive(true);
		
		//hide enemyWalls
		int enemyCount = (int)(UserManager.SharedManager.currentUser.modification.thirdMinigame.wallsHidden.procentHidden * enemyWalls.Count);
		// procentHidden times the list size is truncated, so 0.3 over 7 walls hides 2. Each pass
		// picks only among walls still active, so no wall is hidden twice, and the loop stops
		// early once every wall is off.
		for(int i = 0; i < enemyCount; i++)
		{
			List<GameObject> objects = enemyWalls.FindAll(obj => obj.activeInHierarchy);
			if(objects.Count == 0)
				break;
			GameObject obj = objects[Random.Range(0, objects.Count)];
			
			obj.SetActive(false);
		}
		
		//hide pointObjects
		int pointCount = (int)(UserManager.SharedManager.currentUser.modification.thirdMinigame.firewallsHidden.procentHidden * pointObjects.Count);
		for(int i = 0; i < pointCount; i++)
		{
			List<GameObject> objects = pointObjects.FindAll(obj => obj.activeInHierarchy);
			if(objects.Count == 0)
				break;
			GameObject obj = objects[Random.Range(0, objects.Count)];

			obj.SetActive(false);
		}
	}

	protected override void decreaseTime ()
	{
		base.decreaseTime ();

		// Counted down once per timer tick; while it is above zero the player's Update skips
		// input, so a wall hit stalls movement for about two seconds.
		if(player.pauseSeconds > 0)
		{
			player.pauseSeconds--;
		}
	}

	void onPlayerCollisionEnter (GameObject obj)
	{
		// The freeze applies only when the game has a positive time limit.
		if(enemyWalls.Contains(obj) && maximumTime > 0)
		{
			player.pauseSeconds = 2;
		}
	}

	void onTouch ()
	{
		didPlayed = true;
	}

	void onPlayerTriggerEnter (GameObject obj)
	{
		if(pointObjects.Contains(obj))
			obj.SetActive(false);
		
		// activeSelf also covers points hidden at reset, so those never have to be collected to
		// win.
		if(!pointObjects.Exists(x => true == x.activeSelf))
			endGame(true);
	}

	public override void pauseMinigame()
	{
		base.pauseMinigame();
		// Mirrors the base pause flag onto the player so its Update stops applying force.
		player.isPaused = isPaused;
	}

	public override void continueMinigame()
	{
		base.continueMinigame();
		player.isPaused = isPaused;
	}
}
