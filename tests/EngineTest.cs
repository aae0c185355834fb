using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a clean engine with its own PlayerPrefs and save folders, and keeps what the game logs.
public abstract class EngineTest : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "xenotest-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> log = new List<string>();

    protected EngineTest()
    {
        EngineHost.Reset();
        Directory.CreateDirectory(folder);
        PlayerPrefs.Folder = folder;
        PlayerPrefs.Reload();
        Application.persistentDataPath = folder;
        Debug.Output = (type, text) => log.Add(type == LogType.Log ? text : type + ": " + text);
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        Directory.Delete(folder, true);
    }
}
