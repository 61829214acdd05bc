using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's Input, Time, PlayerPrefs and headset are static and shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's scene the way the example does, one line a frame.</summary>
static class Frames
{
    /// <summary>A first run: settings and the entry log cleared, the scene started on the help.</summary>
    public static Scene FirstRun()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        foreach (var file in Directory.GetFiles(".", "*_EntryLog.html"))
        {
            File.Delete(file);
        }
        return new Scene();
    }

    /// <summary>A first run taken on to the main menu, after a frame that lets go of the keys an earlier test held.</summary>
    public static Scene MainMenu()
    {
        var scene = FirstRun();
        scene.Play("", "Escape", "");
        return scene;
    }

    public static void Play(this Scene scene, params string[] lines)
    {
        foreach (var line in lines)
        {
            scene.Frame(line);
        }
    }

    /// <summary>Saves the given number of points, each ten degrees up from where the dial stands.</summary>
    public static void SavePoints(this Scene scene, int count)
    {
        for (var i = 0; i < count; i++)
        {
            scene.Play("LeftShift UpArrow", "Space");
        }
    }

    /// <summary>Starts a measurement from the main menu's first item and saves all 16 points of both eyes.</summary>
    public static void MeasureAll(this Scene scene)
    {
        scene.Play("Return", "");
        scene.SavePoints(32);
    }

    /// <summary>What the frames print on standard output (the addresses that OpenURL opens).</summary>
    public static string Output(Action frames)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            frames();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public static string Log()
    {
        var file = Directory.GetFiles(".", "*_EntryLog.html").SingleOrDefault();
        return file == null ? null : File.ReadAllText(file);
    }
}
