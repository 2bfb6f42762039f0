/*
 * Stand-in for the Play Games platform, a sign-in and leaderboard service that is not rebuilt.
 * The local player is signed in as soon as Authenticate is called; ReportScore keeps the best
 * score of each leaderboard for a signed-in player; ShowLeaderboardUI prints it.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum Gravity { TOP, BOTTOM, LEFT, RIGHT, CENTER_HORIZONTAL }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        readonly Dictionary<string, long> best = new Dictionary<string, long>();

        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; private set; }

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>No popups are shown here.</summary>
        public void SetGravityForPopups(Gravity gravity) { }

        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (authenticated && (!best.TryGetValue(board, out long b) || score > b)) best[board] = score;
            callback(authenticated);
        }

        public void ShowLeaderboardUI(string board)
        {
            best.TryGetValue(board, out long b);
            Console.WriteLine("Leaderboard " + board + ": " + b);
        }
    }
}
