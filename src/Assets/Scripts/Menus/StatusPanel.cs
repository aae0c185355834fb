using UnityEngine;
using UnityEngine.UI;

public enum StatusMessageType
{
    NORMAL,
    WARNING,
    ERROR
}

// The status line of the menus: shows each message for its time, then the news when enabled
public class StatusPanel : MonoBehaviour
{
    // the time of a message shown without one
    private const float defaultTime = 3.0f;

    public Text text;
    public string news = string.Empty;

    public static bool newsEnabled = true;

    private static StatusPanel instance;
    private Color normalColor;
    /// <summary>
    /// Any positive value is the Time.time at which the message expires.
    /// </summary>
    private float hideTime = -1.0f; // -1: idle, 0: until replaced

    private void Awake()
    {
        // Each Awake replaces the static instance, so the last panel to wake receives every
        // message.
        instance = this;
        normalColor = text.color;
    }

    private void Update()
    {
        if (hideTime > 0 && Time.time >= hideTime)
        {
            hideTime = -1.0f;
        }
        // While idle, the text is reset every frame, so changes to news or newsEnabled appear at
        // once.
        if (hideTime < 0)
        {
            text.text = newsEnabled ? news : string.Empty;
            text.color = normalColor;
        }
    }

    // seconds: 0 until replaced, negative for the default time
    public static void ShowMessage(string message, StatusMessageType type = StatusMessageType.NORMAL, float seconds = -1.0f)
    {
        Debug.Log("Status: " + message);
        // With no panel, the message is only logged.
        if (!instance)
        {
            return;
        }
        instance.text.text = message;
        instance.text.color = type == StatusMessageType.ERROR ? Color.red : type == StatusMessageType.WARNING ? Color.yellow : instance.normalColor;
        // Called at Time.time 10 with 2 seconds, the message hides at 12. With a negative time, it
        // hides at 13.
        instance.hideTime = seconds == 0 ? 0 : Time.time + (seconds < 0 ? defaultTime : seconds);
    }

    public static void Toggle(bool on)
    {
        if (instance)
        {
            instance.gameObject.SetActive(on);
        }
    }
}
