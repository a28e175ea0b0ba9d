using System;
using System.IO;
using System.Linq;
using Gui;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program once as the host does (its boot scene), then runs frames and clicks as a player.</summary>
public static class GameRun
{
    private static bool _booted;

    static GameRun()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
    }

    public static void Start()
    {
        if (!_booted)
        {
            _booted = true;
            Program.Boot();
        }
        Frames(3);
    }

    /// <summary>A fresh start of the program, with the game-server stand-in started beside it as the host starts it.</summary>
    public static System.Diagnostics.Process StartWithServer()
    {
        Start();
        GameCore.instance.RestartApplication(true);
        Frames(2);
        return Program.StartServer();
    }

    /// <summary>Back to the start of the program; the server stops.</summary>
    public static void StopServer(System.Diagnostics.Process theServer)
    {
        GameCore.instance.RestartApplication(true);
        theServer.Kill();
        theServer.WaitForExit();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            PlayerLoop.RunFrame(0.05f);
        }
    }

    /// <summary>Presses and releases the left button on the middle of a widget, then lets the click through.</summary>
    public static void Click(Widget theWidget)
    {
        Geom2d.Rect r = theWidget.WorldRect;
        Input.SetMouse(r.X + r.Width / 2, r.Y + r.Height / 2);
        Frames(1);
        Input.SetKey(KeyCode.Mouse0, true);
        Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(4);
    }

    public static void Press(KeyCode theKey)
    {
        Input.SetKey(theKey, true);
        Frames(1);
        Input.SetKey(theKey, false);
        Frames(1);
    }

    /// <summary>The texts that the last frame drew.</summary>
    public static string[] Texts()
    {
        return PlayerLoop.LastFrame.Where(d => d.text != null).Select(d => d.text).ToArray();
    }

    public static T Find<T>(Form theForm, string theName) where T : Widget
    {
        return theForm.FindWidget(theName) as T;
    }
}

public static class GameRunWaits
{
    /// <summary>Runs frames (in real time, for web calls) until the condition holds or the seconds run out.</summary>
    public static bool Until(System.Func<bool> theCondition, float theSeconds)
    {
        System.DateTime end = System.DateTime.UtcNow.AddSeconds(theSeconds);
        while (!theCondition())
        {
            if (System.DateTime.UtcNow > end)
            {
                return false;
            }
            GameRun.Frames(1);
            System.Threading.Thread.Sleep(10);
        }
        return true;
    }
}
