using System.Collections.Generic;
using Common.Managers;

using UnityEngine;
using UnityEngine.EventSystems;

public class TapperMinigame : Minigame
{
	public List<GameObject> firewalls;

	public int tapsForFirewall;

	Dictionary<GameObject, double> taps = new Dictionary<GameObject, double>();

	void Start()
	{
		setup();
	}

	protected override void setup()
	{
		type = MinigameType.Tapper;

		if(minimumTime == 0)
			minimumTime = 10;
		if(tapsForFirewall == 0)
			tapsForFirewall = 5;

		base.setup();
	}

	public override void resetGame (GameObject house)
	{
		base.resetGame(house);

		if(!isSetuped)
			return;

		foreach(GameObject firewall in firewalls)
			firewall.SetActive(true);

		//hide firewalls
		int count = (int)(UserManager.SharedManager.currentUser.modification.firstMinigame.firewallsHidden.procentHidden * firewalls.Count);
		for(int i = 0; i < count; i++)
		{
			List<GameObject> objects = firewalls.FindAll(obj => obj.activeSelf);
			if(objects.Count == 0)
				break;
			GameObject obj = objects[Random.Range(0, objects.Count)];

			obj.SetActive(false);
		}

		taps.Clear();
	}

	public void clickFirewall()
	{
		if(isPaused)
			return;

		didPlayed = true;

		GameObject firewall = EventSystem.current.currentSelectedGameObject;

		// Each tap counts one, and more with the player's speed upgrade.
		double count;
		taps.TryGetValue(firewall, out count);
		taps[firewall] = count + 1 + UserManager.SharedManager.currentUser.modification.firstMinigame.speedPlayer.control;

		if(taps[firewall] >= tapsForFirewall)
			firewall.SetActive(false);

		if(!firewalls.Exists(x => x.activeSelf))
			endGame(true);
	}
}
