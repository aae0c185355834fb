/*
 * Single scene-wide manager that clones each achievement prefab as a child, signs into Google Play
 * Games and syncs achievement progress and text from it. Awake keeps the first instance and
 * destroys later ones. FixedUpdate retries initialization until it has run, then loads stats once.
 * Static methods award, track and reset achievements by reporting percentages through Unity's
 * Social API, and only warn while the user isn't authenticated. Stat counters live in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public class AchievementManager : MonoBehaviour {
  /// <summary>
  /// First manager created; the static methods read its achievements list.
  /// </summary>
  private static AchievementManager instance = null;
  private static bool initialized = false;
  /// <summary>
  /// Set once a load has been requested, so FixedUpdate loads only once per manager.
  /// </summary>
  private bool statsLoaded = false;
  private static bool authenticated;

  public List<Achievement> achievements = new List<Achievement>();


  void Awake() {
    if (instance) {
      Destroy(gameObject);
      return;
    }
    instance = this;
    for (int i = 0; i < achievements.Count; i++) {
      // Prefab entries are replaced by scene copies parented here, and each copy's Awake registers
      // its notification listener.
      Achievement aux = Instantiate(achievements[i]);
      aux.transform.parent = transform;
      aux.transform.position = Vector3.zero;
      achievements[i] = aux;
    }
    Initialize();
  }

  void Initialize() {
    InitializeMobile();
  }

  void LoadStats() {
    LoadAchievementsProgress();
  }

  void FixedUpdate() {
    // Initialization is retried each physics step until it has run.
    if (!initialized) {
      Initialize();
    } else if(!statsLoaded) {
      LoadStats();
    }
  }

  public static void Award(Achievement a) {
    Debug.Log("Awarding achievement: " + a, a);
    ReportMobileProgress(a);
  }

  public static void ReportProgress(Achievement a) {
    //No nos importa
  }

  public static void ResetAchievements() {
    ResetMobile();
  }

  public static void SetStat(string statName, int value) {
    PlayerPrefs.SetInt(statName, value);
  }

  public static void IncrementStat(string statName) {
    // A missing stat counts as 0, so the first increment stores 1.
    SetStat(statName, PlayerPrefs.GetInt(statName, 0) + 1);
  }

  public static void TrackProgress(Achievement a) {
    // Only achievements with a tracking stat push incremental progress; the others report when
    // awarded.
    if (!string.IsNullOrEmpty(a.trackingStat)) {
      ReportMobileProgress(a);
    }
  }


  #region Mobile
  static string GetAchievementID(Achievement a) {
    return a.GPGSAchievementID;
  }
  public static void InitializeMobile() {
    // Setup is skipped only when already initialized and signed in; otherwise the platform is
    // activated and a new sign-in starts.
    if (initialized) {
      if (Social.localUser.authenticated) {
        return;
      }
    }
    PlayGamesPlatform.Activate();
    initialized = true;
    authenticated = false;
    // Authentication completes asynchronously, and until the callback reports success, reporting
    // and loading are skipped.
    Social.localUser.Authenticate((bool b) => {
      authenticated = b;
    });
  }

  void LoadAchievementsProgress() {
    // Requires a successful sign-in; FixedUpdate keeps calling until then.
    if (!initialized || !authenticated) {
      return;
    }
    Social.LoadAchievements((iachievements) => {
      foreach (IAchievement ia in iachievements) {
          Achievement a = 
            instance.achievements.Find(
              delegate(Achievement candidate) {
                // Achievements are matched to platform entries by their Google Play ID.
                return GetAchievementID(candidate) == ia.id;
              }
            );
          if (a) {
              // The platform reports 0 to 100, so 50 becomes 0.5, which the setter turns into a
              // count.
              a.progressPercent = ia.percentCompleted / 100;
              Debug.LogFormat("{0} is {1:P1}", a.id, a.progressPercent);
          }
      }
    });
    Social.LoadAchievementDescriptions((descriptions) => {
      foreach (IAchievementDescription description in descriptions) {
          Achievement a = 
            instance.achievements.Find(
              delegate(Achievement candidate) {
                return GetAchievementID(candidate) == description.id;
              }
            );
          if (a) {
            a.name = description.title;
            // The achieved or unachieved text is chosen by the local Completed flag.
            a.description = a.Completed? description.achievedDescription : description.unachievedDescription;
          }
      }
    });

    // Marked loaded once both requests are sent, without waiting on their callbacks.
    statsLoaded = true;
  }

  static void ResetMobile() {
    foreach (Achievement a in instance.achievements) {
      // Zeroing progress and clearing Completed re-registers listeners, and then 0% is sent to the
      // platform.
      a.progressCount = 0;
      a.Completed = false;
      ReportMobileProgress(a);
    }
  }

  static void ReportMobileProgress(Achievement a) {
    if (!authenticated) {
      Debug.LogWarning("User isnt logged, cant report progress");
      return;
    }
    // The percentage is sent on a 0 to 100 scale; a failure only logs a warning.
    Social.ReportProgress(GetAchievementID(a), a.progressPercent * 100, (b) => {
      if (!b) {
        Debug.LogWarning("Failed to report progress from " + a, a);
      }
    });
  }

  #endregion
}
