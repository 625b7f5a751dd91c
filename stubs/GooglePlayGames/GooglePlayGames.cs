// Stand-in for Google Play Games: a sign-in service, not rebuilt.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance = new PlayGamesPlatform();
        public readonly Dictionary<string, double> achievements = new Dictionary<string, double>();
        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
        }

        public static void Activate()
        {
            Social.Active = Instance;
        }

        public bool IsAuthenticated()
        {
            return localUser.authenticated;
        }

        /// <summary>
        /// Steps add up locally and the callback always gets true, whereas the real plugin reports
        /// to the Play Games service.
        /// </summary>
        public void IncrementAchievement(string id, int steps, Action<bool> callback)
        {
            achievements[id] = achievements.GetValueOrDefault(id) + steps;
            callback(true);
        }

        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            achievements[id] = progress;
            callback(true);
        }

        public Achievement GetAchievement(string id)
        {
            return new Achievement { Id = id, Name = id, Description = "", IsIncremental = false };
        }

        public void ShowAchievementsUI()
        {
            if (achievements.Count == 0)
            {
                Debug.Log("No achievements");
            }
            foreach (var pair in achievements)
            {
                Debug.Log("Achievement " + pair.Key + ": " + pair.Value);
            }
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }
        public string userName { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            // Sign-in always succeeds later through Engine.Delay, with the system user name,
            // whereas the real plugin asks the service.
            Engine.Delay(0, () =>
            {
                authenticated = true;
                userName = Environment.UserName;
                callback(true);
            });
        }
    }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class Achievement
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsIncremental { get; set; }
    }
}
