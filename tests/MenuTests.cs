/*
 * Xunit tests that drive the app through the helpers it inherits from EngineTest: start it, tap
 * buttons by their labels, press keys, type into named inputs and let game time pass, then check
 * which menu is active, what dialogs show, which options and callsign are kept, and how long a
 * status message stays. Each test begins with StartApp, and several end with NoErrors. Restart
 * keeps what the app stored, so a test can make a change, restart and then read the change back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests : EngineTest
{
    [Fact]
    public void TheAppStartsAtTheMainMenuWithItsVersion()
    {
        StartApp();
        // The version label is expected to read "V" followed by NetworkManager.Version.
        Assert.Equal("V" + NetworkManager.Version, MenuController.instance.versionLabel.text);
        Assert.True(ExpansionManager.Initialized);
        Assert.True(NetworkManager.ready);
        // Starting the app is expected to send the analytics event keyed "XenoAppStart".
        Assert.Contains(UnityEngine.Analytics.Analytics.SentEvents, e => e.Key == "XenoAppStart");
        Assert.Contains("Status: Connection established!", log);
        NoErrors();
    }

    [Fact]
    public void EachMenuIsReachedByItsButtonAndLeftByBackOrEscape()
    {
        StartApp();
        // Each pair is a button label and the ActiveMenu name it should open; Escape brings each
        // of these menus back to MainMenu.
        foreach (var (button, menu) in new[] { ("OPTIONS", "Options"), ("EXTRAS", "Extras"), ("PLAY", "NewGame"), ("STORE", "Xenostore"), ("CARD LIBRARY", "CardLibrary") })
        {
            Tap(button);
            Assert.Equal(menu, ActiveMenu);
            Key(KeyCode.Escape);
            Assert.Equal("MainMenu", ActiveMenu);
        }
        // Credits sits one level under Extras, so one BACK returns to Extras and a second BACK
        // returns to the main menu before PLAY.
        Tap("EXTRAS");
        Tap("Credits");
        Assert.Equal("Credits", ActiveMenu);
        Tap("BACK");
        Assert.Equal("Extras", ActiveMenu);
        Tap("BACK");
        Tap("PLAY");
        Tap("JOIN GAME");
        // No callsign is set yet, so JOIN GAME first asks for a name, and the JoinGame menu opens
        // only after OK.
        TypeInto("NameInput", "Ranger");
        Tap("OK");
        Assert.Equal("JoinGame", ActiveMenu);
        Tap("BACK");
        Assert.Equal("NewGame", ActiveMenu);
        NoErrors();
    }

    [Fact]
    public void QuittingAsksForConfirmation()
    {
        StartApp();
        // Escape on the main menu opens a quit confirmation instead of quitting.
        Key(KeyCode.Escape);
        Assert.Equal("Are you sure you want to quit?", Dialog<DialogBox>().text.text);
        Tap("CANCEL");
        Assert.False(EngineHost.QuitRequested);
        // CANCEL closes the dialog without quitting and leaves the main menu in place.
        Assert.Null(Dialog<DialogBox>());
        Assert.Equal("MainMenu", ActiveMenu);
        Key(KeyCode.Escape);
        Tap("CONFIRM");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void OptionsAreKeptAcrossARestart()
    {
        StartApp();
        Tap("OPTIONS");
        // The music slider starts at 0.5.
        Assert.Equal(0.5f, Find("Music").GetComponent<Slider>().value);
        // The test expects all four toggles to be on after the restart, so a single tap on each
        // must turn it on from its default.
        foreach (string toggle in new[] { "AutoSkipCombat", "DisableAnimation", "LowQuality", "StaticCamera" }) Tap(toggle, 0.2f);
        Find("Music").GetComponent<Slider>().value = 0.2f;
        Find("Audio").GetComponent<Slider>().value = 0.3f;
        Tap("BACK");

        Restart();
        StartApp();
        Tap("OPTIONS");
        foreach (string toggle in new[] { "AutoSkipCombat", "DisableAnimation", "LowQuality", "StaticCamera" })
            Assert.True(Find(toggle).GetComponent<Toggle>().isOn, toggle);
        Assert.Equal(0.2f, Find("Music").GetComponent<Slider>().value);
        // The Audio slider is read back through SoundManager.AudioVolume rather than through the
        // slider.
        Assert.Equal(0.3f, SoundManager.AudioVolume);
        // With LowQuality on, the quality level is expected to be 2 after the restart.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        NoErrors();
    }

    [Fact]
    public void TheCallsignRefusesBlankAndImproperNamesAndKeepsAGoodOne()
    {
        StartApp();
        Tap("OPTIONS");
        Tap("CHANGE");
        var dialog = Dialog<NameSelectionDialog>();
        TypeInto("NameInput", "");
        Tap("OK");
        Assert.Equal("YOUR CALLSIGN CANNOT BE BLANK", dialog.subTitle.text);
        TypeInto("NameInput", "Bastard");
        Tap("OK");
        Assert.Equal("THAT WORD IS IMPROPER, TRY AGAIN.", dialog.subTitle.text);
        // The first OK strips the "!" and leaves the dialog open with the cleaned name, so a
        // second OK is needed to accept it.
        TypeInto("NameInput", "Lolly Pop!");
        Tap("OK");
        Assert.Equal("Lolly Pop", dialog.nameInput.text);
        Tap("OK");
        // A destroyed Unity object compares as false, so this checks that the dialog has closed.
        Assert.False(dialog);
        Assert.Equal("Lolly Pop", Find("Callsign").GetComponent<Text>().text);

        Restart();
        // The callsign survives a restart.
        Assert.Equal("Lolly Pop", Player.LocalPlayerName);
    }

    [Fact]
    public void TheStatusPanelShowsEachMessageForItsTime()
    {
        StartApp();
        Text status = Object.FindObjectOfType<StatusPanel>().text;
        // A WARNING message is shown in yellow and is given one second.
        StatusPanel.ShowMessage("Briefly", StatusMessageType.WARNING, 1f);
        Run(0.5f);
        Assert.Equal("Briefly", status.text);
        Assert.Equal(Color.yellow, status.color);
        Run(1f);
        // At 1.5 seconds the one-second message has passed, so the text is empty.
        Assert.Equal("", status.text);
        // A duration of 0 keeps the message up until another message replaces it, so it is still
        // shown after 10 seconds.
        StatusPanel.ShowMessage("Until replaced", StatusMessageType.NORMAL, 0f);
        Run(10f);
        Assert.Equal("Until replaced", status.text);
    }
}
