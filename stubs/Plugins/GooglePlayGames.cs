// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform): activating it
// changes nothing here, and showing a leaderboard prints the scores that Social keeps for it.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public static PlayGamesPlatform Activate()
        {
            if (DebugLogEnabled)
                Debug.Log("PlayGamesPlatform: activated");
            return Instance;
        }

        public void ShowLeaderboardUI(string leaderboardId) { Social.PrintLeaderboard(leaderboardId); }
    }
}
