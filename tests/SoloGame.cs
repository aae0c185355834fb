using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

// Drives a solo game as its user does: through the menus, then taps and drags on the board through the pointer.
// Names are the example's: "Ancestor/Parent/Child" (the child's parent, then any ancestor above it), '*' any text.
// PlayRound plays every division's round with a plain line of play (resources, buys, deploys, equipment, discards).
// `actions` keeps what was done as lines of an example script; with the example's settle (2s) and start (its first
// scene, 2s), the script repeats the run (example/solo*.txt, resume.txt, continue.txt were recorded so).
public abstract class SoloGameTest : EngineTest
{
    protected readonly List<string> actions = new List<string>();

    protected static Game game { get { return Game.instance; } }
    protected static List<Division> Divisions { get { return Game.instance.divisions; } }

    // The game time each action lets pass after it (the example's is 2 seconds: with it a run here repeats there).
    protected float settle = 1f;

    // Starts the app and a solo game through the menus (see NewSoloGame).
    protected void StartSoloGame(GameDifficulty difficulty, params CardID[] divisions)
    {
        StartApp();
        NewSoloGame(difficulty, divisions);
    }

    // From the main menu: sets combat to run on its own, and starts a solo game of these divisions; runs until the first
    // ACQUIRE.
    protected void NewSoloGame(GameDifficulty difficulty, params CardID[] divisions)
    {
        foreach (string name in new[] { "OPTIONS", "AutoSkipCombat", "BACK", "PLAY", "SOLO PLAY", difficulty.ToString(), "OK" }) Press(name);
        for (int i = 0; i < divisions.Length; i++)
        {
            // Slot 1 is open from the start. Each later slot is opened by its SlotButton before a
            // division is chosen for it.
            if (i > 0) Press("Slot" + (i + 1) + "/SlotButton");
            Press("Slot" + (i + 1) + "/Division");
            // CardID names use underscores and the menus use spaces, so WEAPONS_RESEARCH is tapped
            // as "WEAPONS RESEARCH".
            Press(divisions[i].ToString().Replace('_', ' '));
            Press("SELECT");
        }
        Press("START GAME");
        RunUntilPhase(GamePhase.ACQUIRE);
    }

    // The newest active object of that name path that takes a tap; else one that the pointer can hit (as the example finds).
    protected static GameObject At(string path)
    {
        string[] parts = path.Split('/');
        // Candidates must match the whole path. Picking among them is done below.
        var named = Active().Where(g => g.activeInHierarchy && Named(g, parts)).ToList();
        Func<GameObject, bool> pressable = g => g.GetComponent<IPointerClickHandler>() != null || g.GetComponent<IPointerDownHandler>() != null;
        // Preference order: a matching object that takes a tap; else, for a one-part path only, a
        // tappable object whose label matches; else a matching object, those with an enabled
        // collider first. OrderByDescending puts true before false.
        return named.FirstOrDefault(pressable)
            ?? (parts.Length == 1 ? Active().FirstOrDefault(g => g.activeInHierarchy && pressable(g) && Glob(Label(g), path)) : null)
            ?? named.OrderByDescending(g => g.GetComponent<Collider>() is Collider c && c.enabled).FirstOrDefault();
    }

    static bool Named(GameObject g, string[] parts)
    {
        // The last part must match the object itself and the one before it its direct parent.
        if (!Glob(g.name, parts[parts.Length - 1])) return false;
        Transform t = g.transform.parent;
        if (parts.Length > 1 && !(t && Glob(t.name, parts[parts.Length - 2]))) return false;
        // Earlier parts are matched from right to left, each against some ancestor above the one
        // matched before. Gaps between them are allowed.
        for (int i = parts.Length - 3; i >= 0; i--)
        {
            // The do-while always climbs at least one level, so two parts never match the same
            // transform.
            do t = t.parent; while (t && !Glob(t.name, parts[i]));
            if (!t) return false;
        }
        return true;
    }

