using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The tutorial, driven as its user does: from the main menu's TUTORIAL button through the steps of the Tutorial
// scene's TutorialController (NEXT, DONE, drags and taps on the board) to its end dialog.
public class TutorialTests : EngineTest
{
    static TutorialController Tutorial { get { return Object.FindObjectOfType<TutorialController>(); } }

    /// <summary>
    /// Steps are told apart by their text only, so two steps with the same text match each other.
    /// </summary>
    static string Step(int index) { return Tutorial.steps[index].text; }

    void StartTutorial()
    {
        StartApp();
        Tap("TUTORIAL");
        // Waits up to 30 seconds for the scene to load, show step 0 and reach ACQUIRE.
        Assert.True(EngineHost.RunUntil(() => Tutorial && Tutorial.tutorialText.text == Step(0) && Game.currentPhase == GamePhase.ACQUIRE, 30f), "the tutorial did not start");
    }

    // Runs until the tutorial shows this step, and a second more (a hive card turning over takes that long).
    static void Until(int step)
    {
        // The message names the text shown, so a failure shows where the tutorial stopped.
        Assert.True(EngineHost.RunUntil(() => Tutorial.tutorialText.text == Step(step), 20f), "step " + step + " did not come: " + Tutorial.tutorialText.text);
        Run(1f);
    }

    // A board object by its name path, as the example names it: "Ancestor/Parent/Child" ('*' any text).
    static GameObject At(string path)
    {
        string[] parts = path.Split('/');
        // Regex.Escape turns '*' into "\*", which becomes ".*", and the anchors make the whole
        // name match: "MED_BAY*_CardView" takes "MED_BAY_12_CardView".
        Func<string, string, bool> glob = (s, p) => Regex.IsMatch(s, "^" + Regex.Escape(p).Replace("\\*", ".*") + "$");
        Func<GameObject, bool> named = g =>
        {
            Transform t = g.transform;
            // The last part must be the object's own name.
            if (!glob(t.name, parts[parts.Length - 1])) return false;
            // The part before it must be the direct parent; an object with no parent fails here.
            if (parts.Length > 1 && !((t = t.parent) && glob(t.name, parts[parts.Length - 2]))) return false;
            for (int i = parts.Length - 3; i >= 0; i--)
            {
                do t = t.parent; while (t && !glob(t.name, parts[i]));
                if (!t) return false;
            }
            return true;
        };
        GameObject found = Active().Where(g => g.activeInHierarchy && named(g))
            .OrderByDescending(g => g.GetComponent<Collider>() is Collider c && c.enabled).FirstOrDefault();
        Assert.True(found != null, "nothing named " + path);
        return found;
    }

    static void Touch(string path, float settle = 1.5f)
    {
        Click(At(path), settle);
    }

    static void DoubleTap(string path)
    {
        // No settle after the first touch, so both touches land as one double tap.
        Touch(path, 0f);
        Touch(path);
    }

    static void Drag(string from, string to)
    {
        GameObject a = At(from), b = At(to);
        Input.SetPointer(a);
        Input.PointerDown();
        // One frame with the pointer down on the card before it moves to the target.
        EngineHost.Frame();
        Input.SetPointer(b);
        Run(0.5f);
        Input.PointerUp();
        EngineHost.Frame();
        // Clears the pointer so later frames hover over nothing.
        Input.SetPointer(null);
        Run(1.5f);
    }

    // Keeps each text the tutorial shows, in order.
    class StepWatch : MonoBehaviour
    {
        public readonly List<string> shown = new List<string>();

        /// <summary>
        /// Runs after the frame's updates, so it sees the text set in that frame.
        /// </summary>
        void LateUpdate()
        {
            TutorialController t = FindObjectOfType<TutorialController>();
            // Empty text and a repeat of the last entry are skipped, so two adjacent steps with
            // the same text count once.
            if (t && t.tutorialText.text.Length > 0 && (shown.Count == 0 || shown[shown.Count - 1] != t.tutorialText.text))
                shown.Add(t.tutorialText.text);
        }
    }

