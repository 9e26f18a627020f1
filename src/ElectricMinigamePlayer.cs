/*
 * Moves the minigame's player body with physics force from the keyboard axes or a virtual
 * joystick, and forwards its 2D trigger and collision contacts to whatever handlers the owning
 * game assigned. Mass and drag come from the current user's control settings at Start. Movement
 * stops while isPaused is set or pauseSeconds is above zero.
 */
using System;
using Common.Managers;

using UnityEngine;
using UnityEngine.SceneManagement;

public delegate void ElectricMinigamePlayerActionEnter(GameObject obj);
public delegate void ElectricMinigamePlayerTouch();

public class ElectricMinigamePlayer : MonoBehaviour
{
	public ElectricMinigamePlayerActionEnter onTriggerEnter;
	public ElectricMinigamePlayerActionEnter onCollisionEnter;
	public ElectricMinigamePlayerTouch onTouch;

	private float MoveSpeed = 5f;
	private Rigidbody2D Controller;
	public VirtualJoystick VirtualJoystick;

	public bool isPaused;
	public int pauseSeconds;
	
	private bool needRotate;
	
	void Start () 
	{
		Controller = GetComponent<Rigidbody2D>();

		// Mass is 1 minus control, so a control of 0.2 gives a mass of 0.8 and the same force then
		// accelerates the body more.
		Controller.mass = 1f - (float)UserManager.SharedManager.currentUser.modification.thirdMinigame.controlPlayer.control;
		Controller.drag = (float)UserManager.SharedManager.currentUser.modification.thirdMinigame.controlPlayer.angular;

		needRotate = UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.selectedIdSkin == 9
			|| UserManager.SharedManager.currentUser.modification.thirdMinigame.skinPlayer.selectedIdSkin == 8;
	}

	void Update () 
	{
		if(pauseSeconds > 0 || isPaused)
		{
			return;
		}
		
		Vector3 inputVector = Vector3.zero;
		inputVector.x = Input.GetAxis("Horizontal");
		inputVector.y = Input.GetAxis("Vertical");
		
		//Normalise movement vector
		if(inputVector.magnitude > 1)
		{
			inputVector.Normalize();
		}
		
		// Any non-zero joystick input replaces the keyboard input entirely and also reports that
		// the player has played.
		if(VirtualJoystick.InputVector != Vector3.zero)
		{
			inputVector = VirtualJoystick.InputVector;
			if(onTouch != null)
				onTouch();
		}

		if(needRotate)
		{
			// This is the input direction in degrees from +x, so an input of (0,1) gives 90.
			// Moving the AngleAxis result's x and w into z and w turns it into a rotation of that
			// angle about z. Zero input gives Atan2(0,0) = 0, so the sprite snaps back to 0 when
			// idle.
			var angle = Mathf.Atan2(inputVector.y, inputVector.x) * 180 / Mathf.PI;
			
			Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.right);
			transform.rotation = new Quaternion(0, 0, rotation.x, rotation.w);			
		}
		
		// The force is applied once per frame and is not scaled by frame time.
		Controller.AddForce((inputVector * MoveSpeed));
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		if(onTriggerEnter != null)
			onTriggerEnter(collider.gameObject);
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		if(onCollisionEnter != null)
			onCollisionEnter(collision.gameObject);
	}
}
