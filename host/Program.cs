// The one short example that does the Unity player's part: it creates the boot scene's objects, runs frames and
// reads commands from standard input (README: "Commands of the host").
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    private const float FrameTime = 0.05f;

    public static int Main(string[] args)
    {
        Boot();
        Frames(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            try
            {
                if (!Run(w, line.Trim())) return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("host: " + e.Message);
            }
        }
        return 0;
    }

    /// <summary>The boot scene: the GUI camera.</summary>
    private static void Boot()
    {
        GameObject camera = new GameObject("GuiCamera", typeof(Camera));
        camera.tag = "MainCamera";
    }

    private static bool Run(string[] w, string line)
    {
        switch (w[0].ToLowerInvariant())
        {
            case "move":
                Input.SetMouse(F(w[1]), F(w[2]));
                Frames(1);
                break;
            case "click":
                Input.SetMouse(F(w[1]), F(w[2]));
                Frames(1);
                Input.SetKey(KeyCode.Mouse0, true);
                Frames(1);
                Input.SetKey(KeyCode.Mouse0, false);
                Frames(5);
                break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                Input.SetKey(key, true);
                Frames(1);
                Input.SetKey(key, false);
                Frames(1);
                break;
            case "type":
                Input.Type(line.Substring(line.IndexOf(' ') + 1));
                Frames(1);
                break;
            case "wait":
                Frames(w[1].EndsWith("s") ? (int)Math.Ceiling(F(w[1].TrimEnd('s')) / FrameTime) : int.Parse(w[1]));
                break;
            case "screen":
                Console.WriteLine("--- screen " + Screen.width + "x" + Screen.height + " ---");
                foreach (DrawCall d in PlayerLoop.LastFrame) Console.WriteLine(d);
                Console.WriteLine("---");
                break;
            case "quit":
                Application.Quit();
                if (Application.quitRequested) return false;
                Frames(1);
                break;
            default:
                Console.WriteLine("host: commands are move X Y, click X Y, key NAME, type TEXT, wait N|Ns, screen, quit");
                break;
        }
        return true;
    }

    private static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs n frames, each taking as long in real time as it does in game time.</summary>
    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            PlayerLoop.RunFrame(FrameTime);
            Thread.Sleep((int)(FrameTime * 1000));
        }
    }
}
