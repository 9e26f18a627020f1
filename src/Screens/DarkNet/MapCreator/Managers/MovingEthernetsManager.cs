/*
 * Extends the select-and-drag manager so that dragging a house or boss carries the ends of its
 * cables along. When a house is selected, it collects the cables the house owns and the cables
 * from other houses and bosses that point at it. For each of those cables it also collects the
 * point that lies on the house. Each swipe then snaps those points to the selected object and
 * refreshes the cables. Cables name their target by an index into houses or bosses, with toBoss
 * saying which list. So removing one also means renumbering the cables, which
 * removeEthernetsFromAllHousesAndBosses does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Screens.DarkNet.MapCreator.Models;

namespace Screens.DarkNet.MapCreator.Managers
{
	public class MovingEthernetsManager: CommonManagerWithSelectedAndMovingObject
	{
		/// <summary>
		/// Cable end points that sit on the selected house and are moved onto it on each swipe.
		/// </summary>
		protected List<ContainerGameObject> swipePointsOfEthernet = new List<ContainerGameObject>();
		protected List<Ethernet> swipeEthernets = new List<Ethernet>();

		protected override void swipeMap (float x, float y)
		{
			base.swipeMap (x, y);

			foreach (ContainerGameObject cgo in this.swipePointsOfEthernet) {
				if (selectedObject != null) {
					// Each tracked point is snapped to the selected object, then its stored
					// coordinates are refreshed; the whole cables are refreshed after that.
					cgo.linkGameObject.transform.position = selectedObject.linkGameObject.transform.position;
				}
				cgo.updateCoordinates ();
			}

			foreach (var item in this.swipeEthernets) {
				item.updateCoordinates ();
			}
		}

		protected override void updateSelectedObject (ContainerGameObject obj)
		{
			base.updateSelectedObject (obj);
			// Only a house or a boss has cables to move; any other selection has none.
			House selectedHouse = selectedObject as House;
			if (selectedHouse != null) {
				this.swipeEthernets.Clear ();
				this.swipePointsOfEthernet.Clear ();

				// Houses are searched first. For a boss this gives -1, and the index is then taken
				// from bosses with toBoss matching true. For example, the second boss gives -1,
				// then 1, so cables with toBoss true and toHouseIndex 1 match.
				int indexSelectedHouse = currentArchive.data.houses.IndexOf (selectedHouse);
				bool isBoss = false;
				if (indexSelectedHouse == -1 && selectedHouse is Boss) {
					isBoss = true;
					indexSelectedHouse = currentArchive.data.bosses.IndexOf ((Boss)selectedHouse);
				}

				this.swipeEthernets.AddRange (selectedHouse.ethernetLines);

				foreach (Ethernet ethernet in selectedHouse.ethernetLines) {
					ContainerGameObject point = ethernet.points.Find (delegate(ContainerGameObject p) {
						// An end counts as on the house when its squared distance is below 0.01,
						// that is, within 0.1 units of the house position.
						return Vector3.SqrMagnitude (p.linkGameObject.transform.position - selectedHouse.linkGameObject.transform.position) < 0.01;
					});

					this.swipePointsOfEthernet.Add (point);
				}

				// These are the other houses and bosses that own a cable aimed at the selected
				// one; the selected object itself is left out.
				List<House> allOtherHouses = currentArchive.data.houses.FindAll (delegate(House h) {
					if (h != selectedHouse) {
						Ethernet e = h.ethernetLines.Find (delegate(Ethernet eth) {
							return (eth.toBoss == isBoss && eth.toHouseIndex == indexSelectedHouse);
						});
						return (e != null);
					}
					return false;
				});
				List<House> bosses = currentArchive.data.bosses.FindAll (delegate(Boss h) {
					if (h != selectedHouse) {
						Ethernet e = h.ethernetLines.Find (delegate(Ethernet eth) {
							return (eth.toBoss == isBoss && eth.toHouseIndex == indexSelectedHouse);
						});
						return (e != null);
					}
					return false;
				}).Select(o => (House)o).ToList();
				allOtherHouses.AddRange (bosses);


				foreach (House ahouse in allOtherHouses) {
					// For each such owner only the first cable aimed at the selection is taken.
					Ethernet e = ahouse.ethernetLines.Find (delegate(Ethernet eth) {
						return (eth.toBoss == isBoss && eth.toHouseIndex == indexSelectedHouse);
					});
					this.swipeEthernets.Add (e);

					ContainerGameObject point = e.points.Find (delegate(ContainerGameObject p) {
						return Vector3.SqrMagnitude (p.linkGameObject.transform.position - selectedHouse.linkGameObject.transform.position) < 0.01;
					});
					this.swipePointsOfEthernet.Add (point);
				}	
			}
		}

		/// <summary>
		/// Deletes and destroys every cable that targets the given index in the houses list, or in
		/// the bosses list when isBoss is set; the cables to later ones follow them down by one.
		/// </summary>
		protected void removeEthernetsFromAllHousesAndBosses (int houseIndex, bool isBoss = false)
		{
			foreach (var house in currentArchive.data.houses) {
				house.ethernetLines.RemoveAll (delegate(Ethernet e) {
					// For example, removing house 2 deletes the cables to house 2 and renumbers
					// cables to houses 3 and 4 as 2 and 3. Cables to bosses keep their index,
					// because toBoss differs.
					bool needRemove = (isBoss == e.toBoss && e.toHouseIndex == houseIndex);
					if (needRemove) {
						e.delete ();
					} else if (isBoss == e.toBoss && e.toHouseIndex > houseIndex) {
						// Its target moved down by one in the list.
						e.toHouseIndex--;
					}
					return needRemove;
				});
			}

			foreach(var house in currentArchive.data.bosses) {
				house.ethernetLines.RemoveAll (delegate(Ethernet e) {
					bool needRemove = (isBoss == e.toBoss && e.toHouseIndex == houseIndex);
					if (needRemove) {
						e.delete ();
					} else if (isBoss == e.toBoss && e.toHouseIndex > houseIndex) {
						// Its target moved down by one in the list.
						e.toHouseIndex--;
					}
					return needRemove;
				});
			}
		}
	}
}
