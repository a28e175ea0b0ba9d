/*
 * Static entry points between the game and a native macOS layer. They cover logging helpers,
 * social network and GameCenter calls, in-app purchase requests, and _OSXCB_ callbacks that carry
 * native results into the game. The callbacks forward to Tablet, LoginForm, WaitingForm and INAPP.
 * UpdateKeyboard is the path by which INAPP.Update runs its pending product callback.
 */
using System;

using UnityEngine;
using Gui;

using Newtonsoft.Json.Linq;
using Common;

public class OSXNative
{
    /// <summary>
    /// Each member has an explicit value, so reordering the members does not change their numbers.
    /// </summary>
    public enum AppstoreResult
    {
        AR_SUCCESS = 0,
        AR_INVALID_ITEMID = 1,
        AR_INVALID_PRODUCT_RESPONCE = 2,
        AR_APPSTORE_UNAVIABLE = 3,
        AR_TRANSACTION_CANCEL = 4,
        AR_RECEIPTVERIFY_STATUSERROR = 5,
        AR_RECEIPTVERIFY_WRONGRESULT = 6,
    }
    //============================================ OSX ============================================

    private static void FullScreenOff()
    {
    }


    //============================================ DEBUG ============================================
    public static void LogStr(string logText)
    {
        // Each log helper appends a newline before passing the text to the matching Unity log
        // level.
        Debug.Log(logText + "\n");
    }

    public static void LogStrW(string logText)
    {
        Debug.LogWarning(logText + "\n");
    }

    public static void LogStrE(string logText)
    {
        Debug.LogError(logText + "\n");
    }

    //============================================ GENERAL ============================================
    public static string OSX_GetUserName()
    {
        // OSX call stub
        return("NOT_SUPPORTED");
    }

    public static void OSX_Quit()
    {
    }

    private static void ResetKeyboard()
    {
    }

	/// <summary>
	/// Runs INAPP.Update, so any pending product-request callback fires whenever this is called.
	/// </summary>
	public static void	UpdateKeyboard(Event ev)
    {

        INAPP.Update();
    }

    //============================================ FACEBOOK ============================================
    public static bool SNFB_IsLogin()
    {
        // osx call stub
        return (false);
    }

    public static void SNBF_Login(bool needRequestToken)
    {
        Tablet.Logger.Info("\n[FACEBOOK]: OSXNative_FBLogin ... ");
        // Calls SNGC_SetEnable(false) as part of starting the social login.
        SNGC_SetEnable(false);
    }
    public static void SNBF_Logout()
    {
        Tablet.Logger.Info("\n[FACEBOOK]: OSXNative_FBLogout ... ");
    }

    public static void SNBF_RequestUserData()
    {
    }

    public static void SNBF_OpenPost(string name, string caption, string description, string appLink, string imageLink, string properties, string actions)
    {
    }
    public static void SNBF_OpenRequest(string uids, string title, string message, string data, string token)
    {
    }

    //============================== GAMECENTER ==============================
    //
    // Set GameCenter status
    public static void SNGC_SetEnable(bool isEnable)
    {
    }
    public static void SNGC_Login()
    {
        // Shows the system cursor and a wait form, then reports success to Tablet at once.
        // WaitingForm.Deactivate is called in _OSXCB_SNFB_OnLoginSuccess.
        Screen.showCursor = true;
        GameCore.instance.GCShowSystemCursor();

        WaitingForm.Activate(TextManager.Singleton.ParseAndFormat("LF_Title_WaitCheckSNID"));

        FullScreenOff();

        // Passes null as the success handler's argument.
        Tablet.instance._SNFBCB_OnLoginSuccess(null);
    }

    public static void SNGC_Logout()
    {
    }

    public static string SNGC_GetUserName()
    {
        // osx call stub
        return ("NOT_SUPPORTED");
    }

    public static string SNGC_GetSNUID()
    {
        return ("NOT_SUPPORTED");
    }

