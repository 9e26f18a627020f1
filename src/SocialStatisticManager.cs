/*
 * A lazily created single instance over Unity's Social API. Showing leaderboards signs the local
 * user in first when needed and shows the UI only if sign-in succeeds. All leaderboards open
 * through Social, and a single table opens through Google Play Games by its id. A score is
 * reported only when the user is already signed in; otherwise it is dropped without a sign-in
 * attempt.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialStatisticManager
{
    private static SocialStatisticManager sharedManager;

    public static SocialStatisticManager SharedManager
    {
        get
        {
            if (sharedManager == null)
            {
                sharedManager = new SocialStatisticManager();
            }
            return sharedManager;
        }
    }

    public void auth(Action<bool> callback = null)
    {
        Social.localUser.Authenticate((bool res) =>
        {
            callback?.Invoke(res);
        });
    }

    public void showLeaderboards()
    {
        if (!Social.localUser.authenticated)
        {
            auth((bool res)=>
            {
                if (res)
                    Social.ShowLeaderboardUI();
            });
        }
        else
            Social.ShowLeaderboardUI();
    }

    public void showLeaderboard(string tableId)
    {
        Action callback = () =>
        {
            GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(tableId);
        };

        if (!Social.localUser.authenticated)
        {
            auth((bool res) =>
            {
                if (res)
                    callback();
            });
        }
        else
            callback();
    }

    /// <summary>
    /// The report's outcome is only logged; a failed report is not retried.
    /// </summary>
    public void reportScore(int count, string tableId)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(count, tableId, (bool res)=>
            {
                Debug.Log(res ? "report success" : "report fail");
            });
        }
    }
}
