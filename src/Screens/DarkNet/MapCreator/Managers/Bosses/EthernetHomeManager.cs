/*
 * Edits one boss's ethernet links to houses and other bosses, together with two slider values.
 * Setting the boss copies countDays and procInfected into the sliders and shows a remove button on
 * each linked target. addClick switches on adding mode, which turns off normal map selection, so
 * map taps then link the boss to the tapped house or boss, with at most one link per target. A
 * link stores the target's index in either the houses or the bosses list, plus a flag saying which
 * list. destroy hides those buttons again when the panel lets the boss go.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.TableView;
using HackmeGameUtils;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Models.Bosses;
using Screens.DarkNet.MapCreator.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Screens.DarkNet.MapCreator.Managers.Bosses {
	public class EthernetHomeManager : BossPanelDetailManager {
		public Slider procInfectedSlider;
		public Slider countTicksSlider;
		public GameObject infoAdding, mainView;
		/// <summary>
		/// Cast from the boss data in setBossData, so this panel expects an EthernetBossData.
		/// </summary>
		private EthernetBossData bossData;
		private bool isAddingEthernets;

		/// <summary>
		/// Subscribed for the panel's lifetime and removed in OnDestroy.
		/// </summary>
		void Start() {
			Common.Managers.TouchesManager.SharedManager.tapDelegate += tapMap;
		}

		void OnDestroy() {
			Common.Managers.TouchesManager.SharedManager.tapDelegate -= tapMap;
		}


		protected override void setBossData(BossData data) {
			this.bossData = (EthernetBossData)data;
			this.updateData ();
		}

		/// <summary>
		/// Runs next to BossDetailManager.tapMap. In adding mode,
		/// allowTouchForSelectingMovingObject is false, so that handler keeps the boss selected
		/// while this one adds links. Houses are searched first; isBoss records whether the match
		/// came from the bosses list.
		/// </summary>
		void tapMap(Vector3 pos) {
			GameObject go = Common.Managers.TouchesManager.SharedManager.objectInPosition (pos);
			if (go != null && this.isAddingEthernets) {
				House house = ArchiveLevel.currentArchive.data.houses.Find ((obj) =>
					                         obj.linkGameObject == go
				);
				bool isBoss = false;
				if (house == null) {
					isBoss = true;
					house = ArchiveLevel.currentArchive.data.bosses.Find ((obj) =>
						obj.linkGameObject == go
					);
				}
				// Other map objects, such as route points, take no link.
				if (house != null) {
					this.addEthernetToHouseIfNeed (house, isBoss);
				}
			}
		}

		private void deleteEthernet(int row, TableViewCell cell) {
		}

		/// <summary>
		/// Stored lines that already have a game object (built by BossDetailManager.updateData) are
		/// not rebuilt. Each line's toHouseIndex must still be valid for the list chosen by toBoss.
		/// </summary>
		private void updateData() {
			// Slider values are clamped up to each slider's minimum, so a stored 0 shows as the
			// minimum.
			float countDays = Mathf.Max ((float)this.bossData.countDays, this.countTicksSlider.minValue);
			float procInfected = Mathf.Max ((float)this.bossData.procInfected, this.procInfectedSlider.minValue);
			this.countTicksSlider.value = countDays;
			this.procInfectedSlider.value = procInfected;
			for (int i = 0; i < this.currentBoss.ethernetLines.Count; i++) {
				if (this.currentBoss.ethernetLines [i].linkGameObject == null) {
					this.currentBoss.ethernetLines [i].updateGameObject (Marshrute.createMarshruteGameObject (i, MapCreatorManager.currentManager.backgroundMap.gameObject, null));
					this.currentBoss.ethernetLines [i].createPointsObject (false);
					this.currentBoss.ethernetLines [i].updateLine ();
				}
				House house;
				if (this.currentBoss.ethernetLines [i].toBoss) {
					house = ArchiveLevel.currentArchive.data.bosses[this.currentBoss.ethernetLines [i].toHouseIndex];
				} else {
					house = ArchiveLevel.currentArchive.data.houses[this.currentBoss.ethernetLines [i].toHouseIndex];
				}
				house.removeEthernet = this.removeEthernetToHouse;
				house.removeEthernetButton.SetActive (true);
			}
		}

		/// <summary>
		/// Clears the callback and hides the button on every linked target, so those buttons no
		/// longer call back into this panel.
		/// </summary>
		public override void destroy() {
			for (int i = 0; i < this.currentBoss.ethernetLines.Count; i++) {
				House house;
				if (this.currentBoss.ethernetLines [i].toBoss) {
					house = ArchiveLevel.currentArchive.data.bosses[this.currentBoss.ethernetLines [i].toHouseIndex];
				} else {
					house = ArchiveLevel.currentArchive.data.houses[this.currentBoss.ethernetLines [i].toHouseIndex];
				}
				house.removeEthernet = null;
				house.removeEthernetButton.SetActive (false);
			}
		}

		/// <summary>
		/// Finds the line by the target's index and list. For example, a tap on houses[3] removes
		/// the line with toHouseIndex 3 and toBoss false. The line's objects are deleted before it
		/// leaves the list.
		/// </summary>
		private void removeEthernetToHouse(House house) {
			bool isBoss = house is Boss;
			int houseIndex;
			if (isBoss) {
				houseIndex = ArchiveLevel.currentArchive.data.bosses.IndexOf ((Boss)house);
			} else {
				houseIndex = ArchiveLevel.currentArchive.data.houses.IndexOf (house);
			}

			Ethernet ethernet = this.currentBoss.ethernetLines.Find ((obj) =>obj.toHouseIndex == houseIndex && obj.toBoss == isBoss);
			ethernet.delete ();
			this.currentBoss.ethernetLines.Remove (ethernet);
			house.removeEthernetButton.SetActive (false);
			house.removeEthernet = null;
		}

		public void onSliderDidChange () {
			this.bossData.procInfected = this.procInfectedSlider.value;
			// The float slider value is cut to an int, so 7.9 is stored as 7.
			this.bossData.countDays = (int)this.countTicksSlider.value;
		}

		public void addClick() {
			this.changedToEditEthernets (true);
		}

		public void doneClick() {
			this.changedToEditEthernets (false);
		}

		/// <summary>
		/// Adding mode hides mainView, shows infoAdding and turns off map selection; leaving it
		/// does the reverse.
		/// </summary>
		void changedToEditEthernets(bool toEdit) {
			this.isAddingEthernets = toEdit;
			MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = !toEdit;
			this.mainView.SetActive (!toEdit);
			this.infoAdding.SetActive (toEdit);
		}

		private void addEthernetToHouseIfNeed(House house, bool isBoss) {
			int houseIndex = 0;
			if (isBoss) {
				houseIndex = ArchiveLevel.currentArchive.data.bosses.IndexOf ((Boss)house);
			} else {
				houseIndex = ArchiveLevel.currentArchive.data.houses.IndexOf (house);
			}
			Ethernet ethernet = this.currentBoss.ethernetLines.Find ((b) => 
				                        b.toHouseIndex == houseIndex && b.toBoss == isBoss
			                        );
			// A target that is already linked is skipped, so repeated taps add no duplicate line.
			if (ethernet != null) {
				return;
			}

			// The new line takes the next list index, and its two points run from the boss's
			// position to the target's position.
			GameObject etherLinegObj = Marshrute.createMarshruteGameObject (this.currentBoss.ethernetLines.Count, MapCreatorManager.currentManager.backgroundMap.gameObject, null);
			Ethernet etherLine = new Ethernet (etherLinegObj);
			etherLine.toHouseIndex = houseIndex;
			etherLine.toBoss = isBoss;
			etherLine.addPoint (this.currentBoss.linkGameObject.transform.position, false, false);
			etherLine.addPoint (house.linkGameObject.transform.position, false, false);
			this.currentBoss.ethernetLines.Add (etherLine);
			house.removeEthernet = this.removeEthernetToHouse;
			house.removeEthernetButton.SetActive (true);

		}

		/// <summary>
		/// Leaving adding mode turns map selection back on, which would otherwise stay off after a
		/// reset.
		/// </summary>
		public override void reset() {
			base.reset ();
			this.changedToEditEthernets (false);
		}
	}
}
