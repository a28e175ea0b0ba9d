// The one short example that does the Unity player's part: it creates the boot scene's objects, runs frames and
// reads commands from standard input (README: "Commands of the host").
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    private const float FrameTime = 0.05f;

    public static int Main(string[] args)
    {
        System.Diagnostics.Process server = Array.IndexOf(args, "--no-server") < 0 ? StartServer() : null;
        try
        {
            return Play();
        }
        finally
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
            }
        }
    }

    /// <summary>Starts the game-server stand-in beside the host; its log goes to player-data/server.log.</summary>
    public static System.Diagnostics.Process StartServer()
    {
        string config = new System.IO.DirectoryInfo(AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar)).Parent.Name;
        string dll = null;
        for (System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(AppContext.BaseDirectory); d != null && dll == null; d = d.Parent)
        {
            string candidate = System.IO.Path.Combine(d.FullName, "stubs/GameServer/bin", config, "net10.0/GameServer.dll");
            dll = System.IO.File.Exists(candidate) ? candidate : null;
        }
        System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + dll + "\" --ignore-stdin")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        System.Diagnostics.Process server = System.Diagnostics.Process.Start(start);
        System.IO.StreamWriter log = new System.IO.StreamWriter(System.IO.Path.Combine(Application.persistentDataPath, "server.log")) { AutoFlush = true };
        server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
        server.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.WriteLine(e.Data); };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        Thread.Sleep(1500);
        return server;
    }

    private static int Play()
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
                if (!Run(w, line.Trim()) || Application.quitRequested) return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("host: " + e.Message);
            }
        }
        return 0;
    }

    /// <summary>
    /// The boot scene: the social-network object with its API components, the GUI camera with GuiSystem, and the
    /// GameCore object; then the scenes that the program loads by name (Application.LoadLevel).
    /// </summary>
    public static void Boot()
    {
        GameObject apis = new GameObject("SocialNetworkAPI", typeof(SocialNetworkConnector), typeof(SocialNetworkDefaultApi),
            typeof(FacebookApi), typeof(VKontakteApi), typeof(OdnoklassnikiApi), typeof(KongregateApi), typeof(MoiMirApi),
            typeof(ArmorGamesApi), typeof(AvocadoApi), typeof(SocialNetworkGuestApi), typeof(DalvetraApi));
        SocialNetworkConnector connector = apis.GetComponent<SocialNetworkConnector>();
        apis.GetComponent<SocialNetworkDefaultApi>().connector = connector;
        apis.GetComponent<FacebookApi>().connector = connector;
        apis.GetComponent<VKontakteApi>().connector = connector;
        apis.GetComponent<OdnoklassnikiApi>().connector = connector;
        apis.GetComponent<KongregateApi>().connector = connector;
        apis.GetComponent<MoiMirApi>().connector = connector;
        apis.GetComponent<ArmorGamesApi>().connector = connector;
        apis.GetComponent<AvocadoApi>().connector = connector;
        GameObject social = new GameObject("SocialNetwork");
        social.AddComponent<SocialNetworkApi>().SocialNetworkAPI = apis;
        apis.transform.parent = social.transform;
        UnityEngine.Object.DontDestroyOnLoad(social);

        GameObject camera = new GameObject("GuiCamera", typeof(Camera), typeof(GuiSystem));
        UnityEngine.Object.DontDestroyOnLoad(camera);

        new GameObject("GameCore", typeof(Tablet), typeof(FriendsBarCache), typeof(QuitManager), typeof(GameCore));
        PlayerLoop.SceneLoader = LoadScene;
        // a web network's page; the networks' web APIs that the game calls, served by the server stand-in
        WebPage.Page.open();
        WWW.standIns["graph.facebook.com"] = GameCore.gameCanvas + "graph.facebook.com/";
        WWW.standIns["api.kongregate.com"] = GameCore.gameCanvas + "api.kongregate.com/";
    }

    /// <summary>Creates the root objects of a scene, as the scene file would.</summary>
    private static void LoadScene(string name)
    {
        if (name == "void")
        {
            new GameObject("void", typeof(VoidSceneScript));
            return;
        }
        if (name.StartsWith("arena"))
        {
            LoadArena();
            return;
        }
        GameObject ground = new GameObject("camera_ground", typeof(BoxCollider));
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.GetComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
        GameObject yard = new GameObject("camera_yard", typeof(BoxCollider));
        yard.transform.position = new Vector3(20, 20, -25);
        yard.GetComponent<BoxCollider>().size = new Vector3(80, 4, 80);
        GameObject cam = new GameObject("adventure_camera", typeof(Camera), typeof(BoxCollider), typeof(AdventureCameraMove));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(20, 20, -25);
        cam.transform.rotation = Quaternion.Euler(60, 0, 0);
        GameObject location = new GameObject("location");
        location.SetActive(false);
        location.AddComponent<Location>().adventureCamera = cam;
        location.SetActive(true);
    }

    /// <summary>
    /// An arena scene: the battle camera over the grid, the cell and mark templates (children of an inactive
    /// object, as prefabs) and the Arena with them (its grid comes from Arena.loadingArenaGrid).
    /// </summary>
    private static void LoadArena()
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(MovableCamera), typeof(CameraCinematics), typeof(CameraFreeMove));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 8, -7);
        cam.transform.rotation = Quaternion.Euler(55, 0, 0);
        GameObject prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        GameObject mark = new GameObject("mark");
        mark.transform.parent = prefabs.transform;
        GameObject cellObject = new GameObject("cell");
        cellObject.transform.parent = prefabs.transform;
        cellObject.AddComponent<MeshFilter>();
        cellObject.AddComponent<MeshRenderer>();
        cellObject.AddComponent<MeshCollider>();
        cellObject.AddComponent<Gui.ToolTipOwner>();
        Cell cell = cellObject.AddComponent<Cell>();
        cell.cellBonesMaterial = Material();
        cell.cellBonesAvailableTargetHighlightMaterial = Material();
        cell.cellBonesForMoveHighlightMaterial = Material();
        cell.cellAoeHighlightMaterial = Material();
        cell.mouseOverFriendPrefab = mark;
        cell.mouseOverOtherPrefab = mark;
        GameObject arenaObject = new GameObject("arena");
        arenaObject.SetActive(false);
        Arena arena = arenaObject.AddComponent<Arena>();
        arena.cellPrefab = cellObject;
        arena.cellSelectPrefab = mark;
        arena.cellPathPrefab = mark;
        arena.cellSegmentsMat = new System.Collections.Generic.List<Material> { Material(), Material(), Material(), Material(), Material(), Material() };
        arena.outlineSelfMaterial = Material();
        arena.outlineMouseOverSelfMaterial = Material();
        arena.outlineEnemyMaterial = Material();
        arenaObject.SetActive(true);
    }

    private static Material Material()
    {
        return new Material(Shader.Find("Diffuse"));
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
            case "drag":
                // press at the first point, move in steps to the second, release there (drag and drop)
                Input.SetMouse(F(w[1]), F(w[2]));
                Frames(1);
                Input.SetKey(KeyCode.Mouse0, true);
                Frames(1);
                for (int i = 1; i <= 5; i++)
                {
                    Input.SetMouse(F(w[1]) + (F(w[3]) - F(w[1])) * i / 5, F(w[2]) + (F(w[4]) - F(w[2])) * i / 5);
                    Frames(1);
                }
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
            case "press":
            case "release":
                // holds a key or mouse button down across frames until its release (Mouse1: the right button)
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true), w[0].ToLowerInvariant() == "press");
                Frames(1);
                break;
            case "type":
                Input.Type(line.Substring(line.IndexOf(' ') + 1));
                Frames(1);
                break;
            case "cheat":
                // the client's debug command to the server (gold|crystals|level|exp N): what the game gives otherwise
                GameCore.getSession().test_ExecuteCheatCommand(line.Substring(line.IndexOf(' ') + 1));
                Frames(1);
                break;
            case "wait":
                Frames(w[1].EndsWith("s") ? (int)Math.Ceiling(F(w[1].TrimEnd('s')) / FrameTime) : int.Parse(w[1]));
                break;
            case "cell":
                ClickCell(int.Parse(w[1]), int.Parse(w[2]));
                break;
            case "screen":
                Console.WriteLine("--- screen " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " full screen" : string.Empty) + " ---");
                foreach (DrawCall d in PlayerLoop.LastFrame) Console.WriteLine(d);
                Console.WriteLine("---");
                break;
            case "form":
                Console.WriteLine(Gui.Manager.Singleton.ActivateForm(w[1]) != null ? "host: form " + w[1] + " opened" : "host: no form " + w[1]);
                Frames(2);
                break;
            case "quit":
                Application.Quit();
                if (Application.quitRequested) return false;
                Frames(1);
                break;
            default:
                Console.WriteLine("host: commands are move X Y, click X Y, drag X1 Y1 X2 Y2, cell COLUMN ROW, key NAME, press NAME, release NAME, type TEXT, cheat TEXT, wait N|Ns, screen, form ALIAS, quit");
                break;
        }
        return true;
    }

    /// <summary>
    /// Clicks the centre of a cell of the arena, seen by the battle camera: column from the left, row from the bottom
    /// of the grid, both from 0 (an empty cell shows nothing on the screen, so no screen position names it).
    /// </summary>
    public static void ClickCell(int column, int row)
    {
        Arena arena = UnityEngine.Object.FindObjectOfType(typeof(Arena)) as Arena;
        System.Collections.Generic.List<Battle1.CellBase> cells = new System.Collections.Generic.List<Battle1.CellBase>();
        arena.bl.arenaBoardBase.enumCells(cells.Add);
        System.Collections.Generic.List<float> rows = cells.Select(c => (float)Math.Round(c.clientPos.z, 2)).Distinct().OrderBy(z => z).ToList();
        Battle1.CellBase cell = cells.Where(c => (float)Math.Round(c.clientPos.z, 2) == rows[row]).OrderBy(c => c.clientPos.x).ElementAt(column);
        Vector3 p = arena.arenaCamera.WorldToScreenPoint(cell.clientPos);
        // the mouse comes from outside the arena, as a hand would, so that the cell sees it enter
        Run(new[] { "move", "0", "0" }, string.Empty);
        Run(new[] { "click", F(p.x), F(Screen.height - p.y) }, string.Empty);
    }

    private static string F(float f) { return f.ToString(CultureInfo.InvariantCulture); }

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
