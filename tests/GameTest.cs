using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a fresh run of the game: the start's scene, booted with its own PlayerPrefs file.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest() : this(1) { }

    protected GameTest(int seed)
    {
        Host.PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        GameScene.Boot(seed);
    }

    public void Dispose()
    {
        File.Delete(Host.PrefsPath);
    }

    protected static GameManager GM => GameManager.Instance;

    protected static PlayerInfo Racer => GM.GetPlayer(0);

    /// <summary>Runs typed commands of the start, one a line, and returns what they printed.</summary>
    protected static string Do(params string[] lines)
    {
        string output = string.Empty;
        foreach (string line in lines)
        {
            output += Commands.Execute(line);
        }
        Assert.DoesNotContain("error:", output);
        return output;
    }

    protected static void Wait(float seconds) => Host.Run(seconds);

    /// <summary>From the main menu through the intro into play.</summary>
    protected static void StartGame(string button = "Button - Start 1")
    {
        Do("wait 0.1", "click " + button, "wait 3.5");
    }

    /// <summary>Script exceptions are logged by the host, as Unity does; a test fails on any.</summary>
    protected static void AssertNoExceptions()
    {
        Assert.DoesNotContain(Host.Log, line => line.Contains("Exception"));
    }

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected static string TextOf(string name) => Find(name).GetComponent<UnityEngine.UI.Text>().text;
}
