/*
 * On Android, holds the app in this scene until the main expansion file path resolves, then
 * reloads this scene. On other platforms, or once the file is already present, it initializes
 * mobile achievements and loads the game scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class OBBDownloader : MonoBehaviour {
	
	private IEnumerator WaitForDownload()
	{
		Debug.Log ("Downloading OBB");
		GooglePlayDownloader.FetchOBB ();
		
		yield return null;
			
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		string localPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		
		// Polls every half second, since an empty path means the expansion file is not yet
		// available.
		while(string.IsNullOrEmpty(localPath))
		{
			yield return new WaitForSeconds(.5f);
				
			localPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		}
		
		Debug.Log ("Reloading scene");
		SceneManager.LoadScene ("OBBDownloader");
	}

	
	void Awake() {

		if(GooglePlayDownloader.RunningOnAndroid())
		{
			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			string localPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			
			if(string.IsNullOrEmpty(localPath))
			{
				StartCoroutine(WaitForDownload());
				return;
			}
		}
		
		AchievementManager.InitializeMobile ();
		SceneManager.LoadScene ("Xeno");
	}
}