    public static SocialNetworkUserData SNGC_GetUserData()
    {
        SocialNetworkUserData userData = null;

        // Logs an error and always returns null.
        Debug.LogError("Wrong platform for GameCenter\n");
        return (userData);
    }
    public static Texture2D SNGC_GetUserImage()
    {
        Texture2D userTexture = null;
        return (userTexture);
    }

    public static string SNGC_GetFriends()
    {
        // Returns an empty JSON array as text, so a caller that parses it gets zero friends.
        return ("[]");
    }

    //============================== IN APP PURCHAIN ===================================

    public static void OSX_INAP_AddProductToRequest(string inappID)
    {
    }

    public static void OSX_INAP_RequestAllAviableItem()
    {
    }

    public static void OSX_INAP_TryBuyItem(string itemID)
    {
    }

    //=============================== CALLBACKS ==============================

    public static void OSX_PUSH_Register()
    {
    }

    public static string GetPushDeviceToken()
    {
        return string.Empty;
    }

    public static void _OSXCB_PluginInit_Success()
    {
        OSXNative.LogStr("OSXNative Plugin init success!\n");
    }

    public static void _OSXCB_UnityLogInt(int intValue)
    {
        UnityEngine.Debug.Log("OSXLog: " + intValue + "\n");
    }
    public static void _OSXCB_UnityLogText(string textValue)
    {
        UnityEngine.Debug.Log("OSXLog: " + textValue + "\n");
    }

    //=================
    // Facebook
    public static void _OSXCB_SNFB_OnLoginSuccess(string fbTtoken)
    {
        WaitingForm.Deactivate();
    }


    public static void _OSXCB_SNFB_OnLoginCancel(string errorText)
    {
        // Tablet is told about the cancel before the error text is examined, so the cancel
        // handling runs even when the text is null or empty.
        Tablet.instance._SNFBCB_OnLoginCancel();
        if (!string.IsNullOrEmpty(errorText))
        {
            switch(errorText)
            {
                // Known error strings each get a specific reaction: a token-extension message,
                // disabling the GameCenter session, or nothing for a permission cancel. Any other
                // text is shown in a custom message.
                case "FBSessionStateOpenTokenExtended":
                    LoginForm.ShowMsgDialog("LF_Title_FacebookLogin", "LF_Message_TokenExtented");
                    break;
                case "GKErrorCancelled":
                    LoginForm.DisableGameCenterSession();
                    break;
                case "FBErrorPermissionCancelled":
                    break;
                default:
                    LoginForm.ShowMsgDialog("LF_Title_FacebookLogin", "LF_Message_Custom", errorText);
                    break;
            }
        }
    }

    public static void _OSXCB_SNFB_OnDialogComplete(string result)
    {

    }

    public static void _OSXCB_SNFB_OnResponseAuthCode(string code)
    {
    }
	
    //=================
    // In App

    public static void _OSXCB_INAP_OnRequestReceiptSuccess(string receiptData)
    {
    }

    public static void _OSXCB_INAP_OnSetProductValid(string result)
    {
        if (string.IsNullOrEmpty(result))
        {
            return;
        }

        // Expects exactly "inappID;cost". For example, "pack1;0.99" splits into id "pack1" and
        // cost "0.99". A missing or extra semicolon drops the callback with no log.
        string[] arr = result.Split(';');
        if (arr == null || arr.Length != 2)
        {
            return;
        }

        string inappID = arr[0];
        string cost = arr[1];
        LogStr("--> _OSXCB_INAP_OnSetProductValid() inapp:'" + inappID + "' cost:'" + cost + "'");

        // Only a well-formed pair reaches INAPP, where the id is matched against the item list.
        INAPP.SetProductValid(inappID, cost);
    }

    public static void _OSXCB_INAP_OnFinishValidateProductInITunes()
    {
        LogStr("--> _OSXCB_INAP_OnFinishValidateProductInITunes()");
    }


    public static void _OSXCB_INAP_OnRequestReceiptError(int resultCode)
    {

    }

    //=================
    // Push notification
    public static void _OSXCB_PUSH_OnRegister(string result)
    {
    }
}
