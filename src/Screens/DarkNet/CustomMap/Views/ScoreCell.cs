/*
 * Leaderboard row that shows a Score: the day count in one text, and the place with the username
 * in the other, such as #12 followed by a name. The highlight, select and display hooks do
 * nothing.
 */
using Assets.Scripts.TableView;
using UnityEngine;
using Screens.DarkNet.MapCreator.Models;
using UnityEngine.UI;
using Screens.DarkNet.CustomMap.Models;

namespace Screens.DarkNet.CustomMap.Views 
{
	public class ScoreCell : TableViewCell 
	{
		public Text countDays;
		public Text nameUser;

		public override string ReuseIdentifier 
		{
			get
			{
				return "ScoreCellReuseIdentifier";
			}
		}

		public override void SetHighlighted() 
		{
		}

		public override void SetSelected() 
		{
		}

		public override void Display() 
		{
		}

		public virtual void updateContent(Score score) 
		{
			countDays.text = score.countDays.ToString("N0");
			nameUser.text = "#" + score.number.ToString("N0") + " " + score.user.username;
		}
	}
}
