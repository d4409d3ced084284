/*
 * Steps the test host through frames and records each scene name requested, laying out names
 * listed in Battle.Scenes.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays a scene as example/ does, in frames of 0.02 s, and keeps what it printed and the scene it asked for.
static class Play
{
    static StringWriter output = new StringWriter();
    public static string Loaded;
    public static string Output => output.ToString();

    public static NewGameManager Load(string scene)
    {
        Time.timeScale = 1;
        // Set before LoadScene so that requests made during the first frame go through this hook
        // too. Loaded is cleared afterwards, so tests see only later requests.
        Host.SceneLoader = name =>
        {
            Loaded = name;
            if (Array.IndexOf(Battle.Scenes, name) >= 0)
            {
                Battle.Layout(name);
            }
        };
        SceneManager.LoadScene(scene);
        Host.Frame(0);
        Loaded = null;
        Console.SetOut(output = new StringWriter());
        return Battle.Manager;
    }

    public static void Run(float seconds, KeyCode? held = null)
    {
        // The 0.001 margin absorbs float drift. For example, Run(0.1f) steps exactly five frames
        // rather than six.
        for (float t = 0; t < seconds - 0.001f; t += 0.02f)
        {
            if (held != null)
            {
                // The key is pressed again before every frame, so it counts for the whole run.
                Host.Press(held.Value);
            }
            Host.Frame(0.02f);
        }
    }

    public static void Press(KeyCode key) => Run(0.02f, key);

    public static T Field<T>(object script, string name) => Battle.Field<T>(script, name);
}
