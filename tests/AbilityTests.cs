using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Card abilities resolving in a solo game started through the menus: the cards are the shipped data loaded as the game
// loads them; the board is brought about through the game's own paths (drags, taps, its own calls where a short test
// cannot reach the situation), the ability runs through its real trigger, and the numbers it changes are checked.
public class AbilityTests : EngineTest
{
    Division division;

    LaneSlot Slot(int n) { return division.lane.nortecSlots[n - 1]; }

    CardContainer Hive { get { return division.lane.hiveLane; } }

    // A solo game of one division, as the program starts it (no auto-skip: combat waits at each step); runs to ACQUIRE.
    void StartSolo(CardID id)
    {
        StartApp();
        foreach (string b in new[] { "PLAY", "SOLO PLAY", "EASY", "OK", "Division", id.ToString().Replace('_', ' '), "SELECT", "START GAME" }) Tap(b);
        Assert.True(EngineHost.RunUntil(() => Game.currentPhase == GamePhase.ACQUIRE, 60f));
        Run(1f);
        division = Game.instance.divisions[0];
        Assert.Equal(id, division.id);
    }

    // DONE (and CONFIRM when warned), then on to the next phase or combat step.
    static void Done()
    {
        GamePhase phase = Game.currentPhase;
        CombatPhase step = Game.combatPhase;
        Tap("Done", 0.2f);
        if (Dialog<DialogBox>() is DialogBox d && d.gameObject.activeInHierarchy && d.title.text == "WARNING") Tap("CONFIRM", 0.2f);
        EngineHost.RunUntil(() => Game.currentPhase != phase || Game.combatPhase != step, 20f);
        Run(1f);
    }

    static void To(GamePhase phase, CombatPhase step = CombatPhase.NONE)
    {
        for (int i = 0; i < 40 && (Game.currentPhase != phase || step != CombatPhase.NONE && Game.combatPhase != step); i++) Done();
        Assert.Equal(phase, Game.currentPhase);
        if (step != CombatPhase.NONE) Assert.Equal(step, Game.combatPhase);
    }

    // A card made as the game makes them (from its prefab, by the network), given to a container as the game does.
    static Card Make(CardID id, CardContainer into = null, int index = -1)
    {
        Card c = PhotonNetwork.InstantiateSceneObject(Card.PathForID(id), Vector3.zero, Quaternion.identity, 0, null).GetComponent<Card>();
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

    static void Click(GameObject go, float settle = 1f)
    {
        Input.SetPointer(go);
        Input.PointerDown();
        EngineHost.Frame();
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        Run(settle);
    }

    // (In combat a first tap closes the combat view.)
    static void Drag(Card card, Component to)
    {
        if (Game.currentPhase == GamePhase.COMBAT) Click(card.view.gameObject, 0.6f);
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

    static void Deploy(Card card, LaneSlot slot) { Drag(card, slot.view); }

    // A card's ability: full zoom by a double tap (after a tap that closes the combat view), then its ability button.
    static void UseAbility(Card card)
    {
        Click(card.view.gameObject, 0.6f);
        Click(card.view.gameObject, 0f);
        Click(card.view.gameObject);
        Tap("AbilityButton");
    }

    // The nth ability of the active division: its card zoomed from the division button, then that ability.
    static void UseDivisionAbility(int n)
    {
        Tap("ActiveDivision");
        Tap("Ability" + n);
    }

    // While an ability targets: a tap on the card it targets.
    static void Target(Card card) { Click(card.view.gameObject); }

    [Fact]
    public void PlayedDamage_BarrageHitsARevealedHiveCardForTwo()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card enemy = FrontHive(CardID.OVERSEER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        UseDivisionAbility(3);
        Target(enemy);
        Assert.Equal(2, enemy.damage);
        Assert.Equal(3, enemy.currentHP);
        NoErrors();
    }

    [Fact]
    public void HiveDamageToTroops_SmokerSpitsTwoAtTheFirstTroopOnReveal()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Deploy(ranger, Slot(2));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.SMOKER);
        To(GamePhase.COMBAT, CombatPhase.REVEAL);
        Assert.Equal(0, ranger.damage);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Assert.Equal(2, ranger.damage);
        NoErrors();
    }

