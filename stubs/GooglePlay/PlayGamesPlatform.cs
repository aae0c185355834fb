// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): Activate makes it Social.Active; it behaves as
// the local platform (sign-in succeeds, achievement progress kept).
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        static PlayGamesPlatform instance;

        static PlayGamesPlatform() { EngineHost.OnReset += () => instance = null; }

        public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }
    }
}
