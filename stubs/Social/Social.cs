// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a local platform whose player signs in at once and
// which keeps the achievement progress reported, in a file under Application.persistentDataPath (as Google Play Games
// keeps it on its side, it outlives a restart); ShowAchievementsUI lists it through Debug.Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    /// <summary>
    /// Only id and percentCompleted are declared here; Unity's IAchievement also has completed,
    /// hidden, lastReportedDate and ReportProgress.
    /// </summary>
    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; }
        string title { get; }
        string achievedDescription { get; }
        string unachievedDescription { get; }
    }

    /// <summary>
    /// Unity's ISocialPlatform also declares calls for users, scores and leaderboards; this stub
    /// has only the sign-in and achievement ones.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);
        void ShowAchievementsUI();
    }

    public class Local : ISocialPlatform, ILocalUser
    {
        // Achievement id -> percent completed (0-100), as last reported; read from the file at first use.
        Dictionary<string, double> kept;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "achievements.json"); } }

        Dictionary<string, double> progress
        {
            get
            {
                return kept ?? (kept = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, double>());
            }
        }

        public ILocalUser localUser { get { return this; } }
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (authenticated)
            {
                this.progress[achievementID ?? ""] = progress;
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(this.progress));
            }
            callback?.Invoke(authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(progress.Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray());
        }

        // No descriptions are kept: the game's own names and texts stay.
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback?.Invoke(new IAchievementDescription[0]);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements (" + progress.Count + "):");
            foreach (var p in progress) Debug.Log("  " + p.Key + ": " + p.Value.ToString("0.#") + "%" + (p.Value >= 100 ? " (unlocked)" : ""));
        }

        class Achievement : IAchievement
        {
            public Achievement(string id, double percent) { this.id = id; percentCompleted = percent; }
            public string id { get; }
            public double percentCompleted { get; }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active = new Local();

        /// <summary>
        /// Each EngineHost.Reset puts back a fresh Local. That drops any platform assigned to
        /// Active and the sign-in, while the achievement file stays and is read again at first use.
        /// </summary>
        static Social() { EngineHost.OnReset += () => Active = new Local(); }

        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { Active.LoadAchievementDescriptions(callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }
}
