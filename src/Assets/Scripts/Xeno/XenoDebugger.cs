/*
 * Debug bootstrap that survives scene loads and loads the Xeno scene on start. On every physics
 * step it forces DEBUG_MODE on Game and GameController and raises Game.wave and Game.round to at
 * least the configured debug values, keeping them consistent at three rounds per wave. Values are
 * only raised, never lowered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class XenoDebugger : MonoBehaviour
{
    public static XenoDebugger instance;

    public int debugWave = 1;
    public int debugRound = 1;

    public List<CardID> debugItemCards = new List<CardID>();
    public List<CardID> debugEnemyCards = new List<CardID>();
    public List<CardID> debugTrashedCards = new List<CardID>();

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        
    }

    void OnEnable() {
        Debug.Log("XenoDEbugger enabled");
    }

    void Start() {

        SceneManager.LoadScene("Xeno");
    }

    void FixedUpdate() {
        if(Game.instance) {
            Game.instance.DEBUG_MODE = true;
        }
        if(GameController.instance) {
            GameController.instance.DEBUG_MODE = true;
        }
        if(Game.instance) {

            if(Game.wave < debugWave) {
                Game.wave = debugWave;
            }

            // The first round of debugWave is (wave-1)*3+1, e.g. wave 2 gives round 4.
            if(Game.round < ((debugWave-1)*3+1)) {
                Game.round = ((debugWave-1)*3+1);
            }

            if (Game.round < debugRound) {
                Game.round = debugRound;
            }

            // The wave is raised to ceil(round/3), e.g. debugRound 7 gives wave 3.
            if(Game.wave < Mathf.CeilToInt((float)Game.round/3)) {
                Game.wave = Mathf.CeilToInt((float)Game.round/3);
            }
        }
    }
}
