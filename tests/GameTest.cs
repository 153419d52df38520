using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine is global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh world through the host, with its own PlayerPrefs file, and fails on any
/// exception that a script logged.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N") + ".prefs");

    protected GameTest()
    {
        GameHost.Start(prefsPath);
    }

    /// <summary>Starts again in a scene, as a restart of the program with the same PlayerPrefs file.</summary>
    protected void Restart(string sceneName = GameHost.MainSceneName)
    {
        GameHost.Start(prefsPath, sceneName);
    }

    /// <summary>Runs typed commands as the player would; returns what they printed.</summary>
    protected string Run(params string[] commands)
    {
        StringWriter output = new StringWriter();
        foreach (string command in commands)
        {
            GameHost.Execute(command, output);
        }
        Assert.DoesNotContain("error:", output.ToString());
        return output.ToString();
    }

    /// <summary>Launch, open the level select and start a stage, choosing the controls the first time.</summary>
    protected void PlayStage(string stageButton = "Stage1", string controls = "B_TILT")
    {
        // The stage takes about 4.7 s to load.
        Run("click B_START", "click " + stageButton, "wait 5");
        if (Shown<ChooseControlsPanel>())
        {
            Run("click " + controls);
        }
        // The objectives' countdown, then the saucer hovers in.
        Run("wait 7");
    }

    protected static bool Shown<T>() where T : MonoBehaviour
    {
        return UI.instance.GetPanel<T>().gameObject.activeInHierarchy;
    }

    protected static T Element<T>(MonoBehaviour panel, string name) where T : Component
    {
        foreach (T component in panel.GetComponentsInChildren<T>(true))
        {
            if (component.gameObject.name == name)
            {
                return component;
            }
        }
        throw new ArgumentException("no " + typeof(T).Name + " named " + name);
    }

    public virtual void Dispose()
    {
        Assert.Empty(EngineHost.Exceptions);
        File.Delete(prefsPath);
    }
}
