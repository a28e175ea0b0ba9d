using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Common;
using Common.Logger;
using Gui;
using Logic;
using UnityEngine;
using ZENRAVIAClient.UnityClient;

/// <summary>
/// The root of the program, on the boot scene's object: it creates the game session, the resource loaders, the
/// store and download helpers and the network client, takes the social-network API of the boot scene, opens the
/// loading and login screens, and runs the session's logic each frame.
/// </summary>
public class GameCore : MonoBehaviour
{
    private static readonly Logger _log = Logger.get(typeof(GameCore));

    /// <summary>The program's settings (Resources config/gamecore).</summary>
    public const string ConfigFile = "config/gamecore";
    /// <summary>The tutorials' steps (Resources).</summary>
    public const string TutorialFile = "data/tutorials";

    /// <summary>The Facebook application's settings.</summary>
    public class Config
    {
        public string fbAppID = string.Empty;
        public string fbWebCanvas = string.Empty;
        public string fbImgCanvas = string.Empty;
    }

    public static GameCore instance;
    public static Camera _camera;
    public static SocialNetworkApi _sn_api;
    /// <summary>The network that the program is set up for (setting social_network: the web page's, or a platform's).</summary>
    public static SocialNetworkApi.SocialNetworkId socialNetworkID = SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra;
    /// <summary>The base address of the game's web callbacks ("callback.*.php").</summary>
    public static string gameCanvas = string.Empty;
    public static string gameLanguage = "en";
    public static bool isGameStarted;
    public static bool isFBSDKShow;
    public static LoadingForm loadingForm;
    public static ICollection<uint> visitedNodeIds = new HashSet<uint>();

    public Config GameConfig = new Config();

    private static LogicSession _session;
    private static FriendsBarCache _friendsBarCache;
    private static ResourcesEx _resourcesEx;
    private static BundleLoader _bundleLoader;
    private static ItemsStoreApi _itemsStoreApi;
    private static WwwDownloader _wwwLoader;
    private static NetworkClient _networkClient;

    public static GameCore getInstance() { return instance; }
    public static LogicSession getSession() { return _session; }
    public static SocialNetworkApi getSocialNetworkApi() { return _sn_api; }
    public static FriendsBarCache getFriendsBarCache() { return _friendsBarCache; }
    public static ResourcesEx getResourcesEx() { return _resourcesEx; }
    public static BundleLoader getBundleLoader() { return _bundleLoader; }
    public static ItemsStoreApi getItemsStoreApi() { return _itemsStoreApi; }
    public static WwwDownloader getWwwLoader() { return _wwwLoader; }
    public static NetworkClient getNetworkClient() { return _networkClient; }

    /// <summary>Tablets have no keyboard, so their tooltips show no hotkeys.</summary>
    public static bool isDontNeedShowHotkey
    {
        get { return Tablet.isMobile; }
    }

    public static SharedTypes.SocialNetworkOrPlatformIDs getItemMallType()
    {
        return _sn_api.GetItemMallType();
    }

    void Awake()
    {
        // Set before anything else so getInstance works from the first frame. DontDestroyOnLoad
        // keeps this object alive through the "void" level that RestartApplication loads.
        instance = this;
        DontDestroyOnLoad(gameObject);
        // The settings are read first because they pick the language that TextManager loads next,
        // and the network that Start checks.
        _readConfig();
        TextManager.Singleton.Load(gameLanguage);

        _camera = Camera.main;
        // The API is the boot scene's own component, found by type; only the first match is taken.
        _sn_api = FindObjectOfType(typeof(SocialNetworkApi)) as SocialNetworkApi;
        // A FriendsBarCache already on the object is reused, else one is added, so the object
        // carries only one.
        _friendsBarCache = GetComponent<FriendsBarCache>() ?? gameObject.AddComponent<FriendsBarCache>();
        if (GetComponent<Tablet>() == null)
        {
            gameObject.AddComponent<Tablet>();
        }
        _resourcesEx = new ResourcesEx();
        ResourcesEx.LoadResourcesList();
        _bundleLoader = new BundleLoader();
        _itemsStoreApi = new ItemsStoreApi();
        _wwwLoader = new WwwDownloader();
        _networkClient = new NetworkClient();
        // The session is made last, once the loaders, the store helper and the network client
        // exist.
        _session = new LogicSession(this);
        TutorialManager.Singleton.Load(TutorialFile);
    }

    void Start()
    {
        loadingForm = Manager.Singleton.ActivateForm(LoadingForm.TypeName) as LoadingForm;
        if (loadingForm != null)
        {
            loadingForm.StartShow(Application.loadedLevelName, false);
        }
        // A web page's network has already logged the player in, so the login screen is skipped
        // and authorization starts at once.
        if (isWebPageNetwork)
        {
            // the web page logged the player in to its network before the game started
            Tablet.InitSocialNetwork(socialNetworkID);
            _friendsBarCache.Reset();
            OnLoadStartupResources();
            return;
        }
        LoginForm.tryShow();
    }

