using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a clean engine with its own PlayerPrefs and save folders, and keeps what the game logs.
// The app is started as the player starts it, and driven through the pointer and keys as a user drives it.
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// A new folder for each test keeps saves and PlayerPrefs from leaking between tests.
    /// </summary>
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "xenotest-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> log = new List<string>();

    protected EngineTest()
    {
        Directory.CreateDirectory(folder);
        PlayerPrefs.Folder = folder;
        Application.persistentDataPath = folder;
        // Other log types carry their type as a prefix, which is what NoErrors looks for.
        Debug.Output = (type, text) => log.Add(type == LogType.Log ? text : type + ": " + text);
        Restart();
    }

    public virtual void Dispose()
    {
        // The engine is reset before the folder goes, so nothing writes into it after the delete.
        EngineHost.Reset();
        Directory.Delete(folder, true);
    }

    // A fresh process: no objects, the game's static fields back to their first values, PlayerPrefs read again.
    protected void Restart()
    {
        EngineHost.Reset();
        foreach (Type t in typeof(Game).Assembly.GetTypes())
        {
            // Static fields of an open generic type cannot be set, so those types are skipped.
            if (t.ContainsGenericParameters) continue;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constants and readonly fields keep their values; every other static field goes
                // back to its default.
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            // Types without a static initializer keep the defaults set above.
            if (t.TypeInitializer == null) continue;
            // The initializer is called through an emitted method with visibility checks skipped,
            // so private initializers run again and reassign readonly fields too.
            var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, t.Module, true);
            ILGenerator il = rerun.GetILGenerator();
            il.Emit(OpCodes.Call, t.TypeInitializer);
            il.Emit(OpCodes.Ret);
            rerun.Invoke(null, null);
        }
        // PlayerPrefs are read again only after the statics are reset, so nothing stale overwrites
        // them.
        PlayerPrefs.Reload();
    }

    // Loads the first scene and runs until the main menu shows.
    protected void StartApp()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("OBBDownloader");
        Assert.True(EngineHost.RunUntil(() => ActiveMenu == "MainMenu", 10f), "the main menu did not show");
        Run(1f);
    }

    protected static void Run(float seconds) { EngineHost.Run(seconds); }

    protected static string ActiveMenu
    {
        // Null when no menu exists.
        get { return Object.FindObjectsOfType<Menu>().Select(m => m.name).LastOrDefault(); }
    }

    protected static IEnumerable<GameObject> Active()
    {
        // Highest instance ID first; Find and Dialog take the first match in this order.
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).OrderByDescending(g => g.GetInstanceID());
    }

    // The newest active object that takes a tap, named so or labelled so.
    protected static GameObject Find(string name)
    {
        Func<GameObject, bool> pressable = g => g.GetComponent<IPointerClickHandler>() != null || g.GetComponent<IPointerDownHandler>() != null;
        Func<GameObject, string> label = g => g.GetComponentInChildren<Text>() is Text t ? t.text : "";
        // Falls back to any object of that name, pressable or not; an object with no Text child
        // has the label "".
        return Active().FirstOrDefault(g => pressable(g) && (g.name == name || label(g) == name))
            ?? Active().FirstOrDefault(g => g.name == name);
    }

    protected static void Tap(string name, float settle = 1.5f)
    {
        GameObject go = Find(name);
        Assert.True(go != null, "nothing to tap named " + name);
        Click(go, settle);
    }

    // A tap through the pointer: down and up over the object, then the game runs on.
    protected static void Click(GameObject go, float settle)
    {
        // Down and up come in separate frames, so the game sees the press and the release apart.
        Input.SetPointer(go);
        Input.PointerDown();
        EngineHost.Frame();
        Input.PointerUp();
        EngineHost.Frame();
        Input.SetPointer(null);
        Run(settle);
    }

    protected static void Key(KeyCode key)
    {
        Input.PressKey(key);
        Run(1.5f);
    }

    protected static void TypeInto(string field, string text)
    {
        Tap(field, 0f);
        // One backspace per character already in the field clears it before the new text goes in.
        Input.TypeText(new string('\b', Find(field).GetComponent<InputField>().text.Length) + text);
        EngineHost.Frame();
        Key(KeyCode.Return);
    }

    protected static T Dialog<T>() where T : DialogBox
    {
        return Object.FindObjectsOfType<T>().OrderByDescending(d => d.GetInstanceID()).FirstOrDefault();
    }

    protected void NoErrors()
    {
        // Warnings and asserts do not fail this check.
        Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
    }
}
