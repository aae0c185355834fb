using UnityEngine;
using Parse;

public class PushManager : MonoBehaviour 
{
	// All other PushManagers which must share the one instance of PushManager
	private static PushManager instance;

	void Awake()
	{
		if(instance != null)
		{
			GameObject.Destroy(this.gameObject);
			return;
		}

		Debug.Log ("PushManager - Platform: " + Application.platform);
		
		if(Application.platform != RuntimePlatform.Android &&
		   Application.platform != RuntimePlatform.IPhonePlayer)
		{
			GameObject.Destroy(this.gameObject);
			return;
		}
		instance = this;

		DontDestroyOnLoad(this.gameObject);
	}

	void Start () 
	{
		RequestPushRegistration();

		// This event is fired every time a Push message is received.
		Parse.ParsePush.ParsePushNotificationReceived += (sender, args) =>
		{
			// Handle the push locally depending on user and state
			#if !UNITY_EDITOR
			AndroidJavaClass jc = new AndroidJavaClass("com.parse.ParseUnityHelper");
			AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");			
			AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			jc.CallStatic("handleParsePushNotificationReceived", activity, args.StringPayload);
			// `args.StringPayload` is the entire JSON payload of the received notification, rather than the part associated
			// with the "alert" key.
			#endif
		};    
	}

	public static void RequestPushRegistration()
	{
		if(Application.platform == RuntimePlatform.OSXEditor || 
		   Application.platform == RuntimePlatform.WindowsEditor)
			return;
	}
}
