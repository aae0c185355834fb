/*
 * One achievement that counts occurrences of a single notification and reports them to
 * AchievementManager. Each matching notification calls Progress, which increments progressCount.
 * Reaching toComplete awards the achievement and marks it Completed, which stops listening and
 * fixes progress at the total. Clearing Completed subscribes again.
 */
using UnityEngine;

public class Achievement : MonoBehaviour, IEventListener {
  public AchievementID id;
  public string name;
  public string description; 
  public string trackingStat;
  public string GPGSAchievementID;
  public Notification notification = Notification.NONE;

  protected bool completed;
  public int progressCount = 0;
  public int toComplete = 1;

  /// <summary>
  /// Fraction complete, so 3 of 4 gives 0.75; setting it rounds back to a count, so 0.5 with
  /// toComplete 10 gives 5.
  /// </summary>
  public double progressPercent {
    get {
      return progressCount / (double) toComplete;
    }
    set {
      this.progressCount = (int) System.Math.Round(value * toComplete);
    }
  }


  protected virtual void Awake() {
    NotificationCenter.AddListener(this, notification);
  }


  public bool Completed {
    get {
      return completed;
    }
    set {
      completed = value;
      if (completed) {
        NotificationCenter.RemoveListener(this);
        progressCount = toComplete;
      } else {
        // Re-registers the notification listener by rerunning Awake.
        Awake();
      }
    }
  }


  public void Progress() {
    progressCount++;
    // Progress is tracked on every step, before the completion check.
    AchievementManager.TrackProgress(this);
    if (progressCount >= toComplete) {
      AchievementManager.Award(this);
      Completed = true;
    } else {
      ReportProgress();
    }
  }

  protected void ReportProgress() {
    // Totals divisible by 4 report at exactly a quarter, a half and three quarters; for example,
    // toComplete 8 reports at 2, 4 and 6.
    if (toComplete%4 == 0) {
      if (progressPercent == 0.25 || progressPercent == 0.5 || progressPercent == 0.75) {
        AchievementManager.ReportProgress(this);
      }
    } else {
      // Otherwise progress reports every fifth of the way: toComplete 50 gives interval 5 and
      // reports at 10, 20, 30 and 40. Totals under 10 give interval 0 and never report here.
      int interval = toComplete/10;
      if (interval > 0 && progressCount%(2*interval) == 0) {
        AchievementManager.ReportProgress(this);
      }
    }
  }

  void OnDestroy() {
    NotificationCenter.RemoveListener(this);
  }  

  public virtual void Notify(Notification n, object data) {
    if (n == notification) {
      Progress();
    }
  }
}