    [Fact]
    public void TheTutorialButtonStartsTheTutorialGameAtItsFirstStep()
    {
        StartTutorial();

        Assert.IsType<TutorialGame>(Game.instance);
        Assert.Equal(GameStartMode.TUTORIAL, Game.gameStartMode);
        Assert.Equal(new[] { CardID.MED_BAY }, Game.instance.divisions.Select(d => d.id));
        Assert.Equal(GamePhase.ACQUIRE, Game.currentPhase);
        // The full run checks that all 50 steps show, in order.
        Assert.Equal(50, Tutorial.steps.Count);
        // the fixed decks: the tutorial's hand and deck, its weapon and armor markets, the hive cards on top
        Assert.Equal(new[] { CardID.MILITIA, CardID.MILITIA, CardID.XENOSATHEM, CardID.XENOSATHEM, CardID.XENOSATHEM, CardID.XENOSATHEM, CardID.XENOSATHEM },
            Division.activeDivision.hand.cards.Select(c => c.id));
        Assert.Equal(6, Division.activeDivision.deck.Count);
        Assert.Equal(new[] { CardID.MKIII_PLASMA_ARC_SHOTGUN, CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE, CardID.TSP_LIFEGUARD_ARMOR },
            Game.itemDecks.Skip(1).Take(3).Select(d => d.TopCard.id));
        Assert.Equal(new[] { CardID.GATHERER, CardID.GATHERER, CardID.SMOKER, CardID.OVERSEER, CardID.SWARMER },
            Enumerable.Reverse(Game.hiveDecks[0].cards).Take(5));
        Assert.True(Tutorial.btNext.gameObject.activeInHierarchy);
        // At step 0 the hand is shown but cannot be played.
        Assert.All(Division.activeDivision.hand.cards, c => Assert.False(c.view.interactable));
        NoErrors();
    }

    [Fact]
    public void AStepThatCompletesOnItsTriggerMovesToTheNext()
    {
        StartTutorial();
        for (int i = 0; i < 5; i++) Tap("Next");
        Assert.Equal(Step(5), Tutorial.tutorialText.text);

        DoubleTap("MED_BAY*_CardView");
        Assert.Equal(Step(6), Tutorial.tutorialText.text);
        Touch("MED_BAY*_CardView");
        DoubleTap("Items1_View/MED_PACK*_CardView");
        Touch("Items1_View/MED_PACK*_CardView");
        Assert.Equal(Step(9), Tutorial.tutorialText.text);

        // playing Xenosathem completes step 9 on its fifth card only
        for (int i = 0; i < 4; i++) Drag("HandView(Clone)/XENOSATHEM*_CardView", "Slot1");
        // Four cards are not enough; the step waits for the fifth.
        Assert.Equal(Step(9), Tutorial.tutorialText.text);
        Drag("HandView(Clone)/XENOSATHEM*_CardView", "Slot1");
        Assert.Equal(Step(10), Tutorial.tutorialText.text);
        Assert.Equal(5, Division.activeDivision.Xenosathem);

        // "zoom in" waits on a zoom out, and completes once the camera is down from its top view to 250
        Tap("Next");
        Tap("Next");
        Key(KeyCode.Q);
        Assert.Equal(Step(12), Tutorial.tutorialText.text);
        // Capped at 40 taps, so a zoom that never completes fails the next assert instead of
        // running forever.
        for (int i = 0; i < 40 && Tutorial.tutorialText.text == Step(12); i++) Key(KeyCode.E);   // each tap zooms a little
        Assert.Equal(Step(13), Tutorial.tutorialText.text);
        // The step completes only once the camera is at height 250 or lower.
        Assert.True(GameController.instance.gameCamera.transform.position.y <= 250);
        NoErrors();
    }

    [Fact]
    public void ASkippableStepMovesOnWithNextAndOthersWaitForTheirAction()
    {
        StartTutorial();
        Assert.False(GameController.instance.enabled);
        Tap("Next");
        Assert.Equal(Step(1), Tutorial.tutorialText.text);
        for (int i = 1; i < 5; i++) Tap("Next");
        Assert.Equal(Step(5), Tutorial.tutorialText.text);

        // a step that waits for its trigger has no NEXT, and hands the board back to the player
        Assert.False(Tutorial.btNext.gameObject.activeInHierarchy);
        Assert.True(GameController.instance.enabled);
        // Five idle seconds must not move a step that waits for its trigger.
        Run(5f);
        Assert.Equal(Step(5), Tutorial.tutorialText.text);
        NoErrors();
    }

