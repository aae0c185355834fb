/*
 * Holds the menu screens and one static active menu, through which screens navigate by name.
 * HideActiveMenu clears the active reference and starts that menu's exit; the exiting menu later
 * calls ShowMenu, whose coroutine finds the target by GameObject name, activates it and plays its
 * entrance. Around this, the shared logo images and exit button are played in or out with named
 * Animation clips, and mainElementsHidden ensures each set plays only on a change. Dismiss tears
 * the menu scene down and enables the in-game canvas. The Create*Room methods start one-player
 * offline Photon rooms, continued by the OnCreatedRoom and OnJoinedRoom callbacks for tutorial and
 * loaded games.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using ExtensionMethods;

public class MenuController : MonoBehaviour 
{
    public Menu[] menus;
	public Image logo;
	public Image logoBlur;
	public Image dordatorLogo;
    public Image background;
	public Image exitButton;

    public Camera menuCam;

    public Text versionLabel;

    /// <summary>
    /// Set in Awake; the static ShowMenu and Dismiss reach coroutines and fields through it, so
    /// they need this component to have woken first.
    /// </summary>
    public static MenuController instance;
    private static Menu activeMenu;
    private bool mainElementsHidden = false;

    private void Awake()
    {
        instance = this;
        versionLabel.text = "V" + NetworkManager.Version;
    }

    private void OnEnable()
    {
        foreach (Menu m in menus)
        {
            m.gameObject.SetActive(false);
        }
        // Only the first entry is switched on directly; the menu named MainMenu is then activated
        // through DoShowMenu.
        menus[0].gameObject.SetActive(true);
        ShowMenu("MainMenu");
        logo.gameObject.SetActive(true);
        logoBlur.gameObject.SetActive(true);
        dordatorLogo.gameObject.SetActive(true);
        exitButton.gameObject.SetActive(false);
    }

    public static void HideActiveMenu()
    {
        Menu m = activeMenu;
        // Cleared before AnimateExit starts, so a second call during the exit finds null and does
        // nothing.
        activeMenu = null;
        if (m)
        {
            m.AnimateExit();
        }
    }

    public static void Dismiss()
    {
        HideActiveMenu();
        Debug.Log("MenuController being dismissed");
        instance.RemoveMainElements();
        StatusPanel.Toggle(false);
        instance.StartCoroutine(instance.AnimateDismiss());
    }

    IEnumerator AnimateDismiss()
    {
        instance.background.CrossFadeAlpha(0.0f, 0.5f, true);
        // Waits out the 0.5 s background cross-fade before switching to the in-game canvas and
        // destroying this controller and its camera.
        yield return new WaitForSeconds(0.5f);
        GameController.instance.inGameUI.canvas.enabled = true;
        Destroy(gameObject);
        Destroy(menuCam.gameObject);
    }

    public static void ShowMenu(string name)
    {
        // Null or empty names are ignored, which is how a menu exits without opening another.
        if (name != null && name != string.Empty)
        {
            Debug.Log("Showing menu: " + name);
            instance.StartCoroutine(instance.DoShowMenu(name));
        }
    }

    public IEnumerator DoShowMenu(string name)
    {
        if (name == string.Empty)
        {
            yield break;
        }

        //check that the menu is a valid one
        foreach (Menu menu in instance.menus)
        {
            // Matches on the GameObject name; asking for the menu that is already active returns
            // without replaying its entrance.
            if (menu.name == name)
            {
                //don't show the current menu
                if (activeMenu == menu)
                {
                    yield break;
                }

                activeMenu = menu;
                break;
            }
        }

        Analytics.CustomEvent("ShowMenu", new Dictionary<string, object>() { { "menu", name } });

        StatusPanel.Toggle(!activeMenu.hidesStatusPanel);

        if (activeMenu.hidesMainElements)
        {
            // If the main elements were visible, their exit clips start now and the entrance waits
            // for the logo clip in WaitAndShowNextMenu; if they were already hidden, the menu is
            // shown at once below.
            if (instance.RemoveMainElements())
            {
                yield return instance.StartCoroutine(instance.WaitAndShowNextMenu());
                yield break;
            }
        } else {
            instance.AddMainElements();
        }

        activeMenu.gameObject.SetActive(true);
        yield return StartCoroutine(activeMenu.AnimateEntrance());
    }

    private IEnumerator WaitAndShowNextMenu()
    {
        //wait 1 frame so the logoanimation gets the proper time
        yield return null;
        // Only the logo's clip is polled; the other elements' exit clips run alongside it.
        while (logo.GetComponent<Animation>().isPlaying)
        {
            yield return null;
        }
        activeMenu.gameObject.SetActive(true);
        yield return StartCoroutine(activeMenu.AnimateEntrance());
    }

    private bool RemoveMainElements()
    {
        // The return value tells DoShowMenu whether exit clips were started and must be waited
        // for.
        if (mainElementsHidden) {
            return false;
        }

        mainElementsHidden = true;
        logo.GetComponent<Animation>().Play("LogoExit");
        logoBlur.GetComponent<Animation>().Play("LogoBlurExit");
        dordatorLogo.GetComponent<Animation>().Play("DORDATORLogoExit");
        exitButton.GetComponent<Animation>().Play("ExitButtonExit");
        return true;
    }

    private bool AddMainElements()
    {
        // On the Loading menu the exit button plays out even while the other elements stay
        // visible, and below it is not brought back in.
        if (!mainElementsHidden && activeMenu.name == "Loading") {
            exitButton.GetComponent<Animation>().Play("ExitButtonExit");
        }

        if (!mainElementsHidden)
        {
            return false;
        }

        mainElementsHidden = false;
        logo.GetComponent<Animation>().Play("LogoEnter");
        logoBlur.GetComponent<Animation>().Play("LogoBlurEnter");
        dordatorLogo.GetComponent<Animation>().Play("DORDATORLogoEnter");
        if (activeMenu.name != "Loading") {
            exitButton.GetComponent<Animation>().Play("ExitButtonEnter");
        }
        return true;
    }

	public void OnDORDATORClicked()
	{
		Application.OpenURL ("http://www.publisher.example");
	}

	public void OnExitClicked()
	{
        DialogBox.ShowDialog(new string[] { "CANCEL", "OK" }, "CONFIRM", delegate(DialogBox d, Button b)
		{
			d.Dismiss();
            // Index 1 is OK, the second label passed in the array.
            if (d.buttons.IndexOf(b) == 1)
			{
				Debug.Log("Application Quitting");
				Application.Quit();
			}
		},
        Color.red, "Are you sure you want to quit?"); 
	}

    private void OnCreatedRoom()
    {
        Debug.Log("OnCreatedRoom for " + Game.gameStartMode);
        // Only LOAD and TUTORIAL are handled here; NORMAL rooms are handled by NewGameMenu's own
        // callback.
        switch (Game.gameStartMode)
        {
            case GameStartMode.LOAD:
                Game.Initialize();
                break;
            case GameStartMode.TUTORIAL:
                TutorialGame.Initialize();
                break;
        }
    }

    private void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom for " + Game.gameStartMode);
        switch (Game.gameStartMode)
        {
            case GameStartMode.LOAD:
                // Each saved division is claimed by the local player before the game starts.
                foreach (Division.DivisionState d in Game.stateToLoad.divisions)
                {
                    Game.SelectDivision(d.id, PhotonNetwork.player);
                }
                Game.StartGame();
                break;
            case GameStartMode.TUTORIAL:
                Game.SelectDivision(CardID.MED_BAY, PhotonNetwork.player);
                Game.StartGame();
                break;
        }
    }

    /// <summary>
    /// Uses offline mode with a one-player room; the suffix built from realtimeSinceStartup makes
    /// room names differ between calls.
    /// </summary>
    public static void CreateTutorialRoom()
    {
        Game.gameStartMode = GameStartMode.TUTORIAL;
        NetworkManager.OfflineMode = true;
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.isVisible = true;
        options.maxPlayers = 1;
        string roomName = "Tutorial for ";
        roomName += Player.LocalPlayerName;
        roomName += "---" + Time.realtimeSinceStartup.ToString().Md5Sum();
        PhotonNetwork.CreateRoom(roomName, options, null);
        StatusPanel.ShowMessage("Initializing...", StatusMessageType.NORMAL, 0f);
    }

    public static void CreateSoloPlayRoom()
    {
        Game.soloPlay = true;
        NetworkManager.OfflineMode = true;
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.isVisible = true;
        options.maxPlayers = 1;
        string roomName = "Solo Game for ";
        roomName += Player.LocalPlayerName;
        roomName += "---" + Time.realtimeSinceStartup.ToString().Md5Sum();
        PhotonNetwork.CreateRoom(roomName, options, null);
        StatusPanel.ShowMessage("Initializing...", StatusMessageType.NORMAL, 0f);
    }

    public static void CreateLoadGameRoom()
    {
        // Same room setup as CreateSoloPlayRoom; NewGameMenu calls it right after Game.LoadGame
        // with the saved state.
        Game.soloPlay = true;
        NetworkManager.OfflineMode = true;
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.isVisible = true;
        options.maxPlayers = 1;
        string roomName = "Solo Game for ";
        roomName += Player.LocalPlayerName;
        roomName += "---" + Time.realtimeSinceStartup.ToString().Md5Sum();
        PhotonNetwork.CreateRoom(roomName, options, null);
        StatusPanel.ShowMessage("Initializing...", StatusMessageType.NORMAL, 0f);
    }
}
