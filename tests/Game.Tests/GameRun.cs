using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gui;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program once as the host does (its boot scene), then runs frames and clicks as a player.</summary>
public static class GameRun
{
    /// <summary>
    /// Kept across test instances, because the program may be booted only once per process.
    /// </summary>
    private static bool _booted;

    static GameRun()
    {
        // A new data directory each run, so no player data carries over from an earlier run.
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
        // Runs even when already booted, so each caller starts from settled frames.
        Frames(3);
    }

    /// <summary>
    /// A new start of the program with the server stand-in beside it (as the host starts it), the server with one more
    /// setting of its environment (theVariable = theValue) if one is named.
    /// </summary>
    public static System.Diagnostics.Process StartWithServer(string theVariable = null, string theValue = null)
    {
        Start();
        GameCore.instance.RestartApplication(true);
        Frames(2);
        // The variable is set only around StartServer and then restored; restoring null removes it
        // again.
        string old = theVariable != null ? Environment.GetEnvironmentVariable(theVariable) : null;
        if (theVariable != null)
        {
            Environment.SetEnvironmentVariable(theVariable, theValue);
        }
        System.Diagnostics.Process server = Program.StartServer();
        if (theVariable != null)
        {
            Environment.SetEnvironmentVariable(theVariable, old);
        }
        return server;
    }

    public static void Stop(System.Diagnostics.Process theServer)
    {
        // The server is killed and awaited even if the restart throws, so it never outlives the
        // test.
        try
        {
            GameCore.instance.RestartApplication(true);
        }
        finally
        {
            theServer.Kill();
            theServer.WaitForExit();
        }
    }

    /// <summary>
    /// A second host on the server (the host's program with --no-server and its own player data), in which the Dalvetra
    /// user of that name and id plays and closes the server's two first messages; the test writes more of the host's
    /// commands to its standard input, and what it prints goes to theOutput.
    /// </summary>
    public static System.Diagnostics.Process SecondHost(string theUser, string theUserId, System.Text.StringBuilder theOutput)
    {
        System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" --no-server")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        // Each user gets their own data directory, so this host shares no player data with the
        // test's program.
        start.Environment["GAME_DATA_DIR"] = Path.Combine(Application.persistentDataPath, theUser);
        start.Environment["DALVETRA_USER_NAME"] = theUser;
        start.Environment["DALVETRA_USER_ID"] = theUserId;
        System.Diagnostics.Process host = System.Diagnostics.Process.Start(start);
        // Output arrives on another thread, hence the lock; e.Data is null at end of stream and
        // adds an empty line.
        host.OutputDataReceived += (s, e) => { lock (theOutput) theOutput.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        // One host command per line; the test later writes more commands to the same input.
        host.StandardInput.WriteLine("wait 10\nclick 640 425\nwait 8s\nclick 640 531\nwait 10\nclick 640 531\nwait 10");
        return host;
    }

    /// <summary>Clicks the login screen's button that starts the game.</summary>
    public static void StartGame()
    {
        Click(Find<ButtonExWidget>(LoginForm.instance, "btnStartGame"));
    }

    /// <summary>Waits until the adventure map shows the new hero's panel.</summary>
    public static bool OnTheMap()
    {
        // Up to 60 s; "Leadership: 50" is taken as the mark of the new hero's panel.
        return GameRunWaits.Until(() => Location.instance != null && Manager.Singleton.FindForm("AdventurePanel") != null
            && Texts().Contains("Leadership: 50"), 60);
    }

    /// <summary>Logs in to the map and closes the two message boxes that the server sends at the first login.</summary>
    public static void Login()
    {
        StartGame();
        Assert.True(OnTheMap());
        CloseTheServersMessages();
    }

    /// <summary>Closes the welcome message and the gift's notice that the server sends at the first login.</summary>
    public static void CloseTheServersMessages()
    {
        // The welcome comes first, then the gift's notice; each is awaited before its box is
        // closed.
        foreach (string message in new[] { "Welcome to the realm!", "You received a gift from Royal Courier" })
        {
            Assert.True(Shown(message));
            Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        }
    }

