// Stand-in for the GooglePlayDownloader plugin (Android expansion files): on Android when the app runs as Android
// (Application.platform); the data needs no expansion file, so the main OBB is the data folder itself.
using UnityEngine;

public static class GooglePlayDownloader
{
    public static bool RunningOnAndroid() { return Application.platform == RuntimePlatform.Android; }
    public static string GetExpansionFilePath() { return Application.dataPath; }
    public static string GetMainOBBPath(string expansionFilePath) { return expansionFilePath; }
    public static void FetchOBB() { Debug.Log("GooglePlayDownloader: nothing to fetch"); }
}
