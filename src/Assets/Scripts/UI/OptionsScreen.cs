/*
 * A settings panel. On each enable it copies the current volumes, options and callsign into its
 * controls. Each control change is written straight back to SoundManager or Options, and Options
 * is saved when the panel is disabled, when the app pauses and when it quits. The callsign button
 * works only outside a game, the quit button appears only inside one, and the static camera toggle
 * is locked in the tutorial. Named buttons go through OnButtonClick, which opens the callsign
 * dialog for "Change" and passes every name to OptionsHandler.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class OptionsScreen : MonoBehaviour {

    public delegate void OptionsClosedHandler(OptionsScreen optionsScreen, string buttonName);
    public event OptionsClosedHandler OptionsHandler;

    public Slider audioSlider;
	public Slider musicSlider;
    public Slider zoomSensitivitySlider;
	public Text callsignLabel;
    public Toggle skipToggle;
    public Toggle disableAnimToggle;
    public Toggle lowQualityToggle;
    public Toggle staticCameraModeToggle;
    public Toggle hoverZoomToggle;

    public Button btCAllSign;
    public Button btQuit;

    void Awake()
    {
        // The hover zoom toggle and the whole zoom sensitivity row are hidden, though OnEnable
        // still loads their values.
        hoverZoomToggle.gameObject.SetActive(false);
        zoomSensitivitySlider.transform.parent.gameObject.SetActive(false);

        btCAllSign.interactable = !Game.instance; // Only mess with the callsign if we aren't in a game
    }

    void OnEnable()
    {
		audioSlider.value = SoundManager.AudioVolume;
		musicSlider.value = SoundManager.MusicVolume;
        skipToggle.isOn = Options.autoSkipCombat;
        disableAnimToggle.isOn = Options.disableAnimation;
        lowQualityToggle.isOn = Options.lowQuality;
        hoverZoomToggle.isOn = Options.hoverZoomMode;
        staticCameraModeToggle.isOn = Options.staticCameraMode;

        if (!Game.instance) // Not in a game
        {
            staticCameraModeToggle.interactable = true;
        }
        else
        {
            if(Game.instance is TutorialGame)
            {
                staticCameraModeToggle.interactable = false;
            }
            else
            {
                staticCameraModeToggle.interactable = true;
            }
        }

        // An empty callsign is shown as NONE.
        callsignLabel.text = Player.LocalPlayerName == string.Empty ? "NONE" : Player.LocalPlayerName;
        zoomSensitivitySlider.value = Options.zoomSensitivity;

        btQuit.gameObject.SetActive(Game.instance != null);
    }
    
    void OnDisable()
    {
        Debug.Log("OptionsScreen being disabled, saving");
        Options.Save();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Options.Save();
        }
    }

    void OnApplicationQuit()
    {
        Options.Save();
    }

	public void MusicVolume(float vol)
	{
		SoundManager.MusicVolume = vol;
	}

	public void AudioVolume(float vol)
	{
		SoundManager.AudioVolume = vol;
	}

	public void ZoomSensitivity(float vol)
	{
		Options.zoomSensitivity.Value = vol;
	}

    public void SkipToggleChanged(bool val)
    {
        Options.autoSkipCombat.Value = val;
    }

    public void DisableAnimToggleChanged(bool val)
    {
        Options.disableAnimation.Value = val;
    }

    public void LowQualityToggleChanged(bool val)
    {
        // Only a change made inside a game brings up the restart warning. For example, in a game
        // with low quality off, turning it on shows the warning. SetLowQuality runs either way and
        // is told whether no game is running.
        bool restartNeeded = Game.instance && val != Options.lowQuality; // If we're in a game, and the value changed
        if (restartNeeded)
            DialogBox.ShowDialog(new string[] { "OK" }, "WARNING", (DialogBox box, Button buttonClicked) => { box.Dismiss(); }, Color.yellow, "You will have to restart your game for some of the changes to be applied.");
        XenoShyftApp.instance.SetLowQuality(val, Game.instance == null);        
    }

    public void HoverZoomToggleChanged(bool val)
    {
        Options.hoverZoomMode.Value = val;
    }

    public void StaticCameraToggleChanged(bool val)
    {
        Options.staticCameraMode.Value = val;
    }

	public void OnButtonClick(string buttonName)
	{
		if(buttonName == "Change")
		{
			NameSelectionDialog callsignDialogPrefab = Resources.Load<NameSelectionDialog>("UI/NameSelectionDialog");
			NameSelectionDialog callsignDialog = Object.Instantiate(callsignDialogPrefab);
			// NameSelectionDialog stores Player.LocalPlayerName before passing a valid click on,
			// so this label reads the new name before the dialog is dismissed.
			callsignDialog.Click += (DialogBox dialogBox, Button buttonClicked) =>
			{
				callsignLabel.text = Player.LocalPlayerName == string.Empty ? "NONE" : Player.LocalPlayerName;
                callsignDialog.Dismiss();
			};
		}

		// Every button name, "Change" included, is also forwarded to the listener.
		if(OptionsHandler != null)
		{
			OptionsHandler(this, buttonName);
		}
	}
}
