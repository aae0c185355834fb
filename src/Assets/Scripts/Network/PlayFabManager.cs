/*
 * Declares an output string, a static instance reference and a title ID constant, with no methods.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public class PlayFabManager : MonoBehaviour {
    public string output;
    private static PlayFabManager _instance;
    private const string titleID = "YOUR_TITLE_ID";
}