    [Fact]
    public void RevealCancel_ThePlasmaShotgunStopsAGatherersRevealDamage()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Card shotgun = Make(CardID.MKIII_PLASMA_ARC_SHOTGUN, division.hand);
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
        Assert.Equal(baseHP, Game.baseHP);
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
        Tap("Done");
        Assert.True(EngineHost.RunUntil(() => GameController.targetingAbility is DmgOnTrigger, 10f));
        Assert.Equal(2, swarmer.damage);
        Target(swarmer);
        Assert.Equal(3, swarmer.damage);
        Assert.True(EngineHost.RunUntil(() => GameController.targetingAbility is TriggeredHeal, 10f));
        Tap("Done");
        Tap("Done");
        Assert.True(EngineHost.RunUntil(() => Game.combatPhase == CombatPhase.REVEAL, 10f), "the combat stalled at " + Game.combatPhase + " " + Player.Ready);
        NoErrors();
    }

    [Fact]
    public void BaseDamage_ASwarmerOverrunningAnEmptyLaneHitsTheBaseForOneMore()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        int baseHP = Game.baseHP;
        Tap("Done", 0f);
        Assert.True(EngineHost.RunUntil(() => swarmer.container != Hive, 10f));
        Assert.Equal(baseHP - swarmer.power - 1, Game.baseHP);
        NoErrors();
    }

    [Fact]
    public void Healing_TriageAndTheExMedBotsNanitesHealDamage()
    {
        StartSolo(CardID.MED_BAY);
        To(GamePhase.DEPLOY);
        Card exMedBot = Make(CardID.EX_MED_BOT, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done");
        Assert.True(EngineHost.RunUntil(() => GameController.targetingAbility is DmgOnTrigger, 10f));
        Tap("Done");
        Assert.True(EngineHost.RunUntil(() => GameController.targetingAbility is TriggeredHeal, 10f));
        Assert.Equal(2, exMedBot.damage);
        Target(exMedBot);
        Assert.Equal(1, exMedBot.damage);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        UseDivisionAbility(1);
        Target(exMedBot);
        Assert.Equal(0, exMedBot.damage);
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
        Assert.Equal(new[] { 2, 2 }, new[] { militia.power, militia.hp });
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.OVERSEER);
        var others = Hive.cards.Skip(1).ToList();
        Assert.All(others, c => Assert.Equal(1, c.power));
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Assert.Equal(3, Hive[0].power);
        Assert.All(others, c => Assert.Equal(2, c.power));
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
        UseAbility(militia);
        Target(ranger);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card swarmer = FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Done();
        Assert.True(EngineHost.RunUntil(() => Game.combatPhase == CombatPhase.REACTION, 10f));
        Assert.Equal(0, ranger.damage);
        Assert.True(militia.IsInTrash);
        UseDivisionAbility(2);
        Target(ranger);
        Done();
        Assert.True(EngineHost.RunUntil(() => swarmer.container != Hive, 10f));
        Assert.Equal(0, ranger.damage);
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
        Assert.Equal(5, ranger.hp);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.OVERSEER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        int hiveCards = Hive.Count;
        Tap("Done", 0f);
        Assert.True(EngineHost.RunUntil(() => ranger.isBurned, 10f));
        Assert.Equal(Limbo.instance.Container, ranger.container);
        Assert.True(armor.IsInTrash);
        Assert.Equal(hiveCards + 1, Hive.Count);
        Assert.Equal(CardID.GATHERER, Hive.cards.Last().id);
        NoErrors();
    }

    [Fact]
    public void Resurrection_AReviveBuffedMilitiaComesBackAtTheBackOfItsLane()
    {
        StartSolo(CardID.MED_BAY);
        To(GamePhase.DEPLOY);
        Card militia = Make(CardID.MILITIA, division.hand);
        Deploy(militia, Slot(1));
        UseDivisionAbility(3);
        Target(militia);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done", 0f);
        Assert.True(EngineHost.RunUntil(() => militia.container == Slot(4), 10f));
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
        Game.hiveDecks[0].AddCardID(CardID.GATHERER);
        int deck = Game.hiveDecks[0].cards.Count;
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        UseDivisionAbility(3);
        Target(ranger);
        Tap("Done");
        Assert.True(EngineHost.RunUntil(() => GameController.targetingAbility is MindControlAbility, 10f));
        Assert.Equal(1, ranger.damage);
        Assert.Equal(deck - 1, Game.hiveDecks[0].cards.Count);
        Target(swarmer);
        Assert.Equal(3, swarmer.damage);
        Tap("Done");
        Assert.True(EngineHost.RunUntil(() => Game.combatPhase == CombatPhase.REVEAL, 10f), "the combat stalled at " + Game.combatPhase + " " + Player.Ready);
        NoErrors();
    }

    [Fact]
    public void Spawn_ReinforcementsJoinTheHandAndADyingOverseerBringsAHiveCard()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        Assert.Equal(5, division.hand.cards.Concat(division.deck.cards).Count(c => c.id == CardID.MILITIA));
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand), shotgun = Make(CardID.MKIII_PLASMA_ARC_SHOTGUN, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(shotgun, Slot(1));
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        Card overseer = FrontHive(CardID.OVERSEER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        var before = Hive.cards.ToList();
        int deck = Game.hiveDecks[0].cards.Count;
        Tap("Done", 0f);
        Assert.True(EngineHost.RunUntil(() => overseer.container != Hive, 10f));
        Assert.Equal(before.Count, Hive.Count);
        Assert.DoesNotContain(Hive.cards.Last(), before, ReferenceEqualityComparer.Instance);
        Assert.Equal(deck - 1, Game.hiveDecks[0].cards.Count);
        NoErrors();
    }

    [Fact]
    public void ReturnToHandAndRecovery_MedBayRecoversARangerThatThenFallsBack()
    {
        StartSolo(CardID.MED_BAY);
        Card ranger = Make(CardID.RANGER);
        division.deck.Trash(ranger);
        Run(1f);
        UseDivisionAbility(4);
        Target(ranger);
        Target(ranger);
        Assert.Equal(division.hand, ranger.container);
        To(GamePhase.DEPLOY);
        Deploy(ranger, Slot(1));
        Assert.Equal(Slot(1), ranger.container);
        UseAbility(ranger);
        Assert.Equal(division.hand, ranger.container);
        NoErrors();
    }

    [Fact]
    public void DeployAndDraw_InsightDrawsACardAndAnAirborneRangerDropsWithItsGear()
    {
        StartSolo(CardID.PSYCHOGENICS_LAB);
        int hand = division.hand.Count;
        UseDivisionAbility(2);
        Target(division);
        Assert.Equal(hand + 1, division.hand.Count);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Card rifle = Make(CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, division.hand), armor = Make(CardID.TSP_LIFEGUARD_ARMOR, division.hand);
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.GATHERER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Deploy(ranger, Slot(1));
        Assert.True(GameController.targetingAbility is ParatrooperAbility);
        Target(rifle);
        Target(armor);
        Assert.Equal(new[] { 4, 5, 1 }, new[] { ranger.power, ranger.hp, ranger.armorValue });
        Assert.Equal(Slot(1), rifle.container);
        NoErrors();
    }

    [Fact]
    public void CostReduction_ProcurementMakesAMarketItemCostOneLessThisRound()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        Card item = Game.itemDecks[0].TopCard;
        int cost = item.cost;
        UseDivisionAbility(1);
        Target(item);
        Assert.Equal(cost - 1, item.cost);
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
        Card militia = Make(CardID.MILITIA, division.hand), medBot = Make(CardID.MED_BOT, Slot(2));
        Card telekinesis = Make(CardID.TELEKINESIS, division.hand);
        Deploy(militia, Slot(1));
        UseAbility(telekinesis);
        Target(militia);
        Target(medBot);
        Assert.Equal(new[] { Slot(2), Slot(1) }, new[] { militia.container, medBot.container });
        To(GamePhase.COMBAT, CombatPhase.COMBAT_START);
        FrontHive(CardID.SWARMER);
        To(GamePhase.COMBAT, CombatPhase.REACTION);
        Tap("Done", 0f);
        Assert.True(EngineHost.RunUntil(() => medBot.container == Slot(4), 10f));
        NoErrors();
    }

    [Fact]
    public void Equipment_ArmorAndAWeaponEquipARanger()
    {
        StartSolo(CardID.WEAPONS_RESEARCH);
        To(GamePhase.DEPLOY);
        Card ranger = Make(CardID.RANGER, division.hand);
        Card rifle = Make(CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, division.hand), armor = Make(CardID.TSP_LIFEGUARD_ARMOR, division.hand);
        Deploy(ranger, Slot(1));
        Deploy(rifle, Slot(1));
        Deploy(armor, Slot(1));
        Assert.Equal(new[] { rifle, armor }, ranger.equipment.Cast<Card>());
        Assert.Equal(new[] { 4, 5, 1 }, new[] { ranger.power, ranger.hp, ranger.armorValue });
        NoErrors();
    }
}
