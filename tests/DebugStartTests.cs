using System.Linq;
using UnityEngine;
using Xunit;

// Starts from the debug scene (Scenes/Debug.json, holding XenoDebugger) instead of OBBDownloader, as a developer does.
public abstract class DebugStartTest : SoloGameTest
{
    // Loads the debug scene, which starts the app, and starts a solo game of these divisions through the menus;
    // runs until the first ACQUIRE.
    protected void StartDebugSoloGame(params CardID[] divisions)
    {
        // The debug scene starts the app itself, so StartApp is not called first.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Debug");
        Assert.True(EngineHost.RunUntil(() => ActiveMenu == "MainMenu", 10f), "the main menu did not show");
        Run(1f);
        // Combat is set to skip itself before the game begins, and the difficulty is always EASY.
        foreach (string name in new[] { "OPTIONS", "AutoSkipCombat", "BACK", "PLAY", "SOLO PLAY", "EASY", "OK" }) Press(name);
        for (int i = 0; i < divisions.Length; i++)
        {
            // Slots are numbered from 1, and a division button carries its CardID with spaces for
            // underscores, e.g. MED_BAY as "MED BAY".
            Press("Slot" + (i + 1) + "/Division");
            Press(divisions[i].ToString().Replace('_', ' '));
            Press("SELECT");
        }
        Press("START GAME");
        RunUntilPhase(GamePhase.ACQUIRE);
    }
}

public class DebugStartTests : DebugStartTest
{
    [Fact]
    public void TheDebugSceneStartsTheAppAndItsCardsAndWaveReachASoloGame()
    {
        StartDebugSoloGame(CardID.MED_BAY);
        Division d = Divisions[0];
        // The debug start skips ahead to wave 2, round 4.
        Assert.Equal(2, Game.wave);
        Assert.Equal(4, Game.round);
        Assert.True(game.DEBUG_MODE);
        // Med Bay's Med Packs take an item deck, the debug items the others
        Assert.Equal(new[] { CardID.MED_PACK, CardID.HARPY_BIO_MECH_WINGS, CardID.TSP_LIFEGUARD_ARMOR, CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE },
            Game.itemDecks.Select(x => x.card_id).ToArray());
        Assert.Equal(new[] { CardID.TELEKINESIS, CardID.EX_MED_BOT }, d.deck.trash.Select(c => c.id).ToArray());
        // The end of this list is drawn first: Overseer, the last card, is the first one revealed
        // below.
        Assert.Equal(new[] { CardID.SMOKER, CardID.OVERSEER }, Game.hiveDecks[1].cards.Skip(Game.hiveDecks[1].cards.Count - 2).ToArray());

        // Taking a card from the market in debug mode costs no Xenosathem.
        int xenosathem = d.Xenosathem;
        Drag(Market(CardID.TSP_LIFEGUARD_ARMOR), d.hand);
        Assert.Contains(d.hand.cards, c => c.id == CardID.TSP_LIFEGUARD_ARMOR);
        Assert.Equal(xenosathem, d.Xenosathem);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Drag(Hand(d, CardType.TROOP).First(), d.lane.nortecSlots[0]);
        Done();
        // Waits up to 30 seconds of game time for the hive to reveal a card.
        Assert.True(EngineHost.RunUntil(() => d.lane.hiveLane.cards.Any(c => c.revealed), 30f));
        Assert.Equal(CardID.OVERSEER, d.lane.hiveLane.cards.First(c => c.revealed).id);
        NoErrors();
    }
}
