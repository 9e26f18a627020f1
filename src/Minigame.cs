/*
 * Base for timed minigames opened on a house. setup marks the game ready and replays any pending
 * reset. resetGame sizes the countdown from the current level and starts decreaseTime once a
 * second, and endGame stops the timer and reports win, lose or skip through the MinigameEnd
 * callbacks with the house and type. Subclasses override setup, resetGame and decreaseTime and
 * call the base versions. Level interactions are blocked from reset until the game ends.
 */
using Common.Managers;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using HackmeGameUtils;


public class Minigame : MonoBehaviour
{
	public int minimumTime;
	public int maximumTime;

	protected MinigameType type;

	public GameObject closeButton;

	public MinigameEnd winMinigame;
	public MinigameEnd loseMinigame;
	public MinigameEnd skipMinigame;
	public MinigameEnd startMinigame;
	
	public Image bgImage;
	public GameObject timeLabel;
	
	private GameObject house;

	protected bool isPaused;
	protected bool didPlayed;
	protected bool isSetuped;
	
	protected int countSeconds;
	protected Animator animator;

	void Start() {}
	
	protected virtual void setup()
	{
		isSetuped = true;
		animator = GetComponent<Animator>();
		bgImage = transform.Find("bg").gameObject.GetComponent<Image>();
		
		if(maximumTime == 0)
			maximumTime = 30;

		// A resetGame called before setup only stores the house, so setup replays it here.
		if(house != null)
			resetGame(house);
	}

	public virtual void pauseMinigame()
	{
		CancelInvoke("decreaseTime");
		isPaused = true;
	}
	
	public virtual void continueMinigame()
	{
		isPaused = false;
		// The timer restarts only if time remains and it is not already repeating, so calling this
		// without a prior pause does not double the tick rate.
		if(countSeconds > 0 && !IsInvoking("decreaseTime"))
			InvokeRepeating("decreaseTime", 0f, 1f);
	}
	
	void OnDisable()
	{
		CancelInvoke("decreaseTime");
	}
	
	public virtual void resetGame(GameObject house)
	{
		this.house = house;
		tapClosed = false;
		
		if(!isSetuped)
			return;
		
		//hide win lose animation
		stopWinLoseAnimations();

		isPaused = false;
		didPlayed = false;
		// countSeconds = (100 - infected%) × maximumTime × coef / 100, then clamped, with
		// maximumTime winning if the bounds cross. For example, 40% infected, a maximum of 30 and
		// a coef of 1 give 18.
		countSeconds = (int)((float)(100 - Common.Models.Level.CurrentLevel.procentInfected()) * (float)maximumTime * Common.Models.Level.CurrentLevel.virus.increaseMinigameCoef()  / 100f);
		if(countSeconds < minimumTime)
			countSeconds = minimumTime;
		if(countSeconds > maximumTime)
			countSeconds = maximumTime;
		
		// Without a positive maximum the timer never starts and the label stays empty.
		if(maximumTime > 0)
		{
			InvokeRepeating("decreaseTime", 0f, 1f);
			timeLabel.GetComponent<Text>().text = countSeconds.ToString();
		}
		else
		{
			timeLabel.GetComponent<Text>().text = string.Empty;
		}

		Screens.Levels.Managers.LevelManager.currentManager.disableAllInteractions = true;
	}

	protected virtual void decreaseTime()
	{
		countSeconds--;
		timeLabel.GetComponent<Text>().text = countSeconds.ToString();
		
		// endGame cancels the repeating call, so the count stops at 0.
		if(countSeconds == 0)
			endGame(false);
	}
	
	public void endGame (bool isWin, bool isSkip = false)
	{
		CancelInvoke("decreaseTime");
		
		Screens.Levels.Managers.LevelManager.currentManager.disableAllInteractions = false;

		// A skip reports at once with no animation. Win and lose set an Animator flag and report
		// 0.5 s later so the animation can show, and house is cleared only then.
		if(isSkip)
		{
			skipMinigame(house, type);
			house = null;
		}
		else
		{
			if(isWin)
			{
				animator.SetBool("isWin", true);
				StartCoroutine( Utils.asyncActionWithDelay(0.5f, delegate() {
					winMinigame(house, type);
					SoundManager.SharedManager.playWinMiniGame();	

					house = null;
				})
				);
				
			}
			else
			{
				animator.SetBool("isLose", true);
				StartCoroutine( Utils.asyncActionWithDelay(0.5f, delegate() {
					loseMinigame(house, type);
					
					house = null;
				}) 
				);
			}
		}
		
		
		Screens.Levels.Managers.LevelManager.currentManager.disableAllInteractions = false;
	}

	bool tapClosed = false;

	/// <summary>
	/// The flag blocks a second close until the next resetGame. Closing after any input counts as a
	/// loss; otherwise it counts as a skip.
	/// </summary>
	public void tapClose()
	{
		if(tapClosed)
			return;

		tapClosed = true;
		if(didPlayed)
			endGame (false);
		else
			endGame (false, true);
		
		Common.Managers.SoundManager.SharedManager.playClick();
	}

	public void stopWinLoseAnimations()
	{
		animator.SetBool("isWin", false);
		animator.SetBool("isLose", false);
	}
}
