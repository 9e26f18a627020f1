/*
 * Base for per-type boss detail panels. Setting CurrentBoss stores the boss and passes its data to
 * setBossData. Subclasses override that method, along with destroy and reset, which do nothing
 * here.
 */
using Common.Managers;
using RSG;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.DarkNet.MapCreator.Managers {
  public class BossPanelDetailManager : MonoBehaviour {
	  protected Boss currentBoss;
	  public Boss CurrentBoss {
		  get {
			  return this.currentBoss;
		  } 
		  set {
			  this.currentBoss = value;
			  this.setBossData (this.currentBoss.data);
		  }
	  }

	  protected virtual void setBossData(BossData data) {
	  }

	  public virtual void destroy() {

	  }

	  public virtual void reset() {
	  }
  }
}
