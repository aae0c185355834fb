/*
 * App-level singleton that owns the saved Game.GameState, a queue of actions delayed by
 * FixedUpdate steps, and quality settings. Awake hides the menu, loads the save, picks a quality
 * level, tries the intro movie and then shows the menu. Start initializes expansions, instantiates
 * the PushManager from Resources and sends an analytics event with the option values. StartGame
 * hides the active menu, shows the Loading menu and loads a level additively, and the state is
 * re-read from disk whenever the app resumes from pause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class XenoShyftApp : MonoBehaviour
{
    private const string saveFile = "/save";
    /// <summary>
    /// Resolves to the persistent data folder plus "/save".
    /// </summary>
    public string SaveFilePath { get { return Application.persistentDataPath + saveFile; } }

    public MenuController menuController;
    public static XenoShyftApp instance;

    public Game.GameState state;

    public void LoadSaveFile() {
        try {
            // The `as` cast yields null if the file holds another type; any exception is logged
            // and leaves state unchanged.
            state = EasySerializer.DeserializeObjectFromFile(SaveFilePath) as Game.GameState;
        }
        catch(Exception e) {
            Debug.LogException(e);
        }
    }

    public void SaveGame(Game.GameState state) {
        // Writes only in solo play; otherwise returns without touching the file.
        if(!Game.soloPlay) {
            return;
        }

        Debug.Log("SAVING game state");
        EasySerializer.SerializeObjectToFile(state, SaveFilePath);
    }

    [ContextMenu("Delete save file")]
    public void DeleteSaveFile() {
        if (File.Exists(SaveFilePath)) {
            File.Delete(SaveFilePath);
        }
    }

    [ContextMenu("Save state to file")]
    private void SaveCurrentState() {
        if(state != null) {
            SaveGame(state);
        }
    }

    /// <summary>
    /// Only resuming does anything: state is reloaded from the file, and pausing writes nothing.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if(pauseStatus) {
        }
        else {
            LoadSaveFile();
        }
    }

    class DelayedAction
    {
        public Action action;
        public int frames;
        public DelayedAction(Action action, int frames)
        {
            this.action = action;
            this.frames = frames;
        }
    }

    List<DelayedAction> delayedActions = new List<DelayedAction>();

    /// <summary>
    /// frames is the number of extra FixedUpdate steps to wait; 0 runs the action on the next step,
    /// and a null action is ignored.
    /// </summary>
    public void QueueDelayedAction(Action action, int frames = 0)
    {
        if (action != null)
        {
            DelayedAction da = new DelayedAction(action, frames);
            delayedActions.Add(da);
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < delayedActions.Count; i++)
        {
            DelayedAction da = delayedActions[i];
            // The post-decrement compares before counting down: frames 2 is checked as 2, 1, then
            // 0, so the action runs on the third step.
            if (da.frames-- <= 0)
            {
                // An action queued from inside another action is appended and visited in the same
                // pass, so with frames 0 it runs in the same step.
                da.action();
                delayedActions.RemoveAt(i);
                i--; // fixes active index
            }
        }
    }

    void Awake()
    {
        instance = this;
        // The menu stays inactive while the save, quality and intro movie are handled, and is
        // enabled afterwards.
        menuController.gameObject.SetActive(false);

        LoadSaveFile();

        // Runs after the save is loaded, so a stored quality choice is already in Options.
        QualityAdjustment();

        // A movie that cannot be played is only logged; startup continues.
        if (!Handheld.PlayFullScreenMovie("XenoAppIntroRecoded.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit))
        {
            Debug.Log("*** Couldn't play intro movie!");
        }

        menuController.gameObject.SetActive(true);
    }

    void Start() {

        ExpansionManager.Initialize();

        PushManager push = Resources.Load<PushManager>("PushManager");
        Instantiate(push);

        Dictionary<string, object> optionsState = new Dictionary<string, object>();
        optionsState.Add("staticCameraMode",Options.staticCameraMode);
        optionsState.Add("autoSkipCombat",Options.autoSkipCombat);
        optionsState.Add("disableAnimation",Options.disableAnimation);
        optionsState.Add("lowQuality",Options.lowQuality);
		optionsState.Add ("platform", Application.platform.ToString ());

        Analytics.CustomEvent("XenoAppStart",optionsState);
    }

    public static IEnumerator StartGame(string levelName = "Game")
    {
        MenuController.HideActiveMenu();
        // Runs on the singleton, so an XenoShyftApp instance must exist before StartGame is used.
        yield return instance.StartCoroutine(instance.LoadGameLevel(levelName));
    }

    IEnumerator LoadGameLevel(string levelName)
    {
        yield return StartCoroutine(MenuController.instance.DoShowMenu("Loading"));

        // Keeps the Loading menu up for a second before the scene load starts.
        yield return new WaitForSeconds(1f);

        // Additive loading keeps the current scene, and this object, loaded.
        AsyncOperation async = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);

        while (!async.isDone)
            yield return null;

        Debug.Log("GameLevel loaded");

        yield return null;
    }

    public void SetLowQuality(bool lowQuality, bool applyExpensiveChanges = true)
    {
        if (lowQuality)
        {
            // Quality index 2 is used for low and 3 otherwise, from the project's quality list;
            // the choice is saved in Options.
            QualitySettings.SetQualityLevel(2, applyExpensiveChanges);
        }
        else
        {
            QualitySettings.SetQualityLevel(3, applyExpensiveChanges);
        }

        Options.lowQuality.Value = lowQuality;
        Options.Save();
    }

    void QualityAdjustment()
    {
        // Hardware detection runs only while no lowQuality choice is stored.
        if (Options.lowQuality.HasValue) 
        {
            return;
        }

        int sram = SystemInfo.systemMemorySize;
        Debug.Log("sram: " + sram);

        int vram = SystemInfo.graphicsMemorySize;
        Debug.Log("vram: " + vram);

        // SystemInfo reports megabytes: e.g. 900 MB of RAM switches to low quality, while 2048 MB
        // with 512 MB of VRAM leaves the current level and stores nothing.
        if (sram < 1000 || vram < 256)
        {
            SetLowQuality(true);
        }
    }
}
