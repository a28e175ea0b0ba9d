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
        // the heroes of the tests have the tutorial turned off, unless a test's server is started with it
        Environment.SetEnvironmentVariable("GAME_SERVER_TUTORIAL", "off");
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

    /// <summary>A new start of the program with the server stand-in beside it (as the host starts it).</summary>
    public static System.Diagnostics.Process StartWithServer()
    {
        Start();
        GameCore.instance.RestartApplication(true);
        Frames(2);
        return Program.StartServer();
    }

    public static void Stop(System.Diagnostics.Process theServer)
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

    /// <summary>Presses the left button on one point, moves in steps to the other and releases it there (drag and drop).</summary>
    public static void Drag(Geom2d.Vector theFrom, Geom2d.Vector theTo)
    {
        Input.SetMouse(theFrom.X, theFrom.Y);
        Frames(1);
        Input.SetKey(KeyCode.Mouse0, true);
        Frames(1);
        for (int i = 1; i <= 5; i++)
        {
            Input.SetMouse(theFrom.X + (theTo.X - theFrom.X) * i / 5, theFrom.Y + (theTo.Y - theFrom.Y) * i / 5);
            Frames(1);
        }
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(5);
    }

    /// <summary>What the game-server stand-in started by Program.StartServer has logged so far.</summary>
    public static string ServerLog()
    {
        using (FileStream f = new FileStream(Path.Combine(Application.persistentDataPath, "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader r = new StreamReader(f))
        {
            return r.ReadToEnd();
        }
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

/// <summary>A test that starts at the login screen with the game-server stand-in running, as the host starts it.</summary>
public abstract class ServerGameTest : IDisposable
{
    protected readonly System.Diagnostics.Process server;

    protected ServerGameTest()
        : this(null, null)
    {
    }

    /// <summary>Starts the server with one more setting of its environment (theVariable = theValue).</summary>
    protected ServerGameTest(string theVariable, string theValue)
    {
        GameRun.Start();
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        string old = theVariable != null ? Environment.GetEnvironmentVariable(theVariable) : null;
        if (theVariable != null)
        {
            Environment.SetEnvironmentVariable(theVariable, theValue);
        }
        server = Program.StartServer();
        if (theVariable != null)
        {
            Environment.SetEnvironmentVariable(theVariable, old);
        }
    }

    public virtual void Dispose()
    {
        GameCore.instance.RestartApplication(true);
        server.Kill();
        server.WaitForExit();
    }

    /// <summary>What the server has logged so far (player-data/server.log).</summary>
    protected static string serverLog()
    {
        using (StreamReader reader = new StreamReader(new FileStream(Path.Combine(Application.persistentDataPath, "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }
}
