/*
 * Drives the route-editing part of the map editor. A table lists the routes of the current
 * archive, and one row can be marked as the route being edited. Taps on the map either pick up an
 * existing route point or add a new point to that route. Setup waits until
 * ArchiveLevel.currentArchive is set; then it wires the table and the shared touch delegates and
 * builds scene objects for the stored routes. allMarshrutePoints holds the points of all routes so
 * a tapped object can be matched to its point. selectedRowMarshrute decides whether taps on empty
 * map add points, and the ready button and the touch flag of MapCreatorManager follow it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Screens.DarkNet.MapCreator.Models;
using Screens.DarkNet.MapCreator.Views;
using Assets.Scripts.TableView;
using Common.Managers;

namespace Screens.DarkNet.MapCreator.Managers
{
	public class MarshrutesManager: CommonManagerWithSelectedAndMovingObject, ITableViewDataSource, ITableViewDelegate
	{
		//*******  PUBLIC ATTRIBUTES *******//
		public TableView tableMarshrutes;
		public SpriteRenderer backgroundMap;
		//******* END PUBLIC ATTRIBUTES *******//		

		//******* PRIVATE ATTRIBUTES *******//	
		private bool isSetuped;
		/// <summary>
		/// -1 means no route is being edited; any value of 0 or more is an index into
		/// currentArchive.data.marshrutes and highlights that row.
		/// </summary>
		private int selectedRowMarshrute = -1;
		/// <summary>
		/// Lets tapMap and swipeMap tell whether an object belongs to a route, so it has to grow
		/// whenever points are created in updateData or addPointToMarshrute.
		/// </summary>
		private List<ContainerGameObject> allMarshrutePoints = new List<ContainerGameObject>();
		public GameObject readyButton;
		//******* END PRIVATE ATTRIBUTES *******//	

		//******* LIFECYCLE METHODS *******//
		void Start ()
		{
			// The cell is registered here, before setup, so CellForRowInTableView can get cells
			// under "MarshruteCellId" once the table starts asking for rows.
			GameObject cellPrefab = Resources.Load ("Prefabs/Screens/DarkNet/MapCreator/MarshruteCell") as GameObject;
			tableMarshrutes.RegisterPrefabForCellReuseIdentifier (cellPrefab, "MarshruteCellId");
		}

		void Update ()
		{
			// Setup is retried every frame because the archive may not exist yet when this
			// component starts; isSetuped stops it after the first success, so the touch delegates
			// are added only once.
			if (!isSetuped) {
				this.trySetup ();
			}
		}
		//******* END LIFECYCLE METHODS *******//		

		public override void reset ()
		{
			base.reset ();
			// Editing mode ends here: the selection and the point list are cleared, and touches go
			// back to selecting map objects.
			this.selectedRowMarshrute = -1;
			this.tableMarshrutes.ReloadData ();
			this.allMarshrutePoints.Clear ();
			this.readyButton.SetActive (false);
			MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = true;
		}

		//******* PRIVATE METHODS *******//	
		private void trySetup ()
		{
			if (ArchiveLevel.currentArchive != null) {
				currentArchive = ArchiveLevel.currentArchive;

				// Delegate and data source are set only once the archive exists, because
				// NumberOfRowsInTableView reads currentArchive.
				tableMarshrutes.Delegate = this;
				tableMarshrutes.DataSource = this;

				TouchesManager.SharedManager.swipeDelegate += swipeMap;
				TouchesManager.SharedManager.tapDelegate += tapMap;

				isSetuped = true;
				this.updateData ();
			}
		}

		private void updateData ()
		{
			// For each stored route, the scene object is rebuilt using index i, then its points
			// are created and registered. The line is redrawn last because it needs the points.
			for (int i = 0; i < this.currentArchive.data.marshrutes.Count; i++) {
				this.currentArchive.data.marshrutes [i].updateGameObject (
					Marshrute.createMarshruteGameObject (i, backgroundMap.gameObject)
				);
				this.currentArchive.data.marshrutes [i].createPointsObject ();
				this.allMarshrutePoints.AddRange (this.currentArchive.data.marshrutes [i].points);

				this.currentArchive.data.marshrutes [i].updateLine ();
			}
		}

		public void clickStop ()
		{
			SoundManager.SharedManager.playClick ();
			// Unlike reset, Stop keeps allMarshrutePoints and the moving and selected objects, so
			// existing points can still be matched on later taps.
			this.selectedRowMarshrute = -1;
			this.tableMarshrutes.ReloadData ();
			this.readyButton.SetActive (false);
			MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = true;
		}

		public void clickAddMarshrute ()
		{
			SoundManager.SharedManager.playClick ();
			// The new route takes the current count as its index, which is the index it gets after
			// Add. For example, with 2 routes it gets index 2 and becomes selected row 2.
			GameObject newMarshrute = Marshrute.createMarshruteGameObject (
				this.currentArchive.data.marshrutes.Count,
				backgroundMap.gameObject
			);

			this.currentArchive.data.marshrutes.Add (new Marshrute (newMarshrute));
			this.selectedRowMarshrute = this.currentArchive.data.marshrutes.Count - 1;
			this.tableMarshrutes.ReloadData ();
			this.readyButton.SetActive (true);

			// While a route is being edited, touches no longer select map objects, so a tap on
			// empty map adds a point instead.
			MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = false;
		}
		//******* END PRIVATE METHODS *******//

		//******* CALLBACK DELEGATES *******//
		protected override void tapMap (Vector3 pos)
		{
			base.tapMap (pos);
			// A hit object is looked up among all route points. An object that is not a route
			// point gives null from Find, and that result is passed on as is.
			GameObject obj = TouchesManager.SharedManager.objectInPosition (pos);
			if (obj != null) {
				updateMovingObject (allMarshrutePoints.Find (delegate (ContainerGameObject point) {
					return point.linkGameObject == obj;
				}));
				updateSelectedObject (this.movingObject);
			} else {
				// Points are added only while a route is selected and the pointer is not over UI,
				// so taps on the table or buttons do not drop points.
				if (this.selectedRowMarshrute >= 0 && !HackmeGameUtils.Utils.isPointerOverUIObject()) {
					this.addPointToMarshrute (TouchesManager.SharedManager.worldTouchPos ());
				}
			}
		}

		private void addPointToMarshrute (Vector3 pos)
		{
			// z is forced to 0 so that the point lies on the map plane. The new point is the last
			// in the list; it becomes the moving and selected object so it can be dragged right
			// away.
			this.currentArchive.data.marshrutes [selectedRowMarshrute].addPoint (new Vector3 (pos.x, pos.y, 0));
			updateMovingObject (this.currentArchive.data.marshrutes [this.selectedRowMarshrute].points.Last ());
			updateSelectedObject (movingObject);
			allMarshrutePoints.Add (movingObject);
		}

		protected override void swipeMap (float x, float y)
		{
			base.swipeMap (x, y);
			// After the base class moves the object, the route that owns the dragged point is
			// found so that its line follows the point.
			if (movingObject != null && allMarshrutePoints.Contains(movingObject)) {
				Marshrute marshrute = this.currentArchive.data.marshrutes.Find (delegate(Marshrute m) {
					return m.points.Contains (movingObject);
				});
				marshrute.updateLine ();
			}
		}
		//******* END CALLBACK DELEGATES *******//	

		//******* CALLBACK DELEGATES *******//
		private void deleteMarshrute (int row, TableViewCell cell)
		{
			// Rows after the removed one move down by one, and their labels renumber on reload
			// because CellForRowInTableView names cells by row.
			Marshrute marshrute = this.currentArchive.data.marshrutes [row];
			marshrute.delete ();
			this.currentArchive.data.marshrutes.Remove (marshrute);
			removeMovingObject ();
			removeSelectedObject ();
			this.selectedRowMarshrute = -1;
			this.readyButton.SetActive (false);
			this.tableMarshrutes.ReloadData ();
			// Editing stops with the route, so touches go back to map objects, as on Stop.
			MapCreatorManager.currentManager.allowTouchForSelectingMovingObject = true;
		}
		//******* END CALLBACK DELEGATES *******//

		#region ITableViewDelegate implementation

		public void TableViewDidHighlightCellForRow (TableView tableView, int row)
		{
		}

		public void TableViewDidSelectCellForRow (TableView tableView, int row)
		{
			// Choosing a row makes that route the one that gets new points; the reload moves the
			// highlight.
			this.selectedRowMarshrute = row;
			tableView.ReloadData ();
			this.readyButton.SetActive (true);			
		}

		#endregion

		#region ITableViewDataSource implementation

		public int NumberOfRowsInTableView (TableView tableView)
		{
			return this.currentArchive.data.marshrutes.Count;
		}

		public float SizeForRowInTableView (TableView tableView, int row)
		{
			// Every row has the same height of 33.
			return 33;
		}

		public TableViewCell CellForRowInTableView (TableView tableView, int row)
		{
			MarshruteCell cell = (MarshruteCell)tableView.ReusableCellForRow ("MarshruteCellId", row);
			cell.text.text = "Marshrute " + row;
			// The delete callback is set again on each call, because cells are reused between
			// rows.
			cell.delegateDelete = this.deleteMarshrute;
			cell.updateSelected (row == this.selectedRowMarshrute);

			return cell;
		}

		#endregion

		public override void prepareForScreenshot ()
		{
			base.prepareForScreenshot ();
			// Routes are hidden for the screenshot; screenshotDone shows them again.
			foreach (var marshrute in currentArchive.data.marshrutes) {
				marshrute.prepareForScreenshot ();
			}
		}

		public override void screenshotDone ()
		{
			base.screenshotDone ();
			foreach (var marshrute in currentArchive.data.marshrutes) {
				marshrute.screenshotDone ();
			}
		}
	}
}
