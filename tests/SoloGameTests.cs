using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SoloGameTests : SoloGameTest
{
    // A start: the menus, the first ACQUIRE (hand drawn, the free resource dealt), DONE to the first DEPLOY.
    [Fact]
    public void ASoloGameStartsFromTheMenusAndReachesItsFirstDeploy()
    {
        StartSoloGame(GameDifficulty.NORMAL, CardID.WEAPONS_RESEARCH);
        Division d = Assert.Single(Divisions);
        Assert.True(Game.soloPlay);
        Assert.Equal(CardID.WEAPONS_RESEARCH, d.id);
        // One tuple, so a failure shows phase, round, wave and base HP together.
        Assert.Equal((GamePhase.ACQUIRE, 1, 1, 15), (Game.currentPhase, Game.round, Game.wave, Game.baseHP));
        Assert.Contains(d.hand.cards, c => c.type == CardType.RESOURCE);
        // Six drawn plus the spawned Militia and the dealt Xenosathem: at least seven.
        Assert.True(d.hand.Count >= 7, "six drawn, a Militia spawned and a Xenosathem dealt");
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Assert.Equal(GamePhase.DEPLOY, Game.currentPhase);
        Assert.Equal(1, Game.round);
        // A save already exists at the start of the first DEPLOY.
        Assert.True(File.Exists(XenoShyftApp.instance.SaveFilePath));
        NoErrors();
    }

    // The lobby's slots opened and given divisions; the base's HP is the difficulty's for each division.
    [Fact]
    public void TheBaseHasTheDifficultysHpForEachDivision()
    {
        var chosen = new[] { CardID.WEAPONS_RESEARCH, CardID.MED_BAY, CardID.PSYCHOGENICS_LAB };
        StartSoloGame(GameDifficulty.EASY, chosen);
        // Both sides are sorted, so the order of the slots does not matter.
        Assert.Equal(chosen.OrderBy(id => id), Divisions.Select(d => d.id).OrderBy(id => id));
        // EASY gives the base 20 HP per division; NORMAL below gives 15.
        Assert.Equal(3 * 20, Game.baseHP);
        Assert.All(Divisions, d => Assert.True(d.lane && d.hand.Count > 0));
        NoErrors();
    }

    // Four slots, one division chosen and three left RANDOM: the game gives them the other three; at its start Command's
    // Requisition takes two market cards for its deck, and the first ACQUIRE comes with a base of four divisions' HP.
    [Fact]
    public void FourSlotsStartAGameOfAllFourDivisions()
    {
        StartApp();
        // Without OPTIONS combat is not skipped. Slots 2 to 4 are opened but given no division, so
        // they stay RANDOM.
        foreach (string name in new[] { "PLAY", "SOLO PLAY", "NORMAL", "OK", "Slot1/Division", "MED BAY", "SELECT", "Slot2/SlotButton", "Slot3/SlotButton", "Slot4/SlotButton", "START GAME" }) Press(name);
        // Requisition asks for its two market cards before the first ACQUIRE. The taps below
        // answer it.
        RunUntil(() => GameController.targetingAbility is CommandAcquireAbility, "Requisition");
        // ToList reads the top cards now, before the taps below take them from the market.
        var taken = new[] { CardID.SENTINEL, CardID.RANGER }.Select(Market).ToList();
        foreach (Card c in taken) Press(c.view.gameObject);
        RunUntilPhase(GamePhase.ACQUIRE);
        Assert.Equal(new[] { CardID.MED_BAY, CardID.PSYCHOGENICS_LAB, CardID.WEAPONS_RESEARCH, CardID.COMMAND }.OrderBy(id => id), Divisions.Select(d => d.id).OrderBy(id => id));
        Assert.Equal(4 * 15, Game.baseHP);
        Division command = Divisions.Single(d => d.id == CardID.COMMAND);
        // A taken card may be in the deck or already drawn into the hand.
        Assert.All(taken, c => Assert.Contains(c, command.deck.cards.Concat(command.hand.cards)));
        Assert.Contains(Game.itemDecks, x => x.card_id == CardID.RECRUITMENT_BEACON);
        Assert.All(Divisions, d => Assert.True(d.lane && d.hand.Count > 0));
        NoErrors();
    }

    // The hive's decks: each wave's cards and, with three divisions, two of its bosses shuffled in.
    [Fact]
    public void EachWaveDealsTwoOfItsBossesWithThreeDivisions()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH, CardID.MED_BAY, CardID.PSYCHOGENICS_LAB);
        for (int wave = 1; wave <= 3; wave++)
        {
            // The hive decks hold CardIDs. Each is loaded as a card to read its boss flag and
            // wave.
            var bosses = Game.hiveDecks[wave - 1].cards.Select(Card.LoadByID).Cast<Enemy>().Where(e => e.boss && e.wave == wave).ToList();
            Assert.Equal(2, bosses.Count);
            Assert.NotEqual(bosses[0].id, bosses[1].id);
        }
        NoErrors();
    }

    // Phases: DRAW, ACQUIRE, DEPLOY, COMBAT, WRAP_UP each round; a new wave every third round; combat per hive card:
    // REVEAL, REACTION, FIGHT (again while both stand), ADVANCEMENT.
    [Fact]
    public void PhasesAndCombatPhasesRunInOrderAsRoundsAndWavesGoOn()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH);
        var watch = new Watch();
        int from = log.Count;
        for (int round = 1; round <= 7; round++) PlayRound();
        // Seven rounds played end at the eighth round's ACQUIRE.
        Assert.Equal(8, Game.round);
        // The watch starts in round 1's ACQUIRE, after that phase has started, so round 1 begins
        // at DEPLOY.
        var expected = new List<(GamePhase, int, int)> { (GamePhase.DEPLOY, 1, 1), (GamePhase.COMBAT, 1, 1), (GamePhase.WRAP_UP, 1, 1) };
        for (int round = 2; round <= 8; round++)
            foreach (var phase in new[] { GamePhase.DRAW, GamePhase.ACQUIRE, GamePhase.DEPLOY, GamePhase.COMBAT, GamePhase.WRAP_UP })
                if (round < 8 || phase <= GamePhase.ACQUIRE) expected.Add((phase, round, (round - 1) / 3 + 1));
        Assert.Equal(expected, watch.phases);
        var next = new Dictionary<string, string[]>
        {
            { "COMBAT_START", new[] { "REVEAL" } }, { "REVEAL", new[] { "REACTION" } }, { "REACTION", new[] { "FIGHT" } },
            { "FIGHT", new[] { "REACTION", "ADVANCEMENT" } }, { "ADVANCEMENT", new[] { "WRAP_UP" } }, { "WRAP_UP", new[] { "REVEAL", "COMBAT_START" } },
        };
        var combat = log.Skip(from).Select(l => Regex.Match(l, "^COMBAT_PHASE from .* to (.*)$")).Where(m => m.Success && m.Groups[1].Value != "6").Select(m => m.Groups[1].Value).ToList();
        // Every combat phase must be one the one before it may lead to.
        for (int i = 1; i < combat.Count; i++)
            Assert.True(next[combat[i - 1]].Contains(combat[i]), combat[i - 1] + " then " + combat[i]);
        // One combat per round played.
        Assert.Equal(7, combat.Count(p => p == "COMBAT_START"));
        // At least the lane's four hive cards each round.
        Assert.True(combat.Count(p => p == "REVEAL") >= 7 * 4, "each hive card revealed");
        NoErrors();
    }

    // Wave 3's first DRAW with four divisions, each holding the most Xenosathem it can (nine +1 and six +3 in its discard
    // pile): three +1 are traded for a +3, then two +3 for a +6, and ACQUIRE deals a +6; neither pile runs dry.
    [Fact]
    public void InWaveThreeTheDrawTradesXenosathemUpForFourDivisions()
    {
        StartApp();
        foreach (string name in new[] { "OPTIONS", "AutoSkipCombat", "BACK", "PLAY", "SOLO PLAY", "EASY", "OK", "Slot2/SlotButton", "Slot3/SlotButton", "Slot4/SlotButton", "START GAME" }) Press(name);
        RunUntil(() => GameController.targetingAbility is CommandAcquireAbility, "Requisition");
        foreach (CardID id in new[] { CardID.SENTINEL, CardID.RANGER }) Press(Market(id).view.gameObject);
        RunUntilPhase(GamePhase.ACQUIRE);
        // The WRAP_UP below then ends wave 2, and round 7 starts wave 3.
        Game.round = 6; Game.wave = 2;   // as XenoDebugger's debugRound: the round before wave 3
        foreach (Division d in Divisions)
            foreach (CardID id in Enumerable.Repeat(CardID.XENOSATHEM, 9).Concat(Enumerable.Repeat(CardID.XENOSATHEM3, 6))) d.deck.Trash(Card.InstantiateByID(id));
        foreach (GamePhase phase in new[] { GamePhase.ACQUIRE, GamePhase.DEPLOY, GamePhase.WRAP_UP })
        {
            RunUntilPhase(phase);
            Done();
        }
        RunUntil(() => Game.round == 7 && Game.currentPhase == GamePhase.ACQUIRE, "round 7");
        Assert.Equal(3, Game.wave);
        foreach (Division d in Divisions)
        {
            // 9 × 1 + 6 × 3 = 27 = 3 + 4 × 6. The nine +1 become three +3, and the nine +3 then
            // held become four +6 with one +3 left.
            Assert.Equal(new[] { CardID.XENOSATHEM3, CardID.XENOSATHEM6, CardID.XENOSATHEM6, CardID.XENOSATHEM6, CardID.XENOSATHEM6 },
                d.deck.trash.Where(c => c.type == CardType.RESOURCE).Select(c => c.id).OrderBy(id => id));
            Assert.Contains(d.hand.cards, c => c.id == CardID.XENOSATHEM6);
        }
        // Per division, three +3 and five +6 are taken: the four in the pile plus the one dealt.
        // Four divisions: 24 − 12 and 24 − 16 − 4.
        Assert.Equal((24 - 4 * 3, 24 - 4 * 4 - 4), (Game.troopDecks[1].cards.Count, Game.troopDecks[2].cards.Count));
        NoErrors();
    }

    // Buying: a market card within the Xenosathem held comes to the hand and costs its price; one beyond it stays.
    [Fact]
    public void BuyingTakesTheCostFromTheXenosathemHeldAndNothingBeyondIt()
    {
        StartSoloGame(GameDifficulty.NORMAL, CardID.WEAPONS_RESEARCH);
        Division d = Divisions[0];
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        DashboardDeck rangers = Game.troopDecks.First(x => x.TopCard && x.TopCard.id == CardID.RANGER);
        int cost = rangers.TopCard.cost, left = rangers.Count;
        Assert.True(d.Xenosathem >= cost);
        // Buys until the Xenosathem left is below the price. Each buy must cost exactly the price
        // and take one card off the deck.
        while (d.Xenosathem >= cost)
        {
            int held = d.Xenosathem;
            Card bought = rangers.TopCard;
            Drag(bought, d.hand);
            Assert.Same(d.hand, bought.container);
            Assert.Equal(held - cost, d.Xenosathem);
            Assert.Equal(--left, rangers.Count);
        }
        Card tooDear = rangers.TopCard;
        int rest = d.Xenosathem;
        // Beyond what is held, the drag must leave the card in its deck and the Xenosathem
        // untouched.
        Drag(tooDear, d.hand);
        Assert.Same(rangers, tooDear.container);
        Assert.Equal(rest, d.Xenosathem);
        NoErrors();
    }

    // With an expansion chosen the lanes move back for combat and DEPLOY (GameController.RearrangeCombatHolders), clear of
    // the hand: a Ranger bought and dragged from the hand drops onto the first slot.
    [Fact]
    public void WithAnExpansionChosenTheHandStillDeploysOntoTheFirstSlot()
    {
        StartApp();
        foreach (string name in new[] { "OPTIONS", "AutoSkipCombat", "BACK", "PLAY", "SOLO PLAY", "NORMAL", "PSYCHOGENICS", "OK", "Slot1/Division", "WEAPONS RESEARCH", "SELECT", "START GAME" }) Press(name);
        RunUntilPhase(GamePhase.ACQUIRE);
        Division d = Divisions[0];
        Assert.Contains(game.Expansions, e => e.id == ExpansionID.PSYCHOGENICS);
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Card ranger = Game.troopDecks.First(x => x.TopCard && x.TopCard.id == CardID.RANGER).TopCard;
        Drag(ranger, d.hand);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Drag(ranger, d.lane.nortecSlots[0]);
        Assert.Same(d.lane.nortecSlots[0], ranger.container);
        NoErrors();
    }

    // UNDO gives back the last buy (its Xenosathem with it) in ACQUIRE, and the last deploy in DEPLOY.
    [Fact]
    public void UndoTakesBackABuyAndADeploy()
    {
        StartSoloGame(GameDifficulty.NORMAL, CardID.WEAPONS_RESEARCH);
        Division d = Divisions[0];
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        int held = d.Xenosathem;
        // Skips the first three troop decks, as ChooseBuy does, and takes the first affordable top
        // card.
        DashboardDeck deck = Game.troopDecks.Skip(3).First(x => x.TopCard && x.TopCard.cost <= held);
        Card bought = deck.TopCard;
        Drag(bought, d.hand);
        Press("Undo");
        Assert.Same(deck, bought.container);
        Assert.Equal(held, d.Xenosathem);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Card troop = Hand(d, CardType.TROOP).First();
        Drag(troop, d.lane.nortecSlots[0]);
        Assert.Same(d.lane.nortecSlots[0], troop.container);
        Press("Undo");
        Assert.Same(d.hand, troop.container);
        Assert.Empty(d.lane.nortecSlots[0].cards);
        NoErrors();
    }

    // DONE warns while Xenosathem is left (in the hand or the pool) in ACQUIRE, and while deployable cards are in the hand
    // in DEPLOY: CANCEL stays, CONFIRM goes on. With none left it goes on at once.
    [Fact]
    public void DoneWarnsOfXenosathemAndDeployableCardsLeft()
    {
        StartSoloGame(GameDifficulty.NORMAL, CardID.WEAPONS_RESEARCH);
        Division d = Divisions[0];
        // The warning comes while the resources are still in the hand, and again after they are
        // dragged into the pool.
        Press("Done");
        Assert.Equal("You still have Xenosathem in your pool.\n(Weapons Research)\nAre you sure you want to continue?", Dialog<DialogBox>().text.text);
        Press("CANCEL");
        Assert.Equal((GamePhase.ACQUIRE, false), (Game.currentPhase, Player.Ready));
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Press("Done");
        Assert.StartsWith("You still have Xenosathem in your pool.", Dialog<DialogBox>().text.text);
        Press("CANCEL");
        DashboardDeck militia = Game.troopDecks.First(x => x.TopCard && x.TopCard.id == CardID.MILITIA);
        while (d.Xenosathem > 0) Drag(militia.TopCard, d.hand);
        Press("Done");
        Assert.Null(Dialog<DialogBox>());
        RunUntilPhase(GamePhase.DEPLOY);
        Press("Done");
        Assert.StartsWith("You still have deployable cards in your hand.", Dialog<DialogBox>().text.text);
        Press("CANCEL");
        Assert.Equal(GamePhase.DEPLOY, Game.currentPhase);
        Press("Done");
        Press("CONFIRM");
        RunUntilPhase(GamePhase.COMBAT);
        NoErrors();
    }

    // Combat, lane by lane: each hive card is revealed (a Gatherer's reveal costs the base 1), then fights the front troop;
    // both strike at once, and again while both stand; with no troop left it overruns, its power off the base HP.
    [Fact]
    public void AHiveCardIsRevealedFightsTheFrontTroopAndOverrunsAnEmptyLane()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH);
        Division d = Divisions[0];
        var watch = new Watch();
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        // The Militia comes from the start: spawned into the hand with the six cards drawn.
        Drag(Hand(d, CardType.TROOP).First(c => c.id == CardID.MILITIA), d.lane.nortecSlots[0]);
        Done();
        int hp = Game.baseHP;
        RunUntil(() => Game.currentPhase != GamePhase.COMBAT && Game.currentPhase != GamePhase.DEPLOY, "the end of combat");
        Assert.Equal(4, watch.revealed.Count);
        Assert.All(watch.revealed, c => Assert.True(c.revealed));
        Fight fight = watch.fights[0];
        Assert.Equal((CardID.MILITIA, false, false), (fight.troop.id, fight.troop.firstStrike, fight.enemy.firstStrike));
        // Neither has first strike, so both strike at once and each takes the other's power.
        Assert.Equal((fight.enemy.power, fight.troop.power), (fight.troop.took, fight.enemy.took));
        var overruns = watch.fights.Where(f => !f.troop.present).ToList();
        Assert.NotEmpty(overruns);
        // A fight with no troop is an overrun: the hive card's power comes off the base.
        Assert.All(overruns, f => Assert.Equal(f.enemy.power, f.baseDamage));
        int reveals = watch.revealed.Count(c => c.id == CardID.GATHERER);
        // The base loses 1 per Gatherer revealed plus every overrun's damage.
        Assert.Equal(hp - reveals - overruns.Sum(f => f.baseDamage), Game.baseHP);
        NoErrors();
    }

    // A first striker strikes first: a Ranger kills a Gatherer before it strikes back.
    [Fact]
    public void AFirstStrikerKillsBeforeItIsStruck()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH);
        Division d = Divisions[0];
        var watch = new Watch();
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Drag(Game.troopDecks.First(x => x.TopCard && x.TopCard.id == CardID.RANGER).TopCard, d.hand);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Drag(Hand(d, CardType.TROOP).First(c => c.id == CardID.RANGER), d.lane.nortecSlots[0]);
        Done();
        // Waits for ADVANCEMENT, so the first fight's FIGHT phase has ended and its sides are
        // closed.
        RunUntil(() => watch.fights.Count > 0 && Game.combatPhase == CombatPhase.ADVANCEMENT, "the first fight");
        Fight fight = watch.fights[0];
        Assert.Equal((CardID.RANGER, true, CardID.GATHERER, false), (fight.troop.id, fight.troop.firstStrike, fight.enemy.id, fight.enemy.firstStrike));
        Assert.True(fight.enemy.died);
        Assert.Equal(0, fight.troop.took);
        NoErrors();
    }

    // Trample: a hive card that deals more than the front troop's HP deals the rest to the troop behind it, or to the base.
    [Fact]
    public void TrampleCarriesTheDamageBeyondTheFrontTroopOn()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH);
        // Three rounds first, so this round's combat is wave 2's.
        for (int round = 1; round <= 3; round++) PlayRound();
        Division d = Divisions[0];
        var watch = new Watch();
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        foreach (Card t in Troops(d).Where(t => t.activeAbility is ReturnToHand).ToList()) UseAbility(t);
        foreach (Card m in Hand(d, CardType.TROOP).Where(c => c.id == CardID.MILITIA).ToList())
            if (d.lane.nortecSlots.Any(s => s.Count == 0)) Drag(m, d.lane.nortecSlots.First(s => s.Count == 0));
        Done();
        RunUntil(() => Game.currentPhase != GamePhase.COMBAT && Game.currentPhase != GamePhase.DEPLOY, "the end of combat");
        // Counted only where the hive card's power beyond the front troop's armor exceeds that
        // troop's HP.
        var tramples = watch.fights.Where(f => f.enemy.trample && f.troop.present && f.enemy.power - f.troop.armor > f.troop.hp).ToList();
        Assert.NotEmpty(tramples);
        foreach (Fight f in tramples)
        {
            // Power 5, armor 1, HP 2: excess 2. A troop behind with armor 1 takes 1; with none
            // behind the base takes 2.
            int excess = f.enemy.power - f.troop.armor - f.troop.hp;
            if (f.behind.present) Assert.Equal(System.Math.Max(0, excess - f.behind.armor), f.behind.took);
            else Assert.Equal(excess, f.baseDamage);
        }
        NoErrors();
    }

    // A trampling troop's excess goes to the hive card behind the one it strikes; behind the last of its lane there is
    // none, and the excess stops there (combat goes on).
    [Fact]
    public void ATramplingTroopsExcessStopsAtTheLastHiveCardOfItsLane()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH);
        DivisionLane lane = Divisions[0].lane;
        Card Make(CardID id, CardContainer into)
        {
            Card c = PhotonNetwork.InstantiateSceneObject(Card.PathForID(id), Vector3.zero, Quaternion.identity, 0, null).GetComponent<Card>();
            into.AddCard(c);
            return c;
        }
        Card medBot = Make(CardID.EX_MED_BOT, lane.nortecSlots[0]);
        Card front = Make(CardID.GATHERER, lane.hiveLane), last = Make(CardID.GATHERER, lane.hiveLane);
        // One second so the new cards settle into their containers.
        Run(1f);
        Assert.True(medBot.trampler && medBot.power == front.hp);
        // The front Gatherer starts one damage down, so the Med Bot's power, equal to its HP, is
        // one more than it has left. That one goes to the Gatherer behind.
        front.TakeDamage(medBot, 1);
        Card.ResolveCombat(new CombatCtx(front, medBot, lane) { nortecAttacks = true });
        Assert.Equal((front.hp, 1), (front.damage, last.damage));
        // Striking the last Gatherer leaves no card behind for the excess. It must only be killed,
        // and combat go on.
        Card.ResolveCombat(new CombatCtx(last, medBot, lane) { nortecAttacks = true });
        Assert.Equal(last.hp, last.damage);
        NoErrors();
    }

    // An optional resolution whose data gives no answers asks NO or YES: a Pulsar Scanner so loaded, used in REACTION on
    // a hidden hive card, and YES replaces it.
    [Fact]
    public void AnOptionalResolutionWithoutAnswersAsksNoOrYes()
    {
        StartApp();
        foreach (string name in new[] { "PLAY", "SOLO PLAY", "EASY", "OK", "Slot1/Division", "WEAPONS RESEARCH", "SELECT", "START GAME" }) Press(name);
        RunUntilPhase(GamePhase.ACQUIRE);
        Division d = Divisions[0];
        Card scanner = PhotonNetwork.InstantiateSceneObject(Card.PathForID(CardID.PULSAR_SCANNER), Vector3.zero, Quaternion.identity, 0, null).GetComponent<Card>();
        // Null answers make the resolution ask NO or YES.
        scanner.activeAbility.resolutionAnswers = null;
        d.hand.AddCard(scanner);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Done();
        // At most four DONE taps to reach REACTION.
        for (int i = 0; i < 4 && Game.combatPhase != CombatPhase.REACTION; i++) Press("Done");
        Assert.Equal(CombatPhase.REACTION, Game.combatPhase);
        // The second hive card of the lane, taken as one not yet revealed.
        Card hidden = d.lane.hiveLane.cards[1];
        Press(scanner.view.gameObject);
        UseAbility(scanner);
        Press(hidden.view.gameObject);
        Assert.Equal(new[] { "NO", "YES" }, Object.FindObjectOfType<InGameUI>().answerTexts.Take(2).Select(t => t.text));
        // Answer2 is YES, per the assertion above.
        Press("Answer2");
        Assert.True(hidden.isBurned);
        NoErrors();
    }

    // Victory after round nine: the VICTORY dialog, the save deleted, the win's achievements reported (the division's
    // win, one of ten wins, rounds without damage); the app closed as the player closes it and started again: the stats
    // counted and the achievements' progress kept.
    [Fact]
    public void SurvivingRoundNineIsAVictoryWithItsStatsAndAchievementsKept()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.MED_BAY);
        int unharmed = 0;
        while (Game.currentPhase != GamePhase.GAME_OVER)
        {
            int hp = Game.baseHP;
            PlayRound();
            // Counts rounds the base ended unharmed.
            if (Game.baseHP == hp) unharmed++;
        }
        Assert.Equal((9, true), (Game.round, Game.baseHP > 0));
        Assert.Equal("VICTORY", Dialog<VictoryDialog>().title.text);
        Assert.False(File.Exists(XenoShyftApp.instance.SaveFilePath));
        var kept = Reported();
        // 20 per unharmed round, up to five rounds: three rounds give 60. Compared to three
        // decimal places.
        Assert.Equal(System.Math.Min(unharmed, 5) * 20, kept["ACH_DODGER"], 3);
        Assert.Equal(100, kept["ACH_DOCTORS_ORDERS"]);
        // One win of ten: 10 percent.
        Assert.Equal(10, kept["ACH_VETERAN_COMMANDER"]);
        Assert.False(kept.ContainsKey("ACH_RUGGED_SOLDIER"));    // EASY, not HARD
        Assert.False(kept.ContainsKey("ACH_ME_MYSELF_AND_I"));   // one division
        // With one division the base starts at the EASY value. Below it means damage taken, which
        // is why no ACH_GHOST is expected.
        Assert.True(Game.baseHP < (int)GameDifficulty.EASY);
        Assert.False(kept.ContainsKey("ACH_GHOST"));             // the base took damage
        NoErrors();
        Press("MAIN MENU");
        Run(2f);
        Assert.Equal("MainMenu", ActiveMenu);
        Assert.Null(Dialog<DialogBox>());
        // Quit, then Restart, so the stats and achievements below are read as a new run would read
        // them.
        EngineHost.Quit();
        Restart();
        StartApp();
        Assert.Equal((1, 1, 0), (PlayerPrefs.GetInt("TotalGames"), PlayerPrefs.GetInt("Victories"), PlayerPrefs.GetInt("Losses")));
        Assert.Equal(kept, Reported());
        Assert.Equal(1, Object.FindObjectOfType<AchievementManager>().achievements.First(a => a.id == AchievementID.VETERAN_COMMANDER).progressCount);
        Assert.Null(Dialog<DialogBox>());
    }

    // Defeat when the base HP reaches zero (a lane left empty on HARD): the DEFEAT dialog, the stats counted and kept, the
    // save deleted.
    [Fact]
    public void ZeroBaseHpIsADefeatWithItsStatsKept()
    {
        StartSoloGame(GameDifficulty.HARD, CardID.WEAPONS_RESEARCH);
        while (Game.currentPhase != GamePhase.GAME_OVER)
        {
            Done();
            // && binds tighter than ||. The loop stops at WRAP_UP, at the game's end, or outside
            // combat when the player is no longer ready and DONE is due. Nothing is ever deployed,
            // so the lanes stay empty.
            RunUntil(() => Game.currentPhase == GamePhase.WRAP_UP || Game.currentPhase == GamePhase.GAME_OVER || Player.Ready == false && Game.currentPhase != GamePhase.COMBAT, "a phase to end");
        }
        Assert.True(Game.baseHP <= 0);
        Assert.Equal("DEFEAT", Dialog<VictoryDialog>().title.text);
        Assert.False(File.Exists(XenoShyftApp.instance.SaveFilePath));
        NoErrors();
        Press("MAIN MENU");
        // Escape on the main menu asks to quit, and CONFIRM quits.
        Key(KeyCode.Escape);
        Press("CONFIRM");
        Restart();
        StartApp();
        Assert.Equal((1, 0, 1), (PlayerPrefs.GetInt("TotalGames"), PlayerPrefs.GetInt("Victories"), PlayerPrefs.GetInt("Losses")));
    }

    // Save and resume: the game saves at the start of DEPLOY; quit (keeping the save), restart, CONTINUE: the same
    // GameState, hand and lanes.
    [Fact]
    public void AResumedGameHasTheSavedState()
    {
        StartSoloGame(GameDifficulty.NORMAL, CardID.WEAPONS_RESEARCH);
        PlayRound();
        Division d = Divisions[0];
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        var saved = (Game.GameState)EasySerializer.DeserializeObjectFromFile(XenoShyftApp.instance.SaveFilePath);
        // At the start of DEPLOY the save file must equal the live game's state.
        Assert.True(saved.Equals(new Game.GameState(Game.instance)));
        string board = Board();
        Press("Menu");
        Press("Quit");
        Press("CONFIRM");
        // NO keeps the save, so CONTINUE after the restart has one to load.
        Press("NO");
        Restart();
        StartApp();
        Assert.Equal("There's a saved solo game. Do you wish to continue it?", Dialog<DialogBox>().text.text);
        Press("CONFIRM");
        RunUntilPhase(GamePhase.DEPLOY);
        Assert.True(saved.Equals(new Game.GameState(Game.instance)));
        Assert.Equal(board, Board());
        NoErrors();
    }

    // Combat's hive cards are drawn from the wave's deck as removals that its copies and its view hear of; a state of the
    // deck taken before keeps the cards it held then.
    [Fact]
    public void CombatDrawsTheHiveCardsAsAnnouncedRemovalsAndAStateTakenBeforeKeepsThem()
    {
        StartSoloGame(GameDifficulty.EASY, CardID.WEAPONS_RESEARCH);
        CardIDContainer deck = Game.hiveDecks[0];
        // The state is taken before combat draws from the deck.
        var before = new CardIDContainer.State(deck);
        var held = new List<CardID>(deck.cards);
        int removed = 0;
        deck.OnChange += op => { if (op == ContainerOperation.REMOVED) removed++; };
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Done();
        RunUntil(() => Game.currentPhase != GamePhase.COMBAT && Game.currentPhase != GamePhase.DEPLOY, "the end of combat");
        Assert.True(held.Count - deck.cards.Count >= 4, "the lane's four hive cards drawn");
        Assert.Equal(held.Count - deck.cards.Count, removed);
        // The state must still hold the cards of the deck as it was, though the deck has shrunk
        // since.
        Assert.Equal(held, before.cards);
        NoErrors();
        // After NoErrors: the deck's current state must differ from the one taken before combat.
        Assert.False(before.Equals(new CardIDContainer.State(deck)));
    }

    // CONTINUE is also offered by SOLO PLAY on the new-game screen while a save exists.
    [Fact]
    public void SoloPlayOffersToContinueASavedGame()
    {
        StartSoloGame(GameDifficulty.NORMAL, CardID.WEAPONS_RESEARCH);
        foreach (Card c in Hand(Divisions[0], CardType.RESOURCE)) Drag(c, Divisions[0].lane.nortecSlots[0]);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        string board = Board();
        Restart();
        StartApp();
        // Declines the continue dialog shown at start, so that SOLO PLAY offers it instead.
        Press("CANCEL");
        Press("PLAY");
        Press("SOLO PLAY");
        Assert.StartsWith("There's a saved solo game. Do you wish to continue it or start a new one?", Dialog<DialogBox>().text.text);
        Press("CONTINUE");
        RunUntilPhase(GamePhase.DEPLOY);
        Assert.Equal(board, Board());
        NoErrors();
    }

    static string Board()
    {
        // Compared as text before and after a resume, so it includes every card's damage in the
        // lanes.
        return Game.currentPhase + " " + Game.round + " " + Game.wave + " " + Game.baseHP + string.Concat(Divisions.Select(d => " " + d.id + " x" + d.Xenosathem
            + " hand " + string.Join(",", d.hand.cards.Select(c => c.id)) + " deck " + d.deck.Count + " trash " + d.deck.trash.Count
            + " lane " + string.Join("|", d.lane.nortecSlots.Select(s => string.Join(",", s.cards.Select(c => c.id + "/" + c.damage))))));
    }

    // What the game announces while it runs: the phases, the hive cards revealed, and each fight (or overrun) with the
    // cards' state before and after.
    class Watch : IEventListener
    {
        public readonly List<(GamePhase phase, int round, int wave)> phases = new List<(GamePhase, int, int)>();
        public readonly List<Fight> fights = new List<Fight>();
        public readonly List<Card> revealed = new List<Card>();
        Fight open;

        public Watch()
        {
            foreach (var n in new[] { Notification.PHASE_STARTED, Notification.COMBAT_PHASE_STARTED, Notification.COMBAT_PHASE_ENDED, Notification.HIVE_REVEALED })
                NotificationCenter.AddListener(this, n);
        }

        public void Notify(Notification n, object data)
        {
            if (n == Notification.PHASE_STARTED) phases.Add(((GamePhase)data, Game.round, Game.wave));
            if (n == Notification.HIVE_REVEALED) revealed.Add((Card)data);
            // A Fight reads both sides and the base HP when FIGHT starts.
            if (n == Notification.COMBAT_PHASE_STARTED && (CombatPhase)data == CombatPhase.FIGHT) fights.Add(open = new Fight());
            // Closed at the next phase end after that, taking the state after the fight.
            if (n == Notification.COMBAT_PHASE_ENDED && open != null) { open.Close(); open = null; }
        }
    }

    class Side
    {
        public readonly Card card;
        public readonly bool present;
        public readonly CardID id;
        public readonly int damage, power, hp, armor;
        public readonly bool firstStrike, trample;
        public int took;
        public bool died;
        public Side(Card c)
        {
            card = c;
            // A missing card leaves the side not present, with every value zero.
            if (!c) return;
            present = true;
            id = c.id;
            damage = c.damage; power = c.power; hp = c.currentHP; armor = c.armorValue; firstStrike = c.FirstStriking; trample = c.trampler;
        }
        public void Close()
        {
            if (!present) return;
            // A card counts as dead when destroyed, dead, without a container, or moved out of its
            // lane.
            died = !card || card.IsDead || !card.container || card.container.type != ContainerType.LANE;
            // A dead side took all the HP it had when the fight began. A living one took the
            // damage added since.
            took = died ? hp : card.damage - damage;
        }
    }

    class Fight
    {
        public readonly Side enemy, troop, behind;
        /// <summary>
        /// The initializer runs when the Fight is made, at the start of FIGHT, so baseDamage is the
        /// base's loss during this fight only.
        /// </summary>
        public readonly int baseHP = Game.baseHP;
        public int baseDamage;
        public Fight()
        {
            DivisionLane lane = Game.instance.CurrentDivision.lane;
            enemy = new Side(lane.hiveLane[0]);
            // The troop is the one the hive card fights, taking its fightsBackwards flag into
            // account.
            troop = new Side(lane.NextTroop(null, enemy.card.fightsBackwards));
            // The troop behind the one fought. With no troop there is none.
            behind = new Side(troop.card ? lane.NextTroop(troop.card) : null);
        }
        public void Close() { enemy.Close(); troop.Close(); behind.Close(); baseDamage = baseHP - Game.baseHP; }
    }
}
