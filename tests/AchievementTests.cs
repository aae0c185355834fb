/*
 * Drives solo games and the achievement tester scene through menus, drags and presses, and checks
 * the progress held by Reported() for each achievement key. The two game tests step a play to one
 * short of the goal, check that nothing is reported yet, then take the last step and expect 100.
 * The tester test works the scene's GUI rows and checks that updating, resetting and showing
 * achievements agree with Reported() and the log.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class AchievementTests : DebugStartTest
{
    /// <summary>
    /// Finds the AchievementManager's entry by display name; First throws if no entry has that
    /// name, so the test fails with an exception rather than an assertion.
    /// </summary>
    static Achievement Kept(string name)
    {
        return Object.FindObjectOfType<AchievementManager>().achievements.First(a => a.name == name);
    }

    /// <summary>
    /// Drops the instant on the target's container, then presses the target's own view, as a player
    /// does after dropping it.
    /// </summary>
    void PlayInstant(Card instant, Card target)
    {
        Drag(instant, target.container);
        Press(target.view.gameObject);
    }

    [Fact]
    public void ThreeInstantsInARoundAwardAlwaysPreparedShownOnTheAchievementsScreen()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.MED_BAY);
        Division d = Divisions[0];
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        // Each pass finds the Med Pack deck again and moves its current top card, so three Med
        // Packs reach the hand whatever was drawn.
        for (int i = 0; i < 3; i++) Drag(Game.itemDecks.First(x => x.card_id == CardID.MED_PACK).TopCard, d.hand);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Card militia = Hand(d, CardType.TROOP).First();
        Drag(militia, d.lane.nortecSlots[0]);
        var packs = Hand(d, CardType.ITEM).Where(c => c.id == CardID.MED_PACK).ToList();
        PlayInstant(packs[0], militia);
        PlayInstant(packs[1], militia);
        // After two packs the key is absent, not partial: the achievement only appears once the
        // third is played.
        Assert.False(Reported().ContainsKey("ACH_ALWAYS_PREPARED"));
        PlayInstant(packs[2], militia);
        Assert.Equal(100, Reported()["ACH_ALWAYS_PREPARED"]);
        Assert.True(Kept("Always Prepared").Completed);

        foreach (string name in new[] { "Menu", "QUIT GAME", "CONFIRM", "YES" }) Press(name);
        Assert.Equal("MainMenu", ActiveMenu);
        Press("EXTRAS");
        Press("ACHIEVEMENTS");
        // The achievements screen logs one indented line per achievement; the exact text must
        // match.
        Assert.Contains("  ACH_ALWAYS_PREPARED: 100% (unlocked)", log);
        NoErrors();
    }

    [Fact]
    public void ThreeItemsOnATroopAwardFullyDeckedAndAHeroDeployedNortecElite()
    {
        StartDebugSoloGame(CardID.MED_BAY);
        Division d = Divisions[0];
        foreach (CardID id in new[] { CardID.MILITIA, CardID.TSP_LIFEGUARD_ARMOR, CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, CardID.HARPY_BIO_MECH_WINGS })
            Drag(Market(id), d.hand);
        // Recover: the hero comes back from the discard pile
        Press("ActiveDivision");
        // The hero starts in the discard pile after the debug start, so it is taken from trash
        // before the ability's presses.
        Press("Ability4");
        Card hero = d.deck.trash.First(c => c.id == CardID.EX_MED_BOT);
        Press(hero.view.gameObject);
        Press(hero.view.gameObject);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Card troop = Hand(d, CardType.TROOP).First(c => c.id == CardID.MILITIA);
        Drag(troop, d.lane.nortecSlots[0]);
        Drag(Hand(d, CardType.ITEM).First(c => c.id == CardID.TSP_LIFEGUARD_ARMOR), troop.container);
        Drag(Hand(d, CardType.ITEM).First(c => c.id == CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE), troop.container);
        // With two items equipped nothing is reported; the third brings the equipment count to 3
        // and the award to 100.
        Assert.False(Reported().ContainsKey("ACH_FULLY_DECKED"));
        Drag(Hand(d, CardType.ITEM).First(c => c.id == CardID.HARPY_BIO_MECH_WINGS), troop.container);
        Assert.Equal(3, troop.equipment.Count);
        Assert.Equal(100, Reported()["ACH_FULLY_DECKED"]);

        Assert.False(Reported().ContainsKey("ACH_NORTEC_ELITE"));
        // The first Nortec slot holds the troop, so the hero goes to the second; only this
        // deployment reports the award.
        Drag(hero, d.lane.nortecSlots[1]);
        Assert.Equal(100, Reported()["ACH_NORTEC_ELITE"]);
        NoErrors();
    }

    [Fact]
    public void TheTesterScreenUpdatesAndResetsTheAchievementsReported()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("AchievementTester");
        Run(1f);
        Assert.Equal(new[] { "(Show Achievements UI)", "(Reset Achievements)", "(Reload Scene)" }, GUI.Rows[0]);
        // Row one is the Veteran Commander row: its name, its value and progress both at zero, and
        // its Update button.
        Assert.Equal(new[] { "\"Veteran Commander\"", "= 0", "\"0.00\"", "(Update)" }, GUI.Rows[1]);
        // The button row plus one row per achievement: 1 + 9 = 10, matching the nine keys after a
        // reset.
        Assert.Equal(10, GUI.Rows.Count);

        Assert.True(GUI.Slide("Veteran Commander", 4));
        Run(0.1f);
        // Sliding alone reports nothing; only Update does. A value of 4 shows as 0.40 and is
        // reported as 40.
        Assert.True(GUI.Press("Veteran Commander", "Update"));
        Run(0.1f);
        Assert.Equal(new[] { "\"Veteran Commander\"", "= 4", "\"0.40\"", "(Update)" }, GUI.Rows[1]);
        Assert.Equal(new Dictionary<string, double> { { "ACH_VETERAN_COMMANDER", 40 } }, Reported());

        GUI.Press(null, "Reset Achievements");
        Run(0.1f);
        // A reset reports all nine achievements at 0 and sets the row's value back to zero.
        Assert.Equal(9, Reported().Count);
        Assert.All(Reported().Values, p => Assert.Equal(0, p));
        Assert.Equal("= 0", GUI.Rows[1][1]);

        GUI.Press(null, "Show Achievements UI");
        Run(0.1f);
        Assert.Contains("Achievements (9):", log);
        GUI.Press(null, "Reload Scene");
        // A reload ends at the main menu, and no tester rows are drawn there.
        Assert.True(EngineHost.RunUntil(() => ActiveMenu == "MainMenu", 10f));
        Assert.Empty(GUI.Rows);
        NoErrors();
    }
}
