using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// The end of game dialog: its button leaves the game, its close button hides it to look at the board
public class VictoryDialog : DialogBox
{
    protected override void Awake()
    {
        base.Awake();
        onClosed += () => gameObject.SetActive(false);
    }

    public void SetVictory(bool victory)
    {
        title.text = victory ? "VICTORY" : "DEFEAT";
        title.color = victory ? new Color(0f, 1f, 0f) : Color.red;
        text.text = victory ? "The base held against the hive. Well done, soldier!" : "The base has fallen to the hive.";
        buttonText.text = "MAIN MENU";
    }

    protected override void DidClickButton(Button b)
    {
        base.DidClickButton(b);
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene(0);
    }
}
