// The host: the Unity player as a console program. It loads the first scene, runs frames and passes on the
// user's actions read from standard input, one a line:
//   tap <name or label>        taps the button (or object) of that name, or whose text says it; else the OnGUI
//                              button of that text ("<row's first text>/<button>" for one in a row)
//   dtap <name>                taps it twice at once: a double tap (a card's full zoom)
//   key <KeyCode>              presses a key (e.g. Escape)
//   type <field> <text>        taps an input field, erases it, types the text and presses Return
//   drag <from> <to>           drags one object onto another through the pointer
//   slide <slider> <value>     moves a slider (or the OnGUI slider of a row, named by its first text) to the value
//   remote <action>            the other side of the network (PhotonNetwork.StandIn), players known by their names:
//     list <slots> <difficulty> <expansion,...> <game name>   a remote commander's game is listed in the lobby
//     join <player>            a remote player joins my room      chat <player> <text>       its chat message
//     ready|cancel <player>    it readies, or no longer            division <player> <ID>     its division choice
//     leave <player>           it leaves the room                  drop                       the connection drops
//   wait <seconds>             lets the game run
//   show                       prints what the screen holds
//   prefs <key> ...            prints the numbers PlayerPrefs keeps under these keys (the stats: TotalGames Victories Losses)
//   push <payload>             delivers a push notification, its JSON payload, through Parse (as the push service does)
// A name may end in #n: the n-th object so named, the oldest first (e.g. HiveView/GATHERER*_CardView#1, a lane's
// front hive card).
// At the end of its input the app closes as Unity's does: OnApplicationQuit sent, PlayerPrefs saved.
// Options: --data <folder> (PlayerPrefs and the save file; default ./xenoshyft-data), --scene <first scene>,
// --platform <RuntimePlatform> (runs as that platform, e.g. Android; default LinuxPlayer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// Seconds of game time each action runs after it acts, before the next line is read.
    /// </summary>
    const float settle = 2f;

    static int Main(string[] args)
    {
        string data = "xenoshyft-data", scene = "OBBDownloader";
        // Options are read in pairs, so an option given last without a value is ignored, as are
        // unknown options. A platform name that RuntimePlatform lacks throws.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--scene") scene = args[i + 1];
            else if (args[i] == "--platform") Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1], true);
        }
        // The folder exists before PlayerPrefs and persistentDataPath point at it. Full paths keep
        // both fixed even if the working directory changes.
        Directory.CreateDirectory(data);
        PlayerPrefs.Folder = Path.GetFullPath(data);
        Application.persistentDataPath = Path.GetFullPath(data);
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        // The first scene gets the same settle time as an action before any input is read.
        EngineHost.Run(settle);

        string line;
        // Reading stops at end of input or when the game asks to quit. Either way Quit below runs.
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with '#' are skipped and not echoed.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // The echo shows which action produced the output that follows it.
            Console.WriteLine("> " + line);
            // The line is split only at its first space, so labels and typed text keep their
            // spaces.
            string[] parts = line.Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "tap": Tap(rest); break;
                // The first tap does not settle, so the second follows at once and the game sees a
                // double tap. The second tap is made only if the first found something.
                case "dtap": if (Tap(rest, false)) Tap(rest); break;
                // Key names are matched ignoring case. An unknown name throws and ends the
                // program.
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); EngineHost.Run(settle); break;
                case "type": TypeInto(rest); break;
                case "drag": Drag(rest); break;
                case "slide": Slide(rest); break;
                case "remote": Remote(rest); break;
                // Invariant culture makes "0.5" parse the same whatever the system locale.
                case "wait": EngineHost.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "show": Show(); break;
                // A key that PlayerPrefs doesn't hold prints 0.
                case "prefs": foreach (string key in rest.Split(' ')) Console.WriteLine(key + " = " + PlayerPrefs.GetInt(key)); break;
                case "push": Parse.ParsePush.Receive(rest); EngineHost.Run(settle); break;
                default: Console.WriteLine("? unknown action: " + parts[0]); break;
            }
        }
        EngineHost.Quit();
        return 0;
    }

    static IEnumerable<GameObject> Active()
    {
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy);
    }

    static string Label(GameObject go)
    {
        Text t = go.GetComponentInChildren<Text>();
        return t ? t.text : "";
    }

    // The newest active object that can be pressed, named so or labelled so; else any active object of that name,
    // one that the pointer can hit first. "Parent/Child" names an object by its parent too ("Ancestor/Parent/Child" by one
    // further up as well); '*' matches any text.
    static GameObject Find(string name)
    {
        // Highest instance ID first. '#n' counts from the other end (Reverse below), so #1 is the
        // lowest ID among the matches.
        var all = Active().OrderByDescending(g => g.GetInstanceID()).ToList();
        Match nth = Regex.Match(name, "#([0-9]+)$");
        // The '#n' suffix is removed before the path is split, so it applies to the whole path.
        if (nth.Success) name = name.Substring(0, nth.Index);
        int slash = name.LastIndexOf('/');
        // A leading '/' (slash at 0) gives no parent, and the leaf drops it.
        string parent = slash > 0 ? name.Substring(0, slash) : null, leaf = name.Substring(slash + 1);
        Func<GameObject, bool> named = g => Glob(g.name, leaf) && (parent == null || Under(g.transform.parent, parent.Split('/')));
        Func<GameObject, bool> pressable = g => g.GetComponent<IPointerClickHandler>() != null || g.GetComponent<IPointerDownHandler>() != null;
        // The count starts at 1. '#0' acts as '#1', and an n past the last match gives null.
        if (nth.Success) return all.Where(named).Reverse().Skip(int.Parse(nth.Groups[1].Value) - 1).FirstOrDefault();
        // Preference order: a pressable object by name, then a pressable object by label (only
        // without a parent path), then any object by name. OrderByDescending is stable, so among
        // equals the one with an enabled Collider wins and ID order is otherwise kept.
        return all.FirstOrDefault(g => pressable(g) && named(g))
            ?? all.FirstOrDefault(g => pressable(g) && parent == null && Glob(Label(g), leaf))
            ?? all.Where(named).OrderByDescending(g => g.GetComponent<Collider>() is Collider c && c.enabled).FirstOrDefault();
    }

    // The parent is named by the path's last part; parts before it name ancestors further up, in order.
    static bool Under(Transform t, string[] path)
    {
        // The path's last part must match the direct parent.
        if (!t || !Glob(t.name, path[path.Length - 1])) return false;
        for (int i = path.Length - 2; i >= 0; i--)
        {
            // Each earlier part matches the nearest ancestor above with that name; levels in
            // between are skipped.
            do t = t.parent; while (t && !Glob(t.name, path[i]));
            if (!t) return false;
        }
        return true;
    }

    static bool Glob(string s, string pattern)
    {
        // Escaping leaves '*' as the only wildcard. The whole name must match, ignoring case.
        return Regex.IsMatch(s, "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
    }

    static bool Tap(string name, bool settleAfter = true)
    {
        GameObject go = Find(name);
        int slash = name.LastIndexOf('/');
        // The OnGUI button is tried only when no object matched. The text before the last '/'
        // names its row.
        if (!go && GUI.Press(slash > 0 ? name.Substring(0, slash) : null, name.Substring(slash + 1)))
        {
            EngineHost.Frame();
            if (settleAfter) EngineHost.Run(settle);
            return true;
        }
        if (!go) { Console.WriteLine("? nothing to tap named " + name); return false; }
        // Down and up come in separate frames, so handlers see a press and then a release.
        // Clearing the pointer keeps later frames from hovering the object.
        Input.SetPointer(go);
        Input.PointerDown();
        EngineHost.Frame();
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        if (settleAfter) EngineHost.Run(settle);
        return true;
    }

    static void TypeInto(string rest)
    {
        string[] parts = rest.Split(' ', 2);
        if (!Tap(parts[0], false)) return;
        // One backspace is typed per character the field holds, erasing it first. With no
        // InputField, nothing is erased.
        InputField field = Find(parts[0]) is GameObject go ? go.GetComponent<InputField>() : null;
        Input.TypeText(new string('\b', field ? field.text.Length : 0) + (parts.Length > 1 ? parts[1] : ""));
        EngineHost.Frame();
        Input.PressKey(KeyCode.Return);
        EngineHost.Run(settle);
    }

    static void Slide(string rest)
    {
        // The last space separates the value, so a slider's name may contain spaces. With no
        // space, the value is 0.
        int space = rest.LastIndexOf(' ');
        string name = space > 0 ? rest.Substring(0, space) : rest;
        float value = space > 0 ? float.Parse(rest.Substring(space + 1), System.Globalization.CultureInfo.InvariantCulture) : 0f;
        if (Find(name) is GameObject go && go.GetComponent<Slider>() is Slider slider) slider.value = value;
        else if (GUI.Slide(name, value)) EngineHost.Frame();
        else { Console.WriteLine("? no slider named " + name); return; }
        EngineHost.Run(settle);
    }

    // The remote players of my room, by name.
    static readonly Dictionary<string, PhotonPlayer> remotes = new Dictionary<string, PhotonPlayer>();

    static void Remote(string rest)
    {
        string[] parts = rest.Split(' ', 3);
        string who = parts.Length > 1 ? parts[1] : "", text = parts.Length > 2 ? parts[2] : "";
        // Only list, join and drop accept a name not yet joined. For list, "who" holds the slot
        // count and is not checked.
        if (parts[0] != "list" && parts[0] != "join" && parts[0] != "drop" && !remotes.ContainsKey(who)) { Console.WriteLine("? no remote player named " + who); return; }
        try
        {
            switch (parts[0])
            {
                case "list":
                    // The line is split again into five parts, so the game name keeps its spaces.
                    // Expansion names are sent as their integer values joined by commas.
                    string[] game = rest.Split(' ', 5);
                    string expansions = string.Join(",", game[3].Split(',').Select(x => (int)Enum.Parse<ExpansionID>(x)));
                    PhotonNetwork.StandIn.AddListedRoom(game[4], int.Parse(game[1]), new ExitGames.Client.Photon.Hashtable { { "difficulty", (int)Enum.Parse<GameDifficulty>(game[2]) }, { "expansions", expansions } });
                    break;
                case "join":
                    PhotonPlayer joined = PhotonNetwork.StandIn.AddRemotePlayer(who);
                    // Null means refused, and the name is not recorded.
                    if (joined == null) Console.WriteLine("The server refuses " + who + ": the game is closed or full");
                    else remotes[who] = joined;
                    break;
                case "chat": PhotonNetwork.StandIn.Say(remotes[who], text); break;
                case "ready": PhotonNetwork.StandIn.SetReady(remotes[who], true); break;
                case "cancel": PhotonNetwork.StandIn.SetReady(remotes[who], false); break;
                case "division": PhotonNetwork.StandIn.SelectDivision(remotes[who], (int)Enum.Parse<CardID>(text)); break;
                // The name is forgotten, so later actions for it report no such player.
                case "leave": PhotonNetwork.StandIn.RemoveRemotePlayer(remotes[who]); remotes.Remove(who); break;
                case "drop": PhotonNetwork.StandIn.LoseConnection(); break;
                default: Console.WriteLine("? unknown remote action: " + parts[0]); return;
            }
        }
        catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException) { Console.WriteLine("? " + e.Message); return; }
        EngineHost.Run(settle);
    }

    static void Drag(string rest)
    {
        // Split on every space: names here can't contain spaces, and words past the second are
        // ignored.
        string[] parts = rest.Split(' ');
        GameObject from = Find(parts[0]), to = parts.Length > 1 ? Find(parts[1]) : null;
        if (!from || !to) { Console.WriteLine("? nothing to drag: " + rest); return; }
        Input.SetPointer(from);
        Input.PointerDown();
        EngineHost.Frame();
        // The pointer moves to the target while still down, and half a second runs before release
        // so drag handlers see the move.
        Input.SetPointer(to);
        EngineHost.Run(0.5f);
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        EngineHost.Run(settle);
    }

    // The active canvases and what they show: texts, buttons, toggles, sliders and input fields, indented by depth;
    // in a game, the board: phase, base, each division's xenosathem, hand, deck, lanes, and the market's top cards.
    static void Show()
    {
        // The board prints only once the first division has a lane, that is, in a game.
        if (Game.instance && Game.instance.divisions.Count > 0 && Game.instance.divisions[0].lane)
        {
            Console.WriteLine("[Board] " + Game.currentPhase + (Game.currentPhase == GamePhase.COMBAT ? "/" + Game.combatPhase : "")
                + " round " + Game.round + " wave " + Game.wave + " base HP " + Game.baseHP + (Player.Ready ? " ready" : ""));
            foreach (Division d in Game.instance.divisions)
            {
                Console.WriteLine("  " + d.id + " xenosathem " + d.Xenosathem + " hand [" + string.Join(", ", d.hand.cards.Select(Card)) + "] deck " + d.deck.Count + " trash " + d.deck.trash.Count);
                Console.WriteLine("    lane " + string.Join(" | ", d.lane.nortecSlots.Select(l => string.Join(", ", l.cards.Select(Card)))) + " || hive " + string.Join(", ", d.lane.hiveLane.cards.Select(Card)));
            }
            Console.WriteLine("  market " + string.Join(" ", Game.troopDecks.Concat(Game.itemDecks).Select(x => (x.TopCard ? x.TopCard.id.ToString() : "-") + " x" + x.Count)));
        }
        // Only root canvases are walked. Nested ones print inside their parent.
        foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>().Where(c => c.transform.parent == null || !c.transform.parent.GetComponentInParent<Canvas>()))
        {
            var shown = new StringWriter();
            Print(canvas.transform, 1, shown);
            // A canvas that prints nothing is left out.
            if (shown.ToString().Length > 0) Console.Write("[" + canvas.name + "]\n" + shown);
        }
        foreach (Camera cam in Object.FindObjectsOfType<Camera>())
        {
            foreach (Transform child in cam.transform)
            {
                if (child.gameObject.activeInHierarchy && child.GetComponent<CardView>() is CardView v && v.Card) Console.WriteLine("[" + cam.name + "] card " + v.Card.id);
            }
        }
        if (GUI.Rows.Count > 0) Console.Write("[OnGUI]\n" + string.Concat(GUI.Rows.Select(r => "  " + string.Join(" ", r) + "\n")));
        var sounds = Object.FindObjectsOfType<AudioSource>().Where(a => a.clip).Select(a => a.name + ": " + a.clip.name + " at " + a.volume.ToString("0.##")).ToList();
        if (sounds.Count > 0) Console.WriteLine("[Sound] " + string.Join(", ", sounds));
    }

    static string Card(Card c)
    {
        // Unrevealed cards print "?". Troops and hive cards show power and remaining hp; only
        // revealed cards list equipment. E.g. power 3, hp 5, damage 2, one item → "id 3/3 +item".
        return !c ? "-" : !c.revealed ? "?" : c.id + (c.type == CardType.TROOP || c.type == CardType.HIVE ? " " + c.power + "/" + (c.hp - c.damage) : "")
            + string.Concat(c.equipment.Select(e => " +" + e.id));
    }

    static void Print(Transform t, int depth, TextWriter output)
    {
        foreach (Transform child in t)
        {
            GameObject go = child.gameObject;
            // An inactive child is skipped with its whole subtree.
            if (!go.activeInHierarchy) continue;
            string pad = new string(' ', depth * 2), what = null;
            if (go.GetComponent<Button>() is Button b) what = "(" + go.name + ")" + (b.interactable ? "" : " disabled");
            else if (go.GetComponent<Toggle>() is Toggle tg) what = "[" + (tg.isOn ? "x" : " ") + "] " + go.name;
            else if (go.GetComponent<Slider>() is Slider s) what = go.name + " = " + s.value.ToString("0.##");
            else if (go.GetComponent<InputField>() is InputField f) what = go.name + ": \"" + f.text + "\"";
            else if (go.GetComponent<CardView>() is CardView v && v.Card) what = "card " + v.Card.id;
            else if (go.GetComponent<Text>() is Text x && x.text.Length > 0 && !go.transform.parent.GetComponent<Selectable>()) what = "\"" + x.text + "\"";
            else if (child.childCount > 0 && go.transform is RectTransform && (depth == 1 || depth == 2 && !go.GetComponent<UIBehaviour>())) what = go.name + ":";
            if (what != null) output.WriteLine(pad + what + (go.GetComponent<Button>() && Label(go).Length > 0 ? " \"" + Label(go) + "\"" : ""));
            // Children of an unprinted object keep its depth, so indentation follows printed
            // nesting only.
            Print(child, what != null ? depth + 1 : depth, output);
        }
    }
}
