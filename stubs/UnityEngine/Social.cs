// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser):
// a local player who signs in at once; reported scores are kept in memory and showing a
// leaderboard prints them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        static LocalUser user = new LocalUser();

        // The scores reported to each board, in the order they came.
        static readonly Dictionary<string, List<long>> boards = new Dictionary<string, List<long>>();

        public static ILocalUser localUser { get { return user; } }

        internal static void Reset()
        {
            user = new LocalUser();
            boards.Clear();
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!boards.TryGetValue(board, out var scores))
                boards[board] = scores = new List<long>();
            scores.Add(score);
            callback?.Invoke(true);
        }

        public static void ShowLeaderboardUI()
        {
            if (boards.Count == 0)
                Debug.Log("Leaderboards: no scores");
            foreach (var board in boards.Keys.OrderBy(k => k, StringComparer.Ordinal))
                PrintLeaderboard(board);
        }

        // Prints one board, best score first; the Google Play Games stand-in shows a board this way.
        internal static void PrintLeaderboard(string board)
        {
            boards.TryGetValue(board, out var scores);
            var shown = scores == null ? "no scores" : string.Join(", ", scores.OrderByDescending(s => s));
            Debug.Log("Leaderboard " + board + ": " + shown);
        }
    }
}
