/*
 * Win view for custom maps, showing the days taken, the fixed reward, a paged leaderboard and the
 * player's rating form. Start wires a LoadingListTableDataSource over scoresList, whose loadMore
 * calls updateScores to fetch the next page. It also asks the server for the player's earlier
 * rating to prefill RateView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Common.Managers;
using Screens.Levels.Views.UI;
using Screens.DarkNet.MapCreator.Models;
using System.Linq;
using Common.Managers.Net;
using HackmeGameUtils;
using Assets.Scripts.TableView;
using Screens.DarkNet.CustomMap.Models;
using Screens.DarkNet.CustomMap.Managers;
using Screens.DarkNet.Menu.Models;
using Common.Views;
using Newtonsoft.Json;
using Common.Models;

namespace Screens.DarkNet.CustomMap.Views 
{
	public class CustomWinLoseView : WinLoseView 
	{
		public TableView scoresTableView;
		public RateView rateView;

		LoadingListTableDataSource<Score> dataSource;
		/// <summary>
		/// Shared by the data source and updateScores; its item count is the offset for the next
		/// page, and its isLoaded flag drives the spinner.
		/// </summary>
		LoadingList<Score> scoresList = new LoadingList<Score>();

		protected override void updateLevelInfo() 
		{
            descriptionText.GetComponent<Text>().text = 
				string.Format(LocalizationManager.SharedManager.getLocalizeStringByKey("winlosescreen.win.textformat"), 
			              "<color=#53DDEFFF>" + level.countDays.ToString() + "</color>");
			// Same 4 as the money CustomLevelUIManager credits on a win.
			rewardText.GetComponent<Text>().text = 4.ToString("N0");
		}
			
		void Start() 
		{
			GameObject prefab = Resources.Load("Prefabs/Screens/DarkNet/CustomMap/ScoreCell") as GameObject;
			scoresTableView.RegisterPrefabForCellReuseIdentifier(prefab, "ScoresCellReuseIdentifier");
			updateScoresTableLoadingIndicator();
			dataSource = new LoadingListTableDataSource<Score>(LoadingMoreCell.prefabCell(), scoresTableView);
			dataSource.List = scoresList;
			dataSource.idCell = "ScoresCellReuseIdentifier";
			dataSource.sizeRow = 24f;
			// Each row is built as a ScoreCell from the matching scoresList item.
			dataSource.customUpdateCell = ((TableViewCell customCell, int row) => 
			{
				ScoreCell cell = (ScoreCell)customCell;
				cell.updateContent(scoresList.items[row]);
			});
			dataSource.loadMore = updateScores;
			scoresTableView.DataSource = dataSource;
		    showRateView();
		}
		void showRateView() 
		{
		    rateView.gameObject.SetActive(true);
		    ProgressIndicatorManager.SharedManager.showLoadingIndicator(rateView.GetComponent<RectTransform>());
		
			NetLevelManager.SharedManager.getMyRate(CustomMapSetupManager.currentManager.currentArchive, (rate) => 
			{
		        // The spinner is hidden in both cases; on failure the form stays empty.
		        ProgressIndicatorManager.SharedManager.hideLoadingIndicator(rateView.gameObject);
		        
		        rateView.showRate(rate);
		    }, (exc) =>
			{
		        ProgressIndicatorManager.SharedManager.hideLoadingIndicator(rateView.gameObject);
		    });
		}

		public void updateScores() 
		{
			updateScoresTableLoadingIndicator();
			// Requests scores starting at the current item count and appends them; the spinner is
			// refreshed after both success and failure.
			NetLevelManager.SharedManager.getScores(CustomMapSetupManager.currentManager.currentArchive, scoresList.items.Count, (list) => 
				{
	            scoresList.addItems(list);      
	            updateScoresTableLoadingIndicator();
	        }, (exc) => 
				{
	            updateScoresTableLoadingIndicator();    
	        });
		}
		void updateScoresTableLoadingIndicator() 
		{
			// The spinner stays up until scoresList reports isLoaded.
			if (!scoresList.isLoaded) 
			{
				ProgressIndicatorManager.SharedManager.showLoadingIndicator(scoresTableView.gameObject.transform as RectTransform);
			}
			else 
			{
				ProgressIndicatorManager.SharedManager.hideLoadingIndicator(scoresTableView.gameObject);
			}
		}
		/// <summary>
		/// Empty, so the place that CustomLevelUIManager passes after a score submission is not
		/// shown by this view.
		/// </summary>
		public override void updatePlace(int place) 
		{
		}
	} 
}
