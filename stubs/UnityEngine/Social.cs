// Stand-in for Unity's Social API and UnityEngine.SocialPlatforms: a local user that signs in; reported achievements are kept and listed.
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_Active;
        public static ISocialPlatform Active
        {
            get { return s_Active ?? (s_Active = new Local()); }
            set { s_Active = value; }
        }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, System.Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void LoadAchievements(System.Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
        public static IAchievement CreateAchievement() { return Active.CreateAchievement(); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Unity's ILocalUser also extends IUserProfile and has friends, underage and LoadFriends; this
    /// stub keeps only sign-in.
    /// </summary>
    public interface ILocalUser
    {
        void Authenticate(System.Action<bool> callback);
        bool authenticated { get; }
    }

    /// <summary>
    /// Unity's IAchievement also has percentCompleted, hidden, lastReportedDate and ReportProgress;
    /// here only id and completed are exposed.
    /// </summary>
    public interface IAchievement
    {
        string id { get; set; }
        bool completed { get; }
    }

    /// <summary>
    /// Unity's ISocialPlatform also covers users, scores and leaderboards; this stub keeps only the
    /// achievement calls and the two UI calls.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, System.Action<bool> callback);
        void LoadAchievements(System.Action<IAchievement[]> callback);
        IAchievement CreateAchievement();
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The platform on this machine: the user signs in at once; achievements live in memory for the run.
    public class Local : ISocialPlatform
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public void Authenticate(System.Action<bool> callback)
            {
                authenticated = true;
                if (callback != null) callback(true);
            }
        }

        class Achievement : IAchievement
        {
            public Local platform;
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }

        readonly LocalUser user = new LocalUser();
        readonly List<Achievement> achievements = new List<Achievement>();

        public ILocalUser localUser { get { return user; } }

        public void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
        {
            if (!user.authenticated)
            {
                if (callback != null) callback(false);
                return;
            }
            Achievement a = achievements.Find(x => x.id == achievementID);
            if (a == null) achievements.Add(a = new Achievement { platform = this, id = achievementID });
            a.percentCompleted = System.Math.Max(a.percentCompleted, progress);
            Debug.Log("[Social] achievement " + achievementID + " at " + a.percentCompleted + "%");
            if (callback != null) callback(true);
        }

        public void LoadAchievements(System.Action<IAchievement[]> callback)
        {
            if (callback != null) callback(achievements.ToArray());
        }

        public IAchievement CreateAchievement() { return new Achievement { platform = this }; }

        public void ShowAchievementsUI()
        {
            Debug.Log("[Social] achievements: " + achievements.Count);
            foreach (Achievement a in achievements) Debug.Log("[Social]   " + a.id + " " + a.percentCompleted + "%" + (a.completed ? " (completed)" : ""));
        }

        public void ShowLeaderboardUI() { Debug.Log("[Social] leaderboard UI (none here)"); }

        public override string ToString() { return "UnityEngine.SocialPlatforms.Local"; }
    }
}