    /// <summary>Whether the network is a web page's that the game runs in (its script answers the social APIs).</summary>
    public static bool isWebPageNetwork
    {
        get
        {
            switch (socialNetworkID)
            {
                case SocialNetworkApi.SocialNetworkId.SocialNetworkDefault:
                case SocialNetworkApi.SocialNetworkId.SocialNetworkVKontakte:
                case SocialNetworkApi.SocialNetworkId.SocialNetworkOdnoklassniki:
                case SocialNetworkApi.SocialNetworkId.SocialNetworkKongregate:
                case SocialNetworkApi.SocialNetworkId.SocialNetworkMoiMir:
                case SocialNetworkApi.SocialNetworkId.SocialNetworkArmorGames:
                case SocialNetworkApi.SocialNetworkId.SocialNetworkAvocado:
                    return true;
            }
            return false;
        }
    }

    void Update()
    {
        _networkClient.service();
        _session.proceedLogic(Time.deltaTime, Time.time);
    }

    private void _readConfig()
    {
        TextAsset asset = Resources.Load(ConfigFile, typeof(TextAsset)) as TextAsset;
        if (asset == null)
        {
            // With no settings file the defaults stay: an empty canvas, language "en" and the
            // network the field starts with.
            _log.Error("No settings \"{0}\".", ConfigFile);
            return;
        }
        XElement config = XDocument.Load(new StringReader(asset.text)).Root;
        // The (string) cast of a missing attribute gives null, so each missing setting keeps its
        // current value, or empty for the Facebook ones.
        gameCanvas = (string)config.Attribute("canvas") ?? gameCanvas;
        gameLanguage = (string)config.Attribute("language") ?? gameLanguage;
        GameConfig.fbAppID = (string)config.Attribute("fb_app_id") ?? string.Empty;
        GameConfig.fbWebCanvas = (string)config.Attribute("fb_web_canvas") ?? string.Empty;
        GameConfig.fbImgCanvas = (string)config.Attribute("fb_img_canvas") ?? string.Empty;
        string network = (string)config.Attribute("social_network");
        if (!string.IsNullOrEmpty(network))
        {
            // The name is matched with a "SocialNetwork" prefix, ignoring case: "vkontakte" gives
            // SocialNetworkVKontakte. An unknown name makes Enum.Parse throw out of Awake.
            socialNetworkID = (SocialNetworkApi.SocialNetworkId)System.Enum.Parse(typeof(SocialNetworkApi.SocialNetworkId), "SocialNetwork" + network, true);
        }
    }

    /// <summary>After login: authorizes the player on the game's web server, then connects to the game server.</summary>
    public void OnLoadStartupResources()
    {
        _sn_api.Auth(VersionNumber.getVersionString(), SocialNetworkApi.GetPlatform(), _onAuth);
    }

    private void _onAuth(string theReply)
    {
        // The reply of the web auth is handed to the game server. A refused connect gets a dialog
        // that can't continue, so closing it restarts.
        if (!_networkClient.connect(theReply))
        {
            ShowDisconnectDialog(false, "MT_Template", TextManager.Singleton.ParseAndFormat("MT_ConnectionAuthFailed"));
        }
    }

    /// <summary>Called by the first game screen that finished loading.</summary>
    public static void SetDoneLoading()
    {
        isGameStarted = true;
        if (loadingForm != null)
        {
            Manager.Singleton.DeactivateForm(loadingForm);
            loadingForm = null;
        }
    }

    /// <summary>Acts on the arguments that the program was started with (an award link of a wall post, ...).</summary>
    public void processApplicationLaunchArguments()
    {
        foreach (string arg in System.Environment.GetCommandLineArgs())
        {
            _log.Debug("launch argument {0}", arg);
        }
    }

    /// <summary>Tells the player that the connection is lost; unless the game can go on, closing it restarts the program.</summary>
    public static void ShowDisconnectDialog(bool theCanContinue, params object[] theMessage)
    {
        DisconnectDialogForm.show(theCanContinue, theMessage);
    }

    public void RestartApplication(string theConfirm)
    {
        // Only the exact text "YES" restarts; any other text, "yes" included, does nothing.
        RestartApplication(theConfirm == "YES");
    }

    /// <summary>Drops the connection and the game state and goes back to the login screen.</summary>
    public void RestartApplication(bool theRestart)
    {
        if (!theRestart)
        {
            return;
        }
        _networkClient.closeConnection();
        // the tasks under way end: the message box's too, whose flag would hold back those of the next session
        _session.removeTasks(task => task.isExecuting && task.hasFlags(Logic.LogicTask.BLOCK_LOAD_SCENE));
        // This stops only the coroutines started on this component.
        StopAllCoroutines();
        // the downloads under way end with the coroutines: a new loader, whose images are asked for anew
        _wwwLoader = new WwwDownloader();
        isGameStarted = false;
        // The set is static and outlives a session, so it is emptied by hand.
        visitedNodeIds.Clear();
        // the friends' cache and its requests belong to the session that ends: a new one, as a new start has
        DestroyImmediate(_friendsBarCache);
        _friendsBarCache = gameObject.AddComponent<FriendsBarCache>();
        Manager.Singleton.DeactivateAllForms();
        Application.LoadLevel("void");
        // The client and the session are replaced before Start. Start's web-page path goes
        // straight on to authorization, whose reply uses _networkClient.
        _networkClient = new NetworkClient();
        _session = new LogicSession(this);
        // Start is called directly to repeat the boot: the loading screen, then either
        // authorization or the login screen.
        Start();
    }

    public void GCShowSystemCursor()
    {
        Screen.showCursor = true;
    }
}