    /// <summary>Closes the message boxes while one comes within two seconds: their texts, a line a box.</summary>
    public static string CloseMessages()
    {
        string boxes = string.Empty;
        // Ends only after 2 s pass with no box, so every call costs at least 2 s.
        while (GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 2))
        {
            boxes += string.Join(" ", Texts()) + "\n";
            Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        }
        return boxes;
    }

    /// <summary>The client's debug command, once the server has answered it.</summary>
    public static void Cheat(string theCommand)
    {
        GameCore.getSession().test_ExecuteCheatCommand(theCommand);
        // The prefix matches whatever result the server logged.
        Assert.True(Logged("test_ExecuteCheatCommand(\"" + theCommand + "\") => "));
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            // Each frame advances a fixed 0.05 s of game time whatever the real time, so 20 frames
            // make 1 s.
            PlayerLoop.RunFrame(0.05f);
        }
    }

    /// <summary>Presses and releases the left button on the middle of a widget, then lets the click through.</summary>
    public static void Click(Widget theWidget)
    {
        Geom2d.Rect r = theWidget.WorldRect;
        // Moving first and pressing and releasing in separate frames lets hover, press and release
        // each register; the last 4 frames let the click act.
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
            // Multiplied before divided; from (700,400) to (500,300) the steps are (660,380),
            // (620,360), (580,340), (540,320), (500,300).
            Input.SetMouse(theFrom.X + (theTo.X - theFrom.X) * i / 5, theFrom.Y + (theTo.Y - theFrom.Y) * i / 5);
            Frames(1);
        }
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(5);
    }

    /// <summary>What the game-server stand-in started by Program.StartServer has logged so far.</summary>
    public static string ServerLog()
    {
        // Read-write sharing is needed because the server still has the log open; each call
        // rereads it whole, so earlier lines match too.
        using (FileStream f = new FileStream(Path.Combine(Application.persistentDataPath, "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader r = new StreamReader(f))
        {
            return r.ReadToEnd();
        }
    }

    /// <summary>Waits until the server's log holds the text.</summary>
    public static bool Logged(string theText, float theSeconds = 20)
    {
        return GameRunWaits.Until(() => ServerLog().Contains(theText), theSeconds);
    }

    /// <summary>The server's log line that matches the pattern, once it is written (Match.Success false if not in time).</summary>
    public static Match LoggedMatch(string thePattern, float theSeconds = 20)
    {
        Match m = null;
        // The condition runs at least once, so m is never null and holds the last attempt.
        GameRunWaits.Until(() => (m = Regex.Match(ServerLog(), thePattern)).Success, theSeconds);
        return m;
    }

    /// <summary>Waits until a text that the frame draws contains this one.</summary>
    public static bool Shown(string theText, float theSeconds = 20)
    {
        return GameRunWaits.Until(() => Texts().Any(t => t.Contains(theText)), theSeconds);
    }

    /// <summary>Moves the mouse onto the middle of a widget and lets its hover show.</summary>
    public static void Hover(Widget theWidget)
    {
        Input.SetMouse(theWidget.WorldRect.Center.X, theWidget.WorldRect.Center.Y);
        // 20 frames, 1 s of game time, for the hover to show.
        Frames(20);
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
        // Null when the widget is missing or not of type T.
        return theForm.FindWidget(theName) as T;
    }
}

public static class GameRunWaits
{
    /// <summary>Runs frames (in real time, for web calls) until the condition holds or the seconds run out.</summary>
    public static bool Until(System.Func<bool> theCondition, float theSeconds)
    {
        // Real-time deadline; a condition already true returns without running a frame.
        System.DateTime end = System.DateTime.UtcNow.AddSeconds(theSeconds);
        while (!theCondition())
        {
            if (System.DateTime.UtcNow > end)
            {
                return false;
            }
            GameRun.Frames(1);
            // The short sleep gives the server process and web calls real time between frames.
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
        // xUnit makes a new instance for each test, so each test gets its own server, stopped in
        // Dispose.
        server = GameRun.StartWithServer(theVariable, theValue);
    }

    public virtual void Dispose()
    {
        GameRun.Stop(server);
    }
}
