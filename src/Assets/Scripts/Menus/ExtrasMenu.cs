/*
 * Handles the extras buttons. Feedback logs and opens a mail link whose subject carries
 * NetworkManager.Version, Rulebook opens rulebookURL, Achievements opens the platform achievements
 * UI, and any other name falls through to the base Menu.
 */
using UnityEngine;

public class ExtrasMenu : Menu
{
	public UnityEngine.UI.Button btAchievements;
	public string rulebookURL = "http://rules.example/xenoshyftrules";

	protected override void Awake()
	{
		base.Awake();
	}
	
	//####################################################################

	public override void OnButtonClick( string buttonName)
	{
		if(buttonName == "Feedback")
		{
			string url = string.Format("mailto:feedback{0}studio.example?subject=Xenoshyft%20version%20{1}%20feedback",
			                           "%40", NetworkManager.Version);
			Debug.Log(url);
			Application.OpenURL(url);
		}
		else if(buttonName == "Rulebook")
		{
			Application.OpenURL(rulebookURL);
		}
		else if(buttonName == "Achievements")
		{
			Social.ShowAchievementsUI();
		}
		else
		{
			base.OnButtonClick(buttonName);
		}
	}
}
