/*
 * Plays solo games of one division through the menus and checks, one card ability per test, the
 * numbers that ability changes. StartSolo sets the division field, which Slot, Hive and the
 * ability lookups read, so every test calls it first. To and Done move the game on by pressing
 * DONE until the wanted phase and combat step are reached. FrontHive is only valid at
 * COMBAT_START. Cards come from Make, are placed with Drag or Deploy, have their abilities started
 * by UseAbility or UseDivisionAbility, and are aimed with Target. Each test then checks the
 * changed values and ends with NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Card abilities resolving in a solo game started through the menus: the cards are the shipped data loaded as the game
// loads them; the board is brought about through the game's own paths (drags, taps, its own calls where a short test
// cannot reach the situation), the ability runs through its real trigger, and the numbers it changes are checked.
public class AbilityTests : EngineTest
{
    /// <summary>
    /// Set by StartSolo to the game's first division and null before it; the Slot and Hive helpers
    /// and the division-ability lookups all read it.
    /// </summary>
    Division division;

    /// <summary>
    /// Counts slots from 1, so Slot(1) is nortecSlots[0]. Slot(4), the fourth slot, is where the
    /// Resurrection and LaneShifts tests wait for a card sent to the back.
    /// </summary>
    LaneSlot Slot(int n) { return division.lane.nortecSlots[n - 1]; }

    CardContainer Hive { get { return division.lane.hiveLane; } }

    // A solo game of one division, as the program starts it (no auto-skip: combat waits at each step); runs to ACQUIRE.
    void StartSolo(CardID id)
    {
        StartApp();
        // The labels are tapped in menu order. The division button's label is its CardID with
        // underscores turned to spaces, e.g. WEAPONS_RESEARCH becomes "WEAPONS RESEARCH".
        foreach (string b in new[] { "PLAY", "SOLO PLAY", "EASY", "OK", "Division", id.ToString().Replace('_', ' '), "SELECT", "START GAME" }) Tap(b);
        // Fails if ACQUIRE is not reached within 60 seconds of run time; Run(1f) then advances one
        // more second before the division is read.
        Assert.True(EngineHost.RunUntil(() => Game.currentPhase == GamePhase.ACQUIRE, 60f));
        Run(1f);
        division = Game.instance.divisions[0];
        Assert.Equal(id, division.id);
    }

    // DONE (and CONFIRM when warned), then on to the next phase or combat step.
    static void Done()
    {
        // Both the phase and the step are recorded, so the wait below also ends on a DONE that
        // only moves combat to its next step.
        GamePhase phase = Game.currentPhase;
        CombatPhase step = Game.combatPhase;
        Tap("Done", 0.2f);
        // Only a DONE the game warns about leaves a DialogBox titled WARNING open; CONFIRM is
        // tapped just then, so a plain DONE gets no stray tap.
        if (Dialog<DialogBox>() is DialogBox d && d.gameObject.activeInHierarchy && d.title.text == "WARNING") Tap("CONFIRM", 0.2f);
        // The result is ignored: if nothing changes within 20 seconds, Done just returns, and To's
        // asserts after its loop report the failure.
        EngineHost.RunUntil(() => Game.currentPhase != phase || Game.combatPhase != step, 20f);
        Run(1f);
    }

    static void To(GamePhase phase, CombatPhase step = CombatPhase.NONE)
    {
        // At most 40 DONE presses. With step NONE only the phase must match, otherwise both must.
        // E.g. To(COMBAT, REACTION) from ACQUIRE presses through each phase and then through the
        // combat steps until REACTION; an unreachable target ends in the asserts below rather than
        // an endless loop.
        for (int i = 0; i < 40 && (Game.currentPhase != phase || step != CombatPhase.NONE && Game.combatPhase != step); i++) Done();
        Assert.Equal(phase, Game.currentPhase);
        if (step != CombatPhase.NONE) Assert.Equal(step, Game.combatPhase);
    }

    // A card made as the game makes them (from its prefab, by the network), given to a container as the game does.
    static Card Make(CardID id, CardContainer into = null, int index = -1)
    {
        Card c = PhotonNetwork.InstantiateSceneObject(Card.PathForID(id), Vector3.zero, Quaternion.identity, 0, null).GetComponent<Card>();
        // A negative index appends with AddCard, while 0 or more inserts at that position
        // (FrontHive passes 0). With no container the card stays where it was made, as the
        // recovery test needs before trashing it.
        if (into && index < 0) into.AddCard(c);
        else if (into) into.InsertCardAt(c, index);
        EngineHost.Frame();
        return c;
    }

    // Makes the next hive card to fight: at COMBAT_START, a card of that kind at the front of the hive lane.
    Card FrontHive(CardID id)
    {
        Assert.Equal(CombatPhase.COMBAT_START, Game.combatPhase);
        return Make(id, Hive, 0);
    }

    // (In combat a first tap closes the combat view.)
    static void Drag(Card card, Component to)
    {
        // Outside combat the drag starts at once; in combat a click with 0.6 seconds to spare
        // comes first.
        if (Game.currentPhase == GamePhase.COMBAT) Click(card.view.gameObject, 0.6f);
        // Press on the card, a frame, move the pointer over the target and hold half a second,
        // then release. The pointer is cleared afterwards so it does not keep hovering over the
        // target.
        Input.SetPointer(card.view.gameObject);
        Input.PointerDown();
        EngineHost.Frame();
        Input.SetPointer(to.gameObject);
        Run(0.5f);
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        Run(1f);
    }

    /// <summary>
    /// The same drag puts a troop into the slot and an item onto the troop already there, as the
    /// Equipment test checks.
    /// </summary>
    static void Deploy(Card card, LaneSlot slot) { Drag(card, slot.view); }

    // A card's ability: full zoom by a double tap (after a tap that closes the combat view), then its ability button.
    static void UseAbility(Card card)
    {
        // The first click has 0.6 seconds to spare; the next two, with no wait between them, make
        // the double tap. The last one waits a second before AbilityButton is tapped.
        Click(card.view.gameObject, 0.6f);
        Click(card.view.gameObject, 0f);
        Click(card.view.gameObject, 1f);
        Tap("AbilityButton");
    }

    // The nth ability of the active division: its card zoomed from the division button, then that ability.
    static void UseDivisionAbility(int n)
    {
        // The division's ability buttons are named Ability1, Ability2 and so on, so n counts from
        // 1.
        Tap("ActiveDivision");
        Tap("Ability" + n);
    }

    // While an ability targets: a tap on the card it targets.
    static void Target(Card card) { Click(card.view.gameObject, 1f); }

    // A card's (or its division's) ability of that very class, as loaded from the card's data.
    static T Ability<T>(Card card) where T : Ability
    {
        // Searches the triggered abilities, the single active ability and, for a division, its
        // active abilities; the a && check skips a missing active ability. The exact type match
        // means an ability of a derived class is not returned when its base class is asked for,
        // and First throws if nothing matches.
        var all = card.triggeredAbilities.Append(card.activeAbility).Concat(card is Division d ? d.activeAbilities : new Ability[0]);
        return (T)all.First(a => a && a.GetType() == typeof(T));
    }

    static void RunUntil(Func<bool> condition, string what)
    {
        // The failure message names what was awaited and where the game stood, e.g. "no Shock at
        // COMBAT/REACTION".
        Assert.True(EngineHost.RunUntil(condition, 10f), "no " + what + " at " + Game.currentPhase + "/" + Game.combatPhase);
    }

    [Fact]
    public void PlayedDamage_BarrageHitsARevealedHiveCard()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card overseer = FrontHive(CardID.OVERSEER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // Relies on the division's third ability being Barrage, a DirectDamage. The new overseer
        // starts undamaged, so afterwards its damage equals that ability's damage.
        UseDivisionAbility(3);
        Target(overseer);
        Assert.Equal(Ability<DirectDamage>(division).damage, overseer.damage);
        NoErrors();
    }

    [Fact]
    public void TriggeredDamage_TheExMedBotShocksTheHiveCardItAttacks()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card exMedBot = Make(CardID.EX_MED_BOT, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // DONE in REACTION lets the fight run; the bot's attack lands and then its Shock waits for
        // a target.
        Tap("Done");
        RunUntil(() => GameController.targetingAbility is DmgOnTrigger, "Shock");
        // hit is the attack alone, equal to the bot's power. After Shock is aimed, the damage is
        // that plus the Shock's damage, e.g. power 2 and Shock 1 give 3.
        int hit = swarmer.damage;
        Assert.Equal(exMedBot.power, hit);
        Target(swarmer);
        Assert.Equal(hit + Ability<DmgOnTrigger>(exMedBot).damage, swarmer.damage);
        // The bot's Nanites then waits for a target; two DONE presses pass it and the step.
        // Waiting for the next REVEAL lets NoErrors cover the rest of the fight.
        RunUntil(() => GameController.targetingAbility is TriggeredHeal, "Nanites");
        Tap("Done");
        Tap("Done");
        RunUntil(() => Game.combatPhase == CombatPhase.REVEAL, "next reveal");
        NoErrors();
    }

    [Fact]
    public void HiveDamageToTroops_ARevealedSmokerSpitsAtTheFirstTroop()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        // The ranger is the only troop and sits in slot 2 with slot 1 empty, so the spit must find
        // the first occupied slot.
        Deploy(ranger, Slot(2));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card smoker = FrontHive(CardID.SMOKER);
        To(GamePhase.COMBAT, CombatPhase.REVEAL);
        // No damage at REVEAL but the smoker's damage by REACTION: the spit lands between those
        // two steps.
        Assert.Equal(0, ranger.damage);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Assert.Equal(Ability<TriggeredDamageAbility>(smoker).damage, ranger.damage);
        NoErrors();
    }

    [Fact]
    public void BaseDamage_ASwarmerOverrunningAnEmptyLaneHitsTheBaseHarder()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        // No troop is deployed, so the swarmer meets an empty lane.
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        int baseHP = Game.baseHP;
        Tap("Done", 0f);
        RunUntil(() => swarmer.container != Hive, "overrun");
        // The base loses the swarmer's power plus its BaseDamageAbility's extra, e.g. 20 HP, power
        // 2 and extra 1 leave 17.
        Assert.Equal(baseHP - swarmer.power - Ability<BaseDamageAbility>(swarmer).baseDamage, Game.baseHP);
        NoErrors();
    }

    [Fact]
    public void Healing_TheExMedBotsNanitesAndTriageHealIt()
    {
        StartSolo(CardID.MED_BAY);
        To(GamePhase.DEPLOY);
        Card exMedBot = Make(CardID.EX_MED_BOT, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done");
        RunUntil(() => GameController.targetingAbility is DmgOnTrigger, "Shock");
        // Shock is passed with DONE here; by Nanites the bot has taken the swarmer's full power.
        Tap("Done");
        RunUntil(() => GameController.targetingAbility is TriggeredHeal, "Nanites");
        Assert.Equal(swarmer.power, exMedBot.damage);
        Target(exMedBot);
        int nanites = Ability<TriggeredHeal>(exMedBot).healingAmount, triage = Ability<Healing>(division).healingAmount;
        // Nanites removes its healingAmount; triage, the division's first ability, removes more.
        // The expected value is floored at 0, e.g. 3 damage, Nanites 1 and triage 3 leave 0.
        Assert.Equal(swarmer.power - nanites, exMedBot.damage);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        UseDivisionAbility(1);
        Target(exMedBot);
        Assert.Equal(Math.Max(0, swarmer.power - nanites - triage), exMedBot.damage);
        NoErrors();
    }

    [Fact]
    public void Buffs_AdrenalineBuffsATroopAndARevealedOverseerItsLane()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        To(GamePhase.DEPLOY);
        Card militia = Make(CardID.MILITIA, division.hand);
        Deploy(militia, Slot(1));
        UseDivisionAbility(4);
        Target(militia);
        BuffAbility adrenaline = Ability<BuffAbility>(division);
        // The militia starts at 1 power and 1 HP, as the check after the buff ends confirms.
        Assert.Equal((1 + adrenaline.powerBonus, 1 + adrenaline.hpBonus), (militia.power, militia.hp));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card overseer = FrontHive(CardID.OVERSEER);
        // The powers of the hive cards behind the overseer are noted before the reveal; by
        // REACTION each has gained the overseer's ContinuousBuff bonus.
        var others = Hive.cards.Skip(1).ToDictionary(c => c, c => c.power);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        int command = Ability<ContinuousBuff>(overseer).powerBonus;
        Assert.All(others, o => Assert.Equal(o.Value + command, o.Key.power));
        To(GamePhase.ACQUIRE);
        // The adrenaline buff is gone by the next ACQUIRE.
        Assert.Equal((1, 1), (militia.power, militia.hp));
        NoErrors();
    }

    [Fact]
    public void AbilityInjection_NanoSurgeGivesASentinelAnArcThatStrikesWhenItAttacks()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        To(GamePhase.DEPLOY);
        Card sentinel = Make(CardID.SENTINEL, division.hand), surge = Make(CardID.NANO_SURGE, division.hand);
        Deploy(sentinel, Slot(1));
        // The triggered-ability count is taken before the surge, so the injected Arc shows as one
        // more and is the Last one.
        int power = sentinel.power, abilities = sentinel.triggeredAbilities.Count;
        UseAbility(surge);
        Target(sentinel);
        Assert.Equal((power + Ability<NanoSurgeBuff>(surge).powerBonus, abilities + 1), (sentinel.power, sentinel.triggeredAbilities.Count));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card broodMother = FrontHive(CardID.BROOD_MOTHER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done");
        RunUntil(() => GameController.targetingAbility is DmgOnTrigger, "the injected Arc");
        Target(broodMother);
        // The brood mother takes the sentinel's attack plus the Arc's damage.
        Assert.Equal(sentinel.power + ((DmgOnTrigger)sentinel.triggeredAbilities.Last()).damage, broodMother.damage);
        To(GamePhase.ACQUIRE);
        // By ACQUIRE both the power bonus and the injected ability are gone.
        Assert.Equal((power, abilities), (sentinel.power, sentinel.triggeredAbilities.Count));
        NoErrors();
    }

    [Fact]
    public void DamagePrevention_ABodyguardMilitiaAndTheFieldShieldTakeTheSwarmersHits()
    {
        StartSolo(CardID.MED_BAY);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand), militia = Make(CardID.MILITIA, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(militia, Slot(2));
        // The militia's own ability, aimed at the ranger, makes it guard the ranger.
        UseAbility(militia);
        Target(ranger);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Done();
        RunUntil(() => Game.combatPhase == CombatPhase.REACTION, "second fight");
        // After the first fight the ranger is unhurt and the militia, which took the hit, is in
        // the trash.
        Assert.Equal(0, ranger.damage);
        Assert.True(militia.IsInTrash);
        // The division's second ability shields the ranger. The second hit is the swarmer's power
        // less the prevention, not below 0, e.g. power 3 and prevention 2 leave 1.
        UseDivisionAbility(2);
        Target(ranger);
        Assert.Equal(Ability<DamagePrevention>(division).damagePrevented, ranger.DmgPrevention);
        Done();
        RunUntil(() => swarmer.container != Hive, "the swarmer's end");
        Assert.Equal(Math.Max(0, swarmer.power - Ability<DamagePrevention>(division).damagePrevented), ranger.damage);
        NoErrors();
    }

    [Fact]
    public void DamageReflection_TheScytheBeetlesSpinesHitTheSentinelThatStrikesIt()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card sentinel = Make(CardID.SENTINEL, division.hand);
        Deploy(sentinel, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card beetle = FrontHive(CardID.SCYTHE_BEETLE);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done", 0f);
        // Waits until the beetle is hit and the sentinel has taken more than the beetle's plain
        // attack, that is, the spines too.
        RunUntil(() => beetle.damage > 0 && sentinel.damage > beetle.power, "the fight");
        // E.g. sentinel power 3, beetle power 2 and spines 1: the beetle has 3 damage and the
        // sentinel 3.
        Assert.Equal((sentinel.power, beetle.power + Ability<DamageShield>(beetle).damage), (beetle.damage, sentinel.damage));
        NoErrors();
    }

    [Fact]
    public void DamageRedirect_ASentinelTakesTheSwarmersHitOnTheRangerItDefends()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand), sentinel = Make(CardID.SENTINEL, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(sentinel, Slot(2));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // The sentinel's ability aimed at the ranger moves the ranger's hit onto it. The ranger in
        // slot 1 faces the swarmer, yet all of the swarmer's power lands on the sentinel.
        UseAbility(sentinel);
        Target(ranger);
        Tap("Done", 0f);
        RunUntil(() => sentinel.damage > 0, "the redirected hit");
        Assert.Equal((0, swarmer.power), (ranger.damage, sentinel.damage));
        NoErrors();
    }

    [Fact]
    public void KillAndBurn_TheOverseerKillsAnArmoredRangerItWoundsAndBurnsIt()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand), armor = Make(CardID.TSP_LIFEGUARD_ARMOR, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(armor, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card overseer = FrontHive(CardID.OVERSEER);
        // HP plus armor beat the overseer's power, so a plain hit cannot be what kills the ranger.
        Assert.True(ranger.currentHP + ranger.armorValue > overseer.power, "the armored ranger outlives a plain hit");
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        int hiveCards = Hive.Count;
        Tap("Done", 0f);
        RunUntil(() => ranger.isBurned, "the ranger burned");
        // The burned ranger ends in Limbo's container, its armor in the trash, and the hive lane
        // gains one card, a Gatherer, at its back.
        Assert.Same(Limbo.instance.Container, ranger.container);
        Assert.True(armor.IsInTrash);
        Assert.Equal(hiveCards + 1, Hive.Count);
        Assert.Equal(CardID.GATHERER, Hive.cards.Last().id);
        NoErrors();
    }

    [Fact]
    public void Resurrection_ARevivedMilitiaComesBackAtTheBackOfItsLane()
    {
        StartSolo(CardID.MED_BAY);
        To(GamePhase.DEPLOY);
        Card militia = Make(CardID.MILITIA, division.hand);
        Deploy(militia, Slot(1));
        // The division's third ability is aimed at the militia before it fights the gatherer.
        UseDivisionAbility(3);
        Target(militia);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done", 0f);
        // The militia comes back in slot 4 with 1 HP; Run(3f) then checks that it does not end up
        // in the trash.
        RunUntil(() => militia.container == Slot(4), "the militia at the back");
        Assert.Equal(1, militia.currentHP);
        Run(3f);
        Assert.False(militia.IsInTrash);
        NoErrors();
    }

    [Fact]
    public void MindControl_TheTopHiveCardTakesPartOfTheHitAndStrikesARevealedOne()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Deploy(ranger, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        // A Gatherer is added to the hive deck so the controlled top card is known. top is a
        // separately loaded card of that ID, read only for its hp and power.
        Game.hiveDecks[0].AddCardID(CardID.GATHERER);
        Card top = Card.LoadByID(CardID.GATHERER);
        int deck = Game.hiveDecks[0].cards.Count;
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        UseDivisionAbility(3);
        Target(ranger);
        Tap("Done");
        RunUntil(() => GameController.targetingAbility is MindControlAbility, "the controlled card's strike");
        // The controlled card takes half its HP, rounded up, off the hit, e.g. swarmer power 3 and
        // gatherer HP 3 give (3+1)/2 = 2, so the ranger takes 1. The card also leaves the deck.
        Assert.Equal(swarmer.power - (top.hp + 1) / 2, ranger.damage);
        Assert.Equal(deck - 1, Game.hiveDecks[0].cards.Count);
        Target(swarmer);
        // Its strike adds half its power, rounded up, to the ranger's.
        Assert.Equal(ranger.power + (top.power + 1) / 2, swarmer.damage);
        Tap("Done");
        RunUntil(() => Game.combatPhase == CombatPhase.REVEAL, "next reveal");
        NoErrors();
    }

    [Fact]
    public void Spawn_AMilitiaJoinsEachRoundAndADyingOverseerBringsAHiveCard()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        // Hand and deck together hold five militia at the start.
        Assert.Equal(4 + 1, division.hand.cards.Concat(division.deck.cards).Count(c => c.id == CardID.MILITIA));
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand), shotgun = Make(CardID.MKIII_PLASMA_ARC_SHOTGUN, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(shotgun, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card overseer = FrontHive(CardID.OVERSEER);
        // Ensures the ranger's hit kills the overseer before the overseer can do much.
        Assert.True(ranger.power >= overseer.hp, "the ranger kills the overseer first");
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        var before = Hive.cards.ToList();
        int deck = Game.hiveDecks[0].cards.Count;
        Tap("Done", 0f);
        RunUntil(() => overseer.container != Hive, "the overseer's death");
        // After the overseer dies the lane has as many cards as before, but its last card is none
        // of the old ones, and the hive deck is one shorter: the new card came from the deck.
        Assert.Equal(before.Count, Hive.Count);
        Assert.DoesNotContain(Hive.cards.Last(), before, ReferenceEqualityComparer.Instance);
        Assert.Equal(deck - 1, Game.hiveDecks[0].cards.Count);
        NoErrors();
    }

    [Fact]
    public void Replace_APulsarScannerReplacesAHiddenHiveCardWithTheTopOfItsWave()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        Card scanner = Make(CardID.PULSAR_SCANNER, division.hand);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // The lane's second card, still hidden. The deck's last entry is taken as its top.
        Card hidden = Hive.cards[1];
        CardID top = Game.hiveDecks[0].cards.Last();
        int deck = Game.hiveDecks[0].cards.Count;
        UseAbility(scanner);
        Target(hidden);
        Assert.True(hidden.revealed);
        // Answer2 answers the scanner's question. The hidden card burns; its place holds the
        // deck's top card, unrevealed, and the deck is one shorter.
        Tap("Answer2");
        Assert.True(hidden.isBurned);
        Assert.Equal((top, false, deck - 1), (Hive.cards[1].id, Hive.cards[1].revealed, Game.hiveDecks[0].cards.Count));
        Assert.True(scanner.IsInTrash);
        NoErrors();
    }

    [Fact]
    public void ReturnToHandAndRecovery_MedBayRecoversARangerThatThenFallsBack()
    {
        StartSolo(CardID.MED_BAY);
        Card ranger = Make(CardID.RANGER);
        // A ranger made with no container is trashed, giving the division's fourth ability a trash
        // card to recover.
        division.deck.Trash(ranger);
        Run(1f);
        UseDivisionAbility(4);
        Target(ranger);
        Target(ranger);
        Assert.Same(division.hand, ranger.container);
        To(GamePhase.DEPLOY);
        Deploy(ranger, Slot(1));
        Assert.Same(Slot(1), ranger.container);
        // The ranger's own ability takes it from the slot back to the hand.
        UseAbility(ranger);
        Assert.Same(division.hand, ranger.container);
        NoErrors();
    }

    [Fact]
    public void DeployAndDraw_InsightDrawsACardAndAnAirborneRangerDropsWithItsGear()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        int hand = division.hand.Count;
        // Insight targets the division itself and grows the hand by cardsToDraw.
        UseDivisionAbility(2);
        Target(division);
        Assert.Equal(hand + Ability<CardDrawAbility>(division).cardsToDraw, division.hand.Count);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Card rifle = Make(CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, division.hand), armor = Make(CardID.TSP_LIFEGUARD_ARMOR, division.hand);
        int power = ranger.power, hp = ranger.hp;
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // A ranger deployed in REACTION starts its ParatrooperAbility, which takes the rifle and
        // armor from the hand. Its numbers then include both, and the rifle sits in slot 1.
        Deploy(ranger, Slot(1));
        Assert.True(GameController.targetingAbility is ParatrooperAbility);
        Target(rifle);
        Target(armor);
        Assert.Equal((power + rifle.power, hp + armor.hp, armor.armorValue), (ranger.power, ranger.hp, ranger.armorValue));
        Assert.Same(Slot(1), rifle.container);
        NoErrors();
    }

    [Fact]
    public void DrawDebuff_ADroneOverrunningTheLaneCutsTheNextDrawByOne()
    {
        StartSolo(CardID.MED_BAY);
        // ToList copies the selection first, because each drag takes a card out of the hand being
        // enumerated.
        foreach (Card c in division.hand.cards.Where(c => c.type == CardType.RESOURCE).ToList()) Drag(c, Slot(1).view);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card drone = FrontHive(CardID.DRONE);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done", 0f);
        RunUntil(() => drone.container != Hive, "the overrun");
        Assert.Equal(1, division.DrawDebuff);
        Assert.True(division.hand.Count <= 5);
        To(GamePhase.ACQUIRE);
        // drawn to one less than six, then the free resource dealt
        Assert.Equal((0, 6 - 1 + 1), (division.DrawDebuff, division.hand.Count));
        NoErrors();
    }

    [Fact]
    public void BuyAndDeploy_ARecruitmentBeaconDeploysAMarketRangerForFreeAndBurns()
    {
        StartSolo(CardID.MED_BAY);
        To(GamePhase.DEPLOY);
        // The top card of troop deck 3 is the market ranger the beacon recruits.
        Card beacon = Make(CardID.RECRUITMENT_BEACON, division.hand), ranger = Game.troopDecks[3].TopCard;
        int xenosathem = division.Xenosathem;
        Deploy(beacon, Slot(1));
        RunUntil(() => GameController.targetingAbility is BurnBuyAndDeploy, "the beacon's recruit");
        Target(ranger);
        Assert.Same(Slot(1), ranger.container);
        // The ranger now belongs to the division and no Xenosathem was spent, so it came free.
        Assert.Equal((division, xenosathem), (ranger.Owner, division.Xenosathem));
        Assert.True(beacon.isBurned);
        NoErrors();
    }

    [Fact]
    public void CostReduction_ProcurementMakesAMarketItemCheaperThisRound()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        Card item = Game.itemDecks[0].TopCard;
        int cost = item.cost;
        UseDivisionAbility(1);
        Target(item);
        // The cost drops by costReduction this round; passing WRAP_UP to the next ACQUIRE restores
        // it.
        Assert.Equal(cost - Ability<CostReductionAbility>(division).costReduction, item.cost);
        To(GamePhase.WRAP_UP);
        To(GamePhase.ACQUIRE);
        Assert.Equal(cost, item.cost);
        NoErrors();
    }

    [Fact]
    public void LaneShifts_TelekinesisSwapsTwoTroopsAndAHitMedBotRetreats()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        To(GamePhase.DEPLOY);
        // The med bot is put straight into slot 2, the militia dragged to slot 1, so the swap can
        // be seen.
        Card militia = Make(CardID.MILITIA, division.hand), medBot = Make(CardID.MED_BOT, Slot(2));
        Card telekinesis = Make(CardID.TELEKINESIS, division.hand);
        Deploy(militia, Slot(1));
        UseAbility(telekinesis);
        Target(militia);
        Target(medBot);
        Assert.Same(Slot(2), militia.container);
        Assert.Same(Slot(1), medBot.container);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done", 0f);
        // After the swap the med bot in slot 1 meets the swarmer; once hit it goes back to slot 4.
        RunUntil(() => medBot.container == Slot(4), "the med bot at the back");
        NoErrors();
    }

    [Fact]
    public void Instants_TelekinesisDraggedOffTheHandInCombatSwapsTwoTroops()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card militia = Make(CardID.MILITIA, Slot(1)), medBot = Make(CardID.MED_BOT, Slot(2));
        Card telekinesis = Make(CardID.TELEKINESIS, division.hand);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // Dropped from the hand onto any slot during REACTION, telekinesis plays at once, swaps
        // its two targets and goes to the trash.
        Drag(telekinesis, Slot(1).view);
        Target(militia);
        Target(medBot);
        Assert.Same(Slot(2), militia.container);
        Assert.Same(Slot(1), medBot.container);
        Assert.True(telekinesis.IsInTrash);
        NoErrors();
    }

    [Fact]
    public void RevealCancel_ThePlasmaShotgunStopsAGatherersRevealDamage()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand), shotgun = Make(CardID.MKIII_PLASMA_ARC_SHOTGUN, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(shotgun, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card gatherer = FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REVEAL);
        int baseHP = Game.baseHP;
        UseAbility(shotgun);
        Target(gatherer);
        Assert.True(gatherer.revealCanceled);
        Assert.True(shotgun.IsInTrash);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        // Base HP noted at REVEAL is unchanged by REACTION, so the gatherer's reveal damage never
        // landed.
        Assert.Equal(baseHP, Game.baseHP);

        // reshuffled and drawn again, the shotgun blasts again
        To(GamePhase.DEPLOY);
        // The shotgun, trashed by its first use, is added to the hand again, so its ability is
        // checked on the same card object a second time.
        division.deck.Shuffle(true);
        division.hand.AddCard(shotgun);
        Deploy(Make(CardID.RANGER, division.hand), Slot(1));
        Deploy(shotgun, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        gatherer = FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REVEAL);
        UseAbility(shotgun);
        Target(gatherer);
        Assert.True(gatherer.revealCanceled);
        NoErrors();
    }

    [Fact]
    public void Equipment_AnArmorAndAWeaponEquipARanger()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Card rifle = Make(CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, division.hand), armor = Make(CardID.TSP_LIFEGUARD_ARMOR, division.hand);
        int power = ranger.power, hp = ranger.hp;
        Deploy(ranger, Slot(1));
        Deploy(rifle, Slot(1));
        Deploy(armor, Slot(1));
        // Equipment is listed in deploy order, rifle then armor. Power gains the rifle's power and
        // HP the armor's HP; the test expects armorValue to come only from the armor.
        Assert.Equal(2, ranger.equipment.Count);
        Assert.Same(rifle, ranger.equipment[0]);
        Assert.Same(armor, ranger.equipment[1]);
        Assert.Equal((power + rifle.power, hp + armor.hp, armor.armorValue), (ranger.power, ranger.hp, ranger.armorValue));
        NoErrors();
    }

    // An ability class that no card of the data carries, given to a card as its data would give it (or to none: a template).
    static T Give<T>(Card card) where T : TriggeredAbility
    {
        // Each call makes a new GameObject for the ability, with empty trigger and proc lists; the
        // tests call Resolve themselves. A null card leaves it attached to no card, as Havoc's
        // buff is.
        T ability = new GameObject(typeof(T).Name).AddComponent<T>();
        ability.card = card;
        ability.triggers = new List<Notification>();
        ability.procs = new List<ProcType>();
        if (card) card.triggeredAbilities.Add(ability);
        return ability;
    }

    [Fact]
    public void Buffs_AdrenalineOnAnEquippedRifleLeavesTheRangerWhenItEnds()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        To(GamePhase.WRAP_UP);
        // Made at WRAP_UP, the rifle goes to slot 1 after the ranger and has it as its equipee.
        Card ranger = Make(CardID.RANGER, Slot(1)), rifle = Make(CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, Slot(1));
        int power = ranger.power, hp = ranger.hp;
        Assert.Same(ranger, ((ItemCard)rifle).equipee);
        // Adrenaline resolved straight on the rifle raises the ranger's power and HP by 1 each;
        // both are back by ACQUIRE.
        Ability<BuffAbility>(division).Resolve(new[] { rifle }, 0);
        Assert.Equal((power + 1, hp + 1), (ranger.power, ranger.hp));
        To(GamePhase.ACQUIRE);
        Assert.Equal((power, hp), (ranger.power, ranger.hp));
        NoErrors();
    }

    [Fact]
    public void VoidMine_AMineAloneInItsSlotBlowsWhenDamagedByNoCard()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card mine = Make(CardID.VOID_MINE, division.hand);
        Deploy(mine, Slot(1));
        Assert.Same(Slot(1), mine.container);
        // A null source stands for damage from no card. The mine, alone in its slot, goes to the
        // trash and logs its play on itself.
        mine.TakeDamage(null, 1, true, false);
        Assert.True(mine.IsInTrash);
        Assert.Contains("Weapons Research played Void Mine's ability on Void Mine.", log);
        NoErrors();
    }

    [Fact]
    public void Shocker_EachResolveHitsByTheBaseDamageTimesTheTroopsEquipment()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        foreach (CardID id in new[] { CardID.RANGER, CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, CardID.TSP_LIFEGUARD_ARMOR })
        {
            // Slot 1 gets a ranger, a rifle and an armor; slot 2 gets a sentinel with the same two
            // items.
            Make(id, Slot(1));
            Make(id == CardID.RANGER ? CardID.SENTINEL : id, Slot(2));
        }
        Card sentinel = Slot(2)[0];
        var shocker = Give<ShockerAbility>(Make(CardID.SWARMER, Hive, 0));
        // The first resolve empties slot 1 while the sentinel keeps both items.
        shocker.Resolve(null, 0);
        Assert.True(Slot(1).Count == 0 && sentinel.equipment.Count == 2);
        shocker.Resolve(null, 0);
        // After the second resolve the sentinel's damage is twice the shocker's damage less one (3
        // when damage is 2), and its equipment is gone.
        Assert.Equal(2 * shocker.damage - 1, sentinel.damage);
        Assert.Empty(sentinel.equipment);
        NoErrors();
    }

    [Fact]
    public void BuffPerTroop_AResolveOnAnEmptyLaneStillLeavesTheBonusForLaterOnes()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card swarmer = Make(CardID.SWARMER, Hive, 0);
        var buff = Give<BuffPerTroopAbility>(swarmer);
        buff.powerBonus = 1;
        buff.lastsUntil = Notification.PHASE_ENDED;
        int power = swarmer.power;
        // At 1 power per troop, the first resolve, with no troops, adds nothing; with a ranger and
        // a militia deployed the next adds 2. The PHASE_ENDED buff is gone once COMBAT begins.
        buff.Resolve(null, 0);
        Assert.Equal(power, swarmer.power);
        Deploy(Make(CardID.RANGER, division.hand), Slot(1));
        Deploy(Make(CardID.MILITIA, division.hand), Slot(2));
        buff.Resolve(null, 0);
        Assert.Equal(power + 2, swarmer.power);
        To(GamePhase.COMBAT);
        Assert.Equal(power, swarmer.power);
        NoErrors();
    }

    [Fact]
    public void HarpyWings_AXenosathemInHandIsNoTargetOnceATroopAndItsArmorAreChosen()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card wings = Make(CardID.HARPY_BIO_MECH_WINGS, division.hand), ranger = Make(CardID.RANGER, division.hand);
        Card armor = Make(CardID.TSP_LIFEGUARD_ARMOR, division.hand), xenosathem = Make(CardID.XENOSATHEM, division.hand);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Drag(wings, Slot(1).view);
        Target(ranger);
        Target(armor);
        // Once the ranger and its armor are chosen, a Xenosathem in hand is not a valid target.
        // DONE then lands the ranger in slot 1 wearing the armor.
        Assert.False(GameController.targetingAbility.CanTarget(xenosathem));
        Tap("Done");
        Assert.Same(Slot(1), ranger.container);
        Assert.Contains(armor, ranger.equipment);
        NoErrors();
    }

    [Fact]
    public void Havoc_ASecondResolveBuffsTheLaneAgainAfterTheFirstBuffIsGone()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card swarmer = Make(CardID.SWARMER, Hive, 0);
        var havoc = Give<HavocAbility>(swarmer);
        // A buff with no card serves as the template Havoc applies. Each resolve adds 1: the first
        // buff ends with the phase, and the second resolve gives +1 again, not +2 or nothing.
        havoc.buff = Give<BuffAbility>(null);
        havoc.buff.powerBonus = 1;
        havoc.buff.lastsUntil = Notification.PHASE_ENDED;
        int power = swarmer.power;
        havoc.Resolve(null, 0);
        Assert.Equal(power + 1, swarmer.power);
        To(GamePhase.COMBAT);
        Assert.Equal(power, swarmer.power);
        havoc.Resolve(null, 0);
        Assert.Equal(power + 1, swarmer.power);
        NoErrors();
    }
}