    [Fact]
    public void EveryStepLeadsToTheEndDialogWhoseExitReturnsToTheMainMenu()
    {
        StartTutorial();
        StepWatch watch = new GameObject("StepWatch").AddComponent<StepWatch>();

        // round 1, ACQUIRE: the division and an item up close, Xenosathem, the camera, buying
        for (int i = 0; i < 5; i++) Tap("Next");
        DoubleTap("MED_BAY*_CardView");
        Touch("MED_BAY*_CardView");
        DoubleTap("Items1_View/MED_PACK*_CardView");
        Touch("Items1_View/MED_PACK*_CardView");
        for (int i = 0; i < 5; i++) Drag("HandView(Clone)/XENOSATHEM*_CardView", "Slot1");
        Tap("Next");
        Tap("Next");
        for (int i = 0; i < 40 && Tutorial.tutorialText.text == Step(12); i++) Key(KeyCode.E);
        Drag("Items1_View/MED_PACK*_CardView", "HandView(Clone)");
        Drag("Troops1_View/RANGER*_CardView", "HandView(Clone)");
        Drag("Items2_View/MKIII*_CardView", "HandView(Clone)");
        Tap("Done");
        // DEPLOY
        Until(17);
        Drag("HandView(Clone)/RANGER*_CardView", "Slot1");
        Drag("HandView(Clone)/MKIII*_CardView", "Slot1");
        Drag("HandView(Clone)/MILITIA*_CardView", "Slot2");
        Drag("HandView(Clone)/MILITIA*_CardView", "Slot3");
        Tap("Next");
        Tap("Next");
        // COMBAT: two Gatherers, a Med Pack, the shotgun against the Smoker's reveal
        for (int i = 0; i < 3; i++) Tap("Done");
        Until(24);
        Tap("Done");
        Touch("Slot1");
        Drag("HandView(Clone)/MED_PACK*_CardView", "Slot1");
        Touch("RANGER*_CardView");
        Tap("Next");
        Tap("Done");
        Until(29);
        Tap("Next");
        Tap("Next");
        Touch("Slot1");
        DoubleTap("MKIII*_CardView");
        Tap("AbilityButton");
        Touch("SMOKER*_CardView");
        Tap("Next");
        Tap("Done");
        Tap("Done");
        Until(38);
        Tap("Next");
        Tap("Done");
        Until(41);
        // The number of Done taps here varies, so it taps every two seconds until step 41 passes.
        while (Tutorial.tutorialText.text == Step(41))
        {
            Tap("Done");
            Run(2f);
        }
        // round 2: Weapons Research joins; the armor for the ally, a Med Pack in combat
        Until(42);
        Tap("Next");
        for (int i = 0; i < 3; i++) Drag("Hand1/HandView(Clone)/XENOSATHEM*_CardView", "Slot1");
        Drag("Items4_View/TSP*_CardView", "Hand1/HandView(Clone)");
        Tap("Done");
        Until(45);
        Drag("Hand1/HandView(Clone)/MILITIA*_CardView", "CombatHolder1/*/Slot1");
        Drag("Hand1/HandView(Clone)/MILITIA*_CardView", "CombatHolder1/*/Slot2");
        Tap("Next");
        Drag("Hand1/HandView(Clone)/TSP*_CardView", "CombatHolder0/*/Slot1");
        Tap("Done");
        Tap("Done");
        Until(49);
        Touch("Slot1");
        Drag("Hand1/HandView(Clone)/MED_PACK*_CardView", "Slot1");
        Touch("CombatHolder0/*/MILITIA*_CardView");

        // Every step appears once and in order, none skipped.
        Assert.Equal(Tutorial.steps.Select(s => s.text), watch.shown);
        VictoryDialog end = Dialog<VictoryDialog>();
        Assert.StartsWith("You have completed the tutorial.", end.text.text);
        Tap("EXIT TUTORIAL");
        Assert.True(EngineHost.RunUntil(() => ActiveMenu == "MainMenu", 10f), "the main menu did not come back");
        // Leaving the tutorial destroys its controller.
        Assert.Null(Tutorial);
        // No network room may stay open after the tutorial.
        Assert.Null(PhotonNetwork.room);
        NoErrors();
    }
}
