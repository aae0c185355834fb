/*
 * Runs the main menu. Shortly after start, if XenoShyftApp holds a saved solo game, it offers to
 * resume it; confirming loads the game and creates a room for it. Tutorial creates a tutorial room
 * instead of opening a menu, and other entries go to the base menu with the start mode reset to
 * normal. Back asks before quitting the application, and the store button stays disabled until
 * ExpansionManager reports it is initialized.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : Menu
{
	public UnityEngine.UI.Button storeButton;
	private DialogBox exitBox;
	
	/// <summary>
	/// Waits half a second, plus another half second if still connecting and another if the network
	/// is not ready, before asking about the save.
	/// </summary>
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.5f);
		if(XenoShyftApp.instance.state != null)
		{
			//Wait till we're connected
			if(NetworkManager.connecting)
			{
				yield return new WaitForSeconds(0.5f);
			}
			if(!NetworkManager.ready)
			{
				yield return new WaitForSeconds(0.5f);
			}
			DialogBox.ShowDialog(new string[]{"CANCEL", "CONFIRM"}, "WARNING",
			                     this.HandleClick, Color.yellow, "There's a saved solo game. Do you wish to continue it?");
		}
		yield break;
	}
	
	//####################################################################
	
	private void HandleClick(DialogBox dialogBox, UnityEngine.UI.Button buttonClicked)
	{
		dialogBox.Dismiss();
		
		// Index 1 is CONFIRM in the button array passed to ShowDialog.
		if(dialogBox.buttons.IndexOf(buttonClicked) == 1)
		{
			Debug.Log("Loading save game");
			// autoDisable is cleared here and restored in OnJoinedRoom, which deactivates this
			// menu itself once the created room is joined.
			autoDisable = false;
			nextMenu = string.Empty;
			Game.LoadGame(XenoShyftApp.instance.state);
			MenuController.CreateLoadGameRoom();
		}
		else
		{
			Game.gameStartMode = GameStartMode.NORMAL;
		}
	}
	
	protected override void ShowMenu(string nextMenu)
	{
		if(nextMenu == "Tutorial")
		{
			autoDisable = false;
			this.nextMenu = string.Empty;
			MenuController.CreateTutorialRoom();
		}
		else
		{
			base.ShowMenu(nextMenu);
			Game.gameStartMode = GameStartMode.NORMAL;
		}
	}
	
	private void OnCreatedRoom()
	{
		Debug.Log("Initializing Tutorial");
	}
	
	private void OnJoinedRoom()
	{
		Debug.Log("MainMenu::OnJoinedRoom");
		gameObject.SetActive(false);
		autoDisable = true;
	}
	
	void FixedUpdate()
	{
		storeButton.interactable = ExpansionManager.Initialized;
	}

	protected override void OnBackButton()
	{
		// exitBox prevents a second quit dialog while one is open; the dialog callback clears it.
		if(exitBox)
		{
			return;
		}
		exitBox = DialogBox.ShowDialog(new string[]{"CANCEL", "CONFIRM"}, "WARNING",
		                               delegate(DialogBox d, UnityEngine.UI.Button b) {
			d.Dismiss();
			if(d.buttons.IndexOf(b) == 1)
			{
		    	Application.Quit();
			}
			exitBox = null;
		}, Color.yellow, "Are you sure you want to quit?");
	}
}
