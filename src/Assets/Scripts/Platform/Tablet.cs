using Common.Logger;
using UnityEngine;

/// <summary>
/// The platform layer: the device, the social-network user, and the native SDK callbacks that it hands on to the
/// social-network API and the login screen. On a desktop player the mobile-only services (native spinner, push
/// notifications, Parse SDK, store landing page) are not there, so their calls only log.
/// </summary>
public class Tablet : MonoBehaviour
{
    public static readonly Logger Logger = Logger.get(typeof(Tablet));

    public static Tablet instance;

    /// <summary>The name of the signed-in social-network user.</summary>
    public static string snUserName = string.Empty;

    public static string deviceUniqueId
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public static bool isMobile
    {
        get
        {
            RuntimePlatform p = Application.platform;
            return p == RuntimePlatform.IPhonePlayer || p == RuntimePlatform.Android || p == RuntimePlatform.WP8Player
                || p == RuntimePlatform.MetroPlayerARM;
        }
    }

    /// <summary>A desktop player is taken to be online; the calls that need the network report their own failures.</summary>
    public static bool isNetworkAviable
    {
        get { return true; }
    }

    public bool ExistNetwork
    {
        get { return isNetworkAviable; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>Makes the given network the active social-network API.</summary>
    public static void InitSocialNetwork(SocialNetworkApi.SocialNetworkId theId)
    {
        SocialNetworkApi api = GameCore.getSocialNetworkApi();
        if (api != null)
        {
            api.InitSocialNetworkId(theId, false);
        }
    }

    public static void ShowMsgDialog(string theTitleTextId, params object[] theMessage)
    {
        Gui.LoginForm.ShowMsgDialog(theTitleTextId, theMessage);
    }

    public static void ShowSpinText(string theTextId)
    {
        Logger.Info("spinner: {0}", Common.TextManager.Singleton.GetText(theTextId));
    }

    public static void ParseSDKUpdate()
    {
        Logger.Debug("Parse SDK is not on this platform");
    }

    public static void OpenInstallLandingPage()
    {
        Logger.Debug("no install landing page on this platform");
    }

    public static void StartDelayedPush(DelayedPushType theType, long theTime)
    {
        Logger.Debug("no push notifications on this platform: {0} at {1}", theType, theTime);
    }

    public static void OnTransactionCompletteEvent(uint theItemId)
    {
        Logger.Info("transaction completed: item {0}", theItemId);
    }

    public void _SNFBCB_OnLoginSuccess(string theToken)
    {
        GameCore.getSocialNetworkApi().OnLoginSuccess(theToken);
    }

    public void _SNFBCB_OnLoginCancel()
    {
        GameCore.getSocialNetworkApi().OnLoginCancel();
    }

    public void OnEulaClose(bool theNeedStart)
    {
        Gui.LoginForm.OnEulaClose(theNeedStart);
    }
}