    static bool Glob(string s, string pattern)
    {
        // Matches the whole string, ignoring case. Escape turns '*' into "\*", which becomes ".*",
        // and every other character is taken literally: "slot*" matches "Slot2".
        return Regex.IsMatch(s, "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
    }

    static string Label(GameObject g)
    {
        // With no Text below it the label is "", which only "" or "*" can match.
        return g.GetComponentInChildren<UnityEngine.UI.Text>() is UnityEngine.UI.Text t ? t.text : "";
    }

    // The shortest name path that finds an object like this one (same name, same parent): its name (a card's with its
    // container's), with its parent's, then with one ancestor above that. With several divisions, a hand's or lane's
    // holder (Hand1 the active division's, Lane1.., CombatHolder0.. in combat order) comes first.
    protected static string PathOf(GameObject g)
    {
        Transform parent = g.transform.parent;
        var paths = new List<string>();
        // Holder paths are tried only with several divisions, since only then can two hands or
        // lanes hold objects of the same name.
        for (Transform t = parent; t && Game.instance && Divisions.Count > 1; t = t.parent)
            if (Regex.IsMatch(t.name, "^(Hand|Lane)[1-4]$|^CombatHolder[0-3]$|^DivisionPanels$")) paths.Add(t.name + (t == parent ? "" : "/" + parent.name) + "/" + g.name);
        // A card is never named by itself; its paths always include its container.
        if (!g.GetComponent<CardView>()) paths.Add(g.name);
        if (parent)
        {
            paths.Add(parent.name + "/" + g.name);
            // Each ancestor in turn, nearest first, so the last path added is the longest.
            for (Transform t = parent.parent; t; t = t.parent) paths.Add(t.name + "/" + parent.name + "/" + g.name);
        }
        // Keeps the first path that At resolves back to an object of the same name and parent. If
        // none does, the longest is used.
        return paths.FirstOrDefault(p => At(p) is GameObject found && found.name == g.name && found.transform.parent == parent) ?? paths.Last();
    }

    // Taps a button or object by name path or label, as the user does.
    protected void Press(string name)
    {
        GameObject go = At(name);
        // Checked before Record, so a failed lookup leaves no line in the script.
        Assert.True(go != null, "nothing to tap named " + name);
        Record("tap " + name);
        Click(go, settle);
    }

    protected void Press(GameObject go)
    {
        Record("tap " + PathOf(go));
        Click(go, settle);
    }

    // Drags one object onto another through the pointer.
    protected void Drag(GameObject from, GameObject to)
    {
        Assert.True(from && to, "nothing to drag");
        Record("drag " + PathOf(from) + " " + PathOf(to));
        Input.SetPointer(from);
        // One frame after pointer-down, so the press is taken before the pointer moves.
        Input.PointerDown();
        EngineHost.Frame();
        Input.SetPointer(to);
        // Half a second over the target so the drag follows the pointer there before it is
        // released.
        Run(0.5f);
        Input.PointerUp();
        EngineHost.Frame();
        // The pointer is cleared before the settle, so the settle runs with the pointer over
        // nothing.
        Input.SetPointer(null);
        Run(settle);
    }

    protected void Drag(Card card, CardContainer to) { Drag(card.view.gameObject, to.view.gameObject); }

    // A card's active ability: full zoom by a double tap, then its ability button.
    protected void UseAbility(Card card)
    {
        DoubleTap(card.view.gameObject);
        Press("AbilityButton");
    }

    protected void DoubleTap(GameObject go)
    {
        Record("dtap " + PathOf(go));
        // The first tap lets no time pass, so both taps land together and count as a double tap.
        // The script records them as one "dtap" line.
        Click(go, 0f);
        Click(go, settle);
    }

    // Answers what the game asks on its own (a triggered ability's targets, an optional resolution): the first target it
    // can take when it must have one, else DONE (none); the first answer.
    protected void Answer()
    {
        // At most six answers, so a prompt that keeps coming back cannot hold the test forever.
        for (int i = 0; i < 6 && (GameController.targetingAbility || GameController.optionalResolution); i++)
        {
            Ability a = GameController.targetingAbility;
            // Only a mandatory ability is given a target; an optional one is answered with DONE.
            Card target = a && a.mandatory ? Card.cards.FirstOrDefault(c => c && c.view && c.view.gameObject.activeInHierarchy && a.CanTarget(c)) : null;
            // An optional resolution is answered before any targeting.
            if (GameController.optionalResolution) Press("Answer1");
            else if (target) Press(target.view.gameObject);
            else Press("Done");
        }
    }

    // Taps DONE, and CONFIRM when a warning asks.
    protected void Done()
    {
        Answer();
        Press("Done");
        // CONFIRM only when a dialog titled WARNING is open. With no warning, DONE alone goes on.
        if (Object.FindObjectsOfType<DialogBox>().Any(d => d.title.text == "WARNING")) Press("CONFIRM");
    }

    // Runs until the phase or the game's end, then lets the phase settle.
    protected void RunUntilPhase(GamePhase phase, float maxSeconds = 600f)
    {
        RunUntil(() => Game.currentPhase == phase || Game.currentPhase == GamePhase.GAME_OVER, phase.ToString(), maxSeconds);
    }

    // Runs until the condition holds, then to the next whole second past a settle (as a "wait" line of the example).
    protected void RunUntil(Func<bool> condition, string what, float maxSeconds = 600f)
    {
        float start = Time.time;
        Assert.True(EngineHost.RunUntil(condition, maxSeconds),
            "no " + what + " in " + maxSeconds + "s; at " + Game.currentPhase + "/" + Game.combatPhase + " round " + Game.round);
        // Whole seconds, as in the script's "wait" lines. Met after 3.4s with settle 1: wait =
        // ceil(4.4) = 5, so time runs on to start + 5.
        int wait = Mathf.CeilToInt(Time.time - start + settle);
        Run(start + wait - Time.time);
        Record("wait " + wait);
    }

    protected void Record(string line) { actions.Add(line); }

    // What the social platform (Google Play Games) keeps: achievement id -> percent reported.
    protected static Dictionary<string, double> Reported()
    {
        var kept = new Dictionary<string, double>();
        // Returns what the callback has filled in by the time LoadAchievements returns.
        Social.LoadAchievements(all => { foreach (UnityEngine.SocialPlatforms.IAchievement a in all) kept[a.id] = a.percentCompleted; });
        return kept;
    }

    // Makes a division the active one (its hand and xenosathem used for buying) by tapping its panel.
    protected void MakeActive(Division d)
    {
        Answer();
        // Answers pending prompts first. No tap and no line when the division is already active.
        if (Division.activeDivision == d) return;
        Record("# " + d.title + ": its panel makes it the active division");
        Press(Object.FindObjectsOfType<DivisionPanel>().First(p => p.Division == d).gameObject);
        Assert.Equal(d, Division.activeDivision);
    }

    protected static List<Card> Troops(Division d)
    {
        // Only the front card of each slot counts. An empty slot gives null, which the filter
        // drops.
        return d.lane.nortecSlots.Select(s => s[0]).Where(c => c && c.type == CardType.TROOP).ToList();
    }

    protected static IEnumerable<Card> Hand(Division d, CardType type)
    {
        return d.hand.cards.Where(c => c.type == type).ToList();
    }

    protected static Card Market(CardID id)
    {
        // Only the cards on top of the market decks can be bought; First throws when none has this
        // id.
        return Game.troopDecks.Concat(Game.itemDecks).Select(d => d.TopCard).First(c => c && c.id == id);
    }

    // A plain line of play for one round, from ACQUIRE to the next round's ACQUIRE or the game's end.
    protected void PlayRound()
    {
        int round = Game.round;
        Record("# round " + round + ": ACQUIRE");
        foreach (Division d in Divisions.ToList()) Acquire(d);
        Done();
        RunUntilPhase(GamePhase.DEPLOY);
        Record("# DEPLOY");
        foreach (Division d in Divisions.ToList()) Deploy(d);
        Done();
        Record("# COMBAT");
        RunUntil(() => Game.currentPhase != GamePhase.COMBAT && Game.currentPhase != GamePhase.DEPLOY, "the end of combat");
        if (Game.currentPhase == GamePhase.WRAP_UP)
        {
            Record("# WRAP_UP");
            foreach (Division d in Divisions.ToList()) WrapUp(d);
            // The divisions' wrap-up may already have ended the phase or readied the player. DONE
            // only when neither happened.
            if (Game.currentPhase == GamePhase.WRAP_UP && !Player.Ready) Done();
        }
        // && binds tighter than ||: the next round's ACQUIRE, or the game's end.
        RunUntil(() => Game.round > round && Game.currentPhase == GamePhase.ACQUIRE || Game.currentPhase == GamePhase.GAME_OVER, "round " + (round + 1));
    }

    protected void Acquire(Division d)
    {
        MakeActive(d);
        foreach (Card c in Hand(d, CardType.RESOURCE)) Drag(c, d.lane.nortecSlots[0]);
        // Stops when nothing is chosen, or when the same card is chosen twice in a row, meaning
        // the last buy did not go through.
        for (Card buy = ChooseBuy(d), last = null; buy && buy != last; last = buy, buy = ChooseBuy(d)) Drag(buy, d.hand);
    }

    /// <summary>
    /// Power 3, HP 2 and first strike: 3 + 2 + 2 = 7.
    /// </summary>
    static int Worth(Card c) { return c.power + c.hp + (c.firstStriker ? 2 : 0); }

    static bool Has(Card troop, ItemTrait trait)
    {
        return troop.equipment.Any(e => e.traits.Contains(trait));
    }

    // In turn: a first striker, a weapon for it, the next first striker, armor, and so on for four; else a troop while
    // there are fewer than four; else other equipment for a troop without it.
    protected static Card ChooseBuy(Division d)
    {
        var troops = Troops(d).Concat(Hand(d, CardType.TROOP)).ToList();
        var items = troops.SelectMany(t => t.equipment).Concat(Hand(d, CardType.ITEM).Cast<ItemCard>()).ToList();
        // The first three troop decks are never bought from. Only affordable, playable top cards
        // count.
        var market = Game.troopDecks.Skip(3).Concat(Game.itemDecks).Select(x => x.TopCard).Where(c => c && c.cost <= d.Xenosathem && c.CanPlay).ToList();
        int leaders = troops.Count(t => t.firstStriker), weapons = items.Count(i => i.IsWeapon), armor = items.Count(i => i.IsArmor);
        var wants = new List<Func<Card, bool>>();
        // Wants go in rounds, one per level up to four. With one first striker and no weapon or
        // armor the order is weapon, armor, first striker, weapon, armor, …
        for (int i = 0; i < 4; i++)
        {
            if (leaders <= i) wants.Add(c => c.type == CardType.TROOP && c.firstStriker);
            if (weapons <= i) wants.Add(c => c is ItemCard item && item.IsWeapon);
            if (armor <= i) wants.Add(c => c is ItemCard item && item.IsArmor);
        }
        if (troops.Count < 4) wants.Add(c => c.type == CardType.TROOP);
        // Equipment that at least one troop does not already carry, compared by id.
        wants.Add(c => c is ItemCard item && item.IsEquipment && troops.Any(t => !t.equipment.Any(e => e.id == item.id)));
        // The first want that any market card meets; within it, the highest power + HP. Null when
        // no want is met.
        return wants.Select(want => market.Where(want).OrderByDescending(c => c.power + c.hp).FirstOrDefault()).FirstOrDefault(c => c);
    }

    // Damaged rangers fall back (healed); troops into the lane, the strongest at the front (at most three without first
    // strike, so that the lane keeps room); weapons and armor onto the front troops.
    protected void Deploy(Division d)
    {
        MakeActive(d);
        // Listed first, since each use of the ability takes a troop out of the lane.
        foreach (Card t in Troops(d).Where(t => t.damage > 0 && t.activeAbility is ReturnToHand && t.activeAbility.CanBePlayed).ToList())
            UseAbility(t);
        foreach (Card t in Hand(d, CardType.TROOP).OrderByDescending(Worth))
        {
            // Hand troops come strongest first. The loop ends at four troops, or at a troop
            // without first strike once three without it stand.
            if (Troops(d).Count == 4 || !t.firstStriker && Troops(d).Count(x => !x.firstStriker) >= 3) break;
            // The first slot that is empty, holds no troop, or holds a weaker troop. Else the
            // first slot without a troop.
            LaneSlot front = d.lane.nortecSlots.FirstOrDefault(s => !s[0] || s[0].type != CardType.TROOP || Worth(s[0]) < Worth(t));
            Drag(t, front ?? d.lane.nortecSlots.First(s => !s[0] || s[0].type != CardType.TROOP));
            Answer();
        }
        // Weapons before armor: true sorts first.
        foreach (ItemCard item in Hand(d, CardType.ITEM).Cast<ItemCard>().Where(i => i.IsEquipment).OrderByDescending(i => i.IsWeapon).ToList())
        {
            // The first troop that lacks each weapon or armor trait the item has. An item with
            // neither trait goes on the first troop.
            Card troop = Troops(d).FirstOrDefault(t => !item.traits.Any(x => (x == ItemTrait.WEAPON || x == ItemTrait.ARMOR) && Has(t, x)));
            if (troop) Drag(item, troop.container);
        }
    }

    protected void WrapUp(Division d)
    {
        // An empty hand leaves the active division and the script unchanged.
        if (d.hand.Count == 0) return;
        MakeActive(d);
        foreach (Card c in d.hand.cards.ToList()) Drag(c, d.deck);
    }
}
