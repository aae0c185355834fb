/*
 * Checks the music and the sound pool of a solo game against its menus and options. The first test
 * samples the music clip over twelve frames of a started game, then quits to the main menu. The
 * second sets the Music and Audio sliders in the options and follows the voice-over of each phase
 * from acquire through deploy to combat.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class SoundTests : SoloGameTest
{
    /// <summary>
    /// The music plays on the SoundManager's own AudioSource, and every other source found under it
    /// belongs to the sound pool.
    /// </summary>
    static AudioSource Music { get { return Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>(); } }

    // The last sound or voice-over played: the pool's sources end at once, so one of them holds each in turn.
    static AudioSource LastSound
    {
        // Single throws unless exactly one pool source other than the music holds a clip.
        get { return Object.FindObjectOfType<SoundManager>().GetComponentsInChildren<AudioSource>().Single(s => s != Music && s.clip); }
    }

    [Fact]
    public void AGameShufflesTheBattleTracksAndTheMenusPlayTheFirstTrack()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.MED_BAY);
        // Each clip ends at once here, so every fixed update takes the next track from the shuffled bag.
        var tracks = new List<string>();
        for (int i = 0; i < 12; i++)
        {
            EngineHost.Frame();
            tracks.Add(Music.clip.name);
        }
        Assert.Equal(new[] { "BattleTheme1", "BattleTheme2" }, tracks.Distinct().OrderBy(t => t).ToArray());
        // No track may play three frames running: with 12 samples the checked windows start at 0
        // through 9.
        Assert.DoesNotContain(Enumerable.Range(0, tracks.Count - 2), i => tracks[i] == tracks[i + 1] && tracks[i] == tracks[i + 2]);
        foreach (string name in new[] { "Menu", "QUIT GAME", "CONFIRM", "YES" }) Press(name);
        Assert.Equal("MainMenu", ActiveMenu);
        Assert.Equal("MenuTheme", Music.clip.name);
        NoErrors();
    }

    [Fact]
    public void TheOptionsVolumesReachTheMusicAndEachPhasesVoiceOver()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.MED_BAY);
        Assert.Equal(("acquireAudio", 0.8f), (LastSound.clip.name, LastSound.volume));
        Press("Menu");
        At("Music").GetComponent<Slider>().value = 0.2f;
        At("Audio").GetComponent<Slider>().value = 0.3f;
        Press("Back");
        Assert.Equal(0.2f, Music.volume);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Assert.Equal(("deployAudio", 0.3f), (LastSound.clip.name, LastSound.volume));
        Drag(Hand(Divisions[0], CardType.TROOP).First(), Divisions[0].lane.nortecSlots[0]);
        Done();
        Assert.True(EngineHost.RunUntil(() => Game.currentPhase == GamePhase.COMBAT, 10f));
        Assert.Equal("combatAudio", LastSound.clip.name);
        Assert.Equal(0.2f, Music.volume);
        NoErrors();
    }
}
