/*
 * Checks how a received push is handled on different platforms. On Android the PushManager stays
 * and passes each push's JSON to a Java call on the Parse helper, and that call is logged. Off a
 * phone it logs the platform and removes itself, so no Java call is made. Dispose sets the
 * platform back to LinuxPlayer so that later tests do not run as Android.
 */
using Parse;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PushTests : EngineTest
{
    /// <summary>
    /// The call that is logged on Android, with the push's JSON passed through unchanged.
    /// </summary>
    const string HandledOnAndroid = "Java com.parse.ParseUnityHelper.handleParsePushNotificationReceived(com.unity3d.player.UnityPlayer.currentActivity, {\"alert\":\"Reinforcements have landed\"})";

    public override void Dispose()
    {
        // Set back before the base disposal so that the next test starts off a phone.
        Application.platform = RuntimePlatform.LinuxPlayer;
        base.Dispose();
    }

    [Fact]
    public void OnAPhoneAReceivedPushGoesToParsesAndroidHelper()
    {
        Application.platform = RuntimePlatform.Android;
        StartApp();
        Assert.NotNull(Object.FindObjectOfType<PushManager>());
        ParsePush.Receive("{\"alert\":\"Reinforcements have landed\"}");
        Assert.Contains(HandledOnAndroid, log);
        NoErrors();
    }

    [Fact]
    public void OffAPhoneThePushManagerRemovesItselfAndAPushGoesNowhere()
    {
        StartApp();
        Assert.Contains("PushManager - Platform: LinuxPlayer", log);
        Assert.Null(Object.FindObjectOfType<PushManager>());
        ParsePush.Receive("{\"alert\":\"Reinforcements have landed\"}");
        // No line starting with "Java " is logged at all.
        Assert.DoesNotContain(log, l => l.StartsWith("Java "));
    }
}
