/*
 * Turns key codes and modifier state into the characters or key names the game expects, using a
 * remap table that applies only on macOS runtimes, and checks HTTP responses from the social
 * network backend. The response checks are layered. CheckFBResponce reads the WWW error or parses
 * the body with ConvertJsonData, then VerifyFBError looks for an "error" object. After that,
 * CheckFBPermGetResponce and CheckFBPostResponce each look for their own success key. A failure
 * ends as a StatusCodeDef, which ShowErrorMessageDialog turns into a message dialog that restarts
 * the application on OK for session errors. The key tables are static, are built once on first
 * use, and are shared by both lookup methods.
 */
using Gui;
using System.Collections.Generic;
using Common.Statistics;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DataTools
{
    #region PRIVATE

    /// <summary>
    /// Guards _initKeyTable so the tables are filled only once. Nothing in this class sets it back
    /// to false, so the tables live for the rest of the process.
    /// </summary>
    private static bool _isKeyTableInit = false;
    /// <summary>
    /// Maps an integer key code to the KeyCode to use instead. GetValidKeycode reads it after
    /// casting the incoming code to int.
    /// </summary>
    private static Dictionary<int, KeyCode> hsKey = new Dictionary<int, KeyCode>();
    /// <summary>
    /// Reverse map from KeyCode to integer code. It is filled for only six letters (A, S, D, F, H,
    /// G), so every other key passes through GetRuntimeValidKeycode unchanged.
    /// </summary>
    private static Dictionary<KeyCode, int> hsKeyU = new Dictionary<KeyCode, int>();

    //Initialize Mac Keyboard Mapping
    private static void _initKeyTable()
    {
        // Both lookup methods call this before every read, so the early return is what keeps the
        // tables from being rebuilt each time.
        if ( _isKeyTableInit ) return;

        // Fresh dictionaries replace the ones made by the field initializers, so the entries go
        // into empty tables.
        hsKey = new Dictionary<int, KeyCode>();
        hsKeyU = new Dictionary<KeyCode, int>();

        // This single entry sits outside the contiguous block below. It maps to World0, which
        // GetValidKeyChars renders as "§", or "±" with Shift.
        hsKey[62] = KeyCode.World0;

        // From here each integer code from 160 to 193 maps to one KeyCode. Only these first six
        // lines also fill the reverse table.
        hsKey[160] = KeyCode.A; hsKeyU[KeyCode.A] = 160;
        hsKey[161] = KeyCode.S; hsKeyU[KeyCode.S] = 161;
        hsKey[162] = KeyCode.D; hsKeyU[KeyCode.D] = 162;
        hsKey[163] = KeyCode.F; hsKeyU[KeyCode.F] = 163;
        hsKey[164] = KeyCode.H; hsKeyU[KeyCode.H] = 164;
        hsKey[165] = KeyCode.G; hsKeyU[KeyCode.G] = 165;
        hsKey[166] = KeyCode.Z;
        hsKey[167] = KeyCode.X;
        hsKey[168] = KeyCode.C;
        hsKey[169] = KeyCode.V;
        hsKey[170] = KeyCode.B;
        hsKey[171] = KeyCode.Q;
        hsKey[172] = KeyCode.W;
        hsKey[173] = KeyCode.E;
        hsKey[174] = KeyCode.R;
        hsKey[175] = KeyCode.Y;
        hsKey[176] = KeyCode.T;

        hsKey[177] = KeyCode.RightBracket;
        hsKey[178] = KeyCode.O;
        hsKey[179] = KeyCode.U;
        hsKey[180] = KeyCode.LeftBracket;
        hsKey[181] = KeyCode.I;
        hsKey[182] = KeyCode.P;
        hsKey[183] = KeyCode.L;
        hsKey[184] = KeyCode.J;
        hsKey[185] = KeyCode.Quote;
        hsKey[186] = KeyCode.K;
        hsKey[187] = KeyCode.Semicolon;
        hsKey[188] = KeyCode.Backslash;
        hsKey[189] = KeyCode.Comma;
        hsKey[190] = KeyCode.N;
        hsKey[191] = KeyCode.M;
        hsKey[192] = KeyCode.Period;

        hsKey[193] = KeyCode.E;

        // Set only after every entry is in place.
        _isKeyTableInit = true;
    }

    #endregion

    // GetValidKeycode
    public static KeyCode GetValidKeycode(KeyCode code)
    {
        // Remapping happens only when the runtime platform is one of the three macOS targets. On
        // any other platform the code is returned as given.
        if (Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            _initKeyTable();

            // Lookup uses the enum's integer value. For example, a code whose value is 160 comes
            // back as KeyCode.A, while a code with no entry is returned unchanged.
            if (hsKey.ContainsKey((int)code))
            {
                return hsKey[(int)code];
            }
            else
            {
                return code;
            }
        }
        else
        {
            return code;
        }
    }

    public static KeyCode GetRuntimeValidKeycode(KeyCode code)
    {
        // Same platform gate as GetValidKeycode; elsewhere the input is returned untouched.
        if (Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer)
        {
            _initKeyTable();

            // The stored integer is cast back to KeyCode, so KeyCode.A comes back as the KeyCode
            // whose value is 160. This reverses the GetValidKeycode step for the six letters in
            // the table.
            if (hsKeyU.ContainsKey(code))
            {
                return (KeyCode)hsKeyU[code];
            }
            else
            {
                return code;
            }
        }
        else
        {
            return code;
        }
    }

    // GetValidKeyChars
    public static string GetValidKeyChars(KeyCode code, EventModifiers mod)
    {
        // Stays null for any key not handled below, so callers get null, not an empty string, for
        // keys that produce no text.
        string str = null;

        // Shift is tested as a single bit of the modifier flags, so other modifiers held at the
        // same time do not affect it.
        bool shift = (((int)mod & (int)EventModifiers.Shift) != 0);

        switch (code)
        {
            case KeyCode.World0: str = shift ? "±" : "§"; break;
            // Navigation and editing keys return a lowercase key name rather than a character.
            case KeyCode.LeftArrow: str = "leftArrow"; break;
            case KeyCode.RightArrow: str = "rightArrow"; break;
            case KeyCode.UpArrow: str = "upArrow"; break;
            case KeyCode.DownArrow: str = "downArrow"; break;
            case KeyCode.PageUp: str = "pageUp"; break;
            case KeyCode.PageDown: str = "pageDown"; break;
            case KeyCode.Home: str = "home"; break;
            case KeyCode.End: str = "end"; break;
            case KeyCode.Delete: str = "delete"; break;

            // Additional keys
            case KeyCode.Alpha0: str = shift ? ")" : "0"; break;
            // Top-row digits and punctuation pick the upper symbol when Shift is held. For
            // example, Alpha2 gives "2", or "@" with Shift.
            case KeyCode.Alpha1: str = shift ? "!" : "1"; break;
            case KeyCode.Alpha2: str = shift ? "@" : "2"; break;
            case KeyCode.Alpha3: str = shift ? "#" : "3"; break;
            case KeyCode.Alpha4: str = shift ? "$" : "4"; break;
            case KeyCode.Alpha5: str = shift ? "%" : "5"; break;
            case KeyCode.Alpha6: str = shift ? "^" : "6"; break;
            case KeyCode.Alpha7: str = shift ? "&" : "7"; break;
            case KeyCode.Alpha8: str = shift ? "*" : "8"; break;
            case KeyCode.Alpha9: str = shift ? "(" : "9"; break;
            case KeyCode.Minus: str = shift ? "_" : "-"; break;
            case KeyCode.Equals: str = shift ? "+" : "="; break;
            case KeyCode.LeftBracket: str = shift ? "{" : "["; break;
            case KeyCode.RightBracket: str = shift ? "}" : "]"; break;
            case KeyCode.Backslash: str = shift ? "|" : "\\"; break;
            case KeyCode.BackQuote: str = shift ? "~" : "`"; break;
            case KeyCode.Semicolon: str = shift ? ":" : ";"; break;
            case KeyCode.Quote: str = shift ? "\"" : "'"; break;
            case KeyCode.Slash: str = shift ? "?" : "/"; break;
            case KeyCode.Comma: str = shift ? "<" : ","; break;
            case KeyCode.Period: str = shift ? ">" : "."; break;

            // Keypad keys ignore Shift and always give the same character. Return and KeypadEnter
            // both give "enter".
            case KeyCode.Keypad0: str = "0"; break;
            case KeyCode.Keypad1: str = "1"; break;
            case KeyCode.Keypad2: str = "2"; break;
            case KeyCode.Keypad3: str = "3"; break;
            case KeyCode.Keypad4: str = "4"; break;
            case KeyCode.Keypad5: str = "5"; break;
            case KeyCode.Keypad6: str = "6"; break;
            case KeyCode.Keypad7: str = "7"; break;
            case KeyCode.Keypad8: str = "8"; break;
            case KeyCode.Keypad9: str = "9"; break;
            case KeyCode.KeypadDivide: str = "/"; break;
            case KeyCode.KeypadMultiply: str = "*"; break;
            case KeyCode.KeypadMinus: str = "-"; break;
            case KeyCode.KeypadPlus: str = "+"; break;
            case KeyCode.KeypadPeriod: str = "."; break;
            case KeyCode.Backspace: str = "backspace"; break;
            case KeyCode.Return: str = "enter"; break;
            case KeyCode.KeypadEnter: str = "enter"; break;
            case KeyCode.Tab: str = "tab"; break;

            default:
                // Caps Lock inverts the Shift state for letters: Shift alone or Caps Lock alone
                // gives upper case, and both together give lower case.
                bool capsLock = (((int)mod & (int)EventModifiers.CapsLock) != 0) ? !shift : shift;

                // Letters rely on KeyCode.A to KeyCode.Z having the values of lowercase ASCII 'a'
                // to 'z', so casting the code to char gives the letter. For example, KeyCode.A
                // becomes "a", or "A" when capsLock is true.
                if (code >= KeyCode.A && code <= KeyCode.Z)
                {
                    int asci = (int)code;
                    str = char.ToString((char)asci);
                    str = capsLock ? str.ToUpper() : str;
                }
                // Any code that is neither in the switch nor a letter leaves str null.
                break;
        }
        return(str);
    }
    
    // FB Call function
    /////////////////////////////////////////////////////////////////////////////
    public static void ShowErrorMessageDialog(StatusCodeDef statusCode)
    {
        // Delegates to the two-argument overload with needRelogin set to false.
        ShowErrorMessageDialog(statusCode, false);
    }

    public static void ShowErrorMessageDialog(StatusCodeDef statusCode, bool needRelogin)
    {
        // OK never opens a dialog, so callers can pass any result code without checking it first.
        if (statusCode == StatusCodeDef.OK)
        {
            return;
        }

        string errorText = string.Empty;
        // Set only for the OAuth exception and the missing cookie, which attach a restart handler
        // to the dialog's OK button.
        bool needRestart = false;
        switch (statusCode)
        {
            case StatusCodeDef.NOT_JSON_DATA: 
                errorText = "Server return not JSON data!";
                break;

            case StatusCodeDef.FBREQ_ERROR: 
                errorText = "Server request error!";
                break;

            case StatusCodeDef.FBREQ_ERROR_SERVER_PARSING: 
                errorText = "Server could not understand sending request!";
                break;

            case StatusCodeDef.FBREQ_OAUTH_EXCEPTION: 
                errorText = "Invalid facebook session<br>Need relogin!";
                needRestart = true;
                break;

            case StatusCodeDef.FBREQ_NOTDEFINED_EXCEPTION: 
                errorText = "Not defined facebook exception!";
                break;

            case StatusCodeDef.UNKNOWN_JSON:
                errorText = "Server return unknown JSON format!";
                break;

			case StatusCodeDef.FBREQ_MISSING_COOKIE:
                errorText = "Missing user cookie to validate session user!";
                needRestart = true;
				break;

            // Any other code, including FBREQ_MISSING_PERMISSION from CheckFBPermGetResponce, ends
            // here with a generic text.
            default: // not VALID
                errorText = "Unknown json error!";
                break;
        }

        // The array passed to setText holds the message id followed by the detail text chosen
        // above.
        object[] messageParameter = new object[]
        {
            "MT_Message_ErrorRequest",
            errorText
        };

        // The form is shown first and then configured by setText, init and setTitle. init sets
        // OK-only mode and adds the restart callback only when needRestart is set.
        InfoMessageForm dialog = InfoMessageForm.show();
        dialog.setText(messageParameter);
        if (needRestart)
        {
            dialog.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, new InfoMessageForm.OnButtonClicked(OnButtonClicked_RestartAndAuth), null);
        }
        else
        {
            dialog.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null);
        }
        dialog.setTitle(new object[] { "MT_Title_ErrorRequest" });
    }

    private static void OnButtonClicked_RestartAndAuth(InfoMessageForm.InfoButton button)
    {
        // Passes true to RestartApplication once the user acknowledges a session error.
        GameCore.instance.RestartApplication(true);
    }


    /// <summary>
    /// Succeeds only when the response passes CheckFBResponce, has a "data" array, and the array's
    /// first element has a "publish_actions" property. No dialog is shown at any step.
    /// </summary>
    public static bool CheckFBPermGetResponce(WWW wwwObject, out StatusCodeDef statusCode)
    {
        StatusCodeDef resultCode = StatusCodeDef.OK;
        JObject jsonData = null;

        if (CheckFBResponce(wwwObject, out jsonData, out resultCode, false))
        {
            if (jsonData.Property("data") != null)
            {
                // Preset so that a "data" array whose first entry lacks publish_actions ends as
                // FBREQ_MISSING_PERMISSION.
                resultCode = StatusCodeDef.FBREQ_MISSING_PERMISSION;
                try
                {
                    // An empty array, a non-array value or a non-object first entry throws here.
                    // The catch below turns that into UNKNOWN_JSON.
                    JArray jsonList = jsonData.Value<JArray>("data");
                    JObject dataObj = jsonList[0].Value<JObject>();
                    if (dataObj.Property("publish_actions") != null)
                    {
                        OSXNative.LogStrW("publish_actions - FOUND!");
                        statusCode = StatusCodeDef.OK;
                        return true;
                        // ok
                    }
                }
                catch
                {
                    resultCode = StatusCodeDef.UNKNOWN_JSON;
                }
            }
            else
            {
                OSXNative.LogStrE("status_code = StatusCodeDef.UNKNOWN_JSON");
                resultCode = StatusCodeDef.UNKNOWN_JSON;
            }
        }
        else
        {
            // resultCode already holds the code set by CheckFBResponce, such as FBREQ_ERROR or
            // NOT_JSON_DATA.
            OSXNative.LogStrE("CheckFBResponce() == FALSE");
        }

        statusCode = resultCode;
        return false;
    }

    /// <summary>
    /// Treats a post as successful when the parsed response has an "id" property. On failure, a
    /// dialog is shown only if needShowErrorDialog is set, because CheckFBResponce is called here
    /// with dialogs off.
    /// </summary>
    public static bool CheckFBPostResponce(WWW wwwObject, out StatusCodeDef statusCode, bool needShowErrorDialog)
    {
        StatusCodeDef resultCode = StatusCodeDef.OK;
        JObject jsonData = null;

        if (CheckFBResponce(wwwObject, out jsonData, out resultCode, false))
        {
            // check valid key
            if (jsonData.Property("id") != null)
            {
                statusCode = StatusCodeDef.OK;
                return true;
                // success
            }
            else
            {
                // Valid JSON with neither an "id" nor an "error" object ends as UNKNOWN_JSON.
                resultCode = StatusCodeDef.UNKNOWN_JSON;
            }
        }

        if (needShowErrorDialog)
        {
            ShowErrorMessageDialog(resultCode);
        }
        statusCode = resultCode;
        return false;
    }

    /// <summary>
    /// Returns true when there was no transport error, the body parsed as JSON, and it has no
    /// "error" object. jsonData is null when the request failed or parsing failed. Despite its
    /// name, dialogShown acts as a failure flag: it is true on every failure path, whether or not a
    /// dialog appears.
    /// </summary>
    private static bool CheckFBResponce(WWW wwwObject, out JObject jsonData, out StatusCodeDef statusCode, bool needShowErrorDialog)
    {
        StatusCodeDef resultCode = StatusCodeDef.OK;
        JObject resultJsonObject = null;
        bool dialogShown = true;

        // A non-empty WWW error skips parsing entirely, so jsonData stays null.
        if (!string.IsNullOrEmpty(wwwObject.error))
        {
            // sended request error
            dialogShown = true;
            resultCode = StatusCodeDef.FBREQ_ERROR;
            string errTxt = wwwObject.error;
            Debug.LogError("FBREQ Error: " + errTxt + "\n");

            // A "502 ..." error means the server failed to handle the request
            if (!string.IsNullOrEmpty(errTxt) && errTxt.StartsWith("502"))
            {
                resultCode = StatusCodeDef.FBREQ_ERROR_SERVER_PARSING;
            }
        }
        else
        {
            string jsonString = wwwObject.text;
            // ConvertJsonData returns true when parsing succeeded, so the negation is true on
            // failure.
            dialogShown = !ConvertJsonData(jsonString, out resultJsonObject, ref resultCode, needShowErrorDialog);
            // Only an object that parsed is checked, since VerifyFBError reads its properties
            // directly.
            if (!dialogShown)
            {
                // check ERROR!
                dialogShown = VerifyFBError(resultJsonObject, ref resultCode);
            }
        }

        if (needShowErrorDialog && dialogShown)
        {
            ShowErrorMessageDialog(resultCode);
        }
        statusCode = resultCode;
        jsonData = resultJsonObject;
        // The inverse of the failure flag, so true means jsonData holds usable JSON.
        return !dialogShown;
    }

    // Verify FB Json IS valid (by error part)
    // ret = true - JsonData contains error
    private static bool VerifyFBError(JObject jsonData, ref StatusCodeDef statusCode)
    {
        // verify request error - example:
        /*        {
            "error": {
                "message": "An unknown error has occurred.",
                "type": "OAuthException",
                "code": 1,
                "error_user_title": "New Title",
                "error_user_msg": "New message"
            }
        }
        */
        JProperty errTag = jsonData.Property("error");
        // Only an "error" property marks the response as failed. Without one the method returns
        // false and leaves statusCode untouched.
        if (errTag != null)
        {
            JObject errJsonData = errTag.Value.ToObject<JObject>();
            if (errJsonData.Property("message") != null)
            {
                Debug.LogError("Facebook request error: " + errJsonData["message"] + (errJsonData.Property("code") != null ? "\nErrorCode: " + errJsonData["code"] + "\n" : "\n"));
            }
            // A missing "type" yields a placeholder string that falls to the default case.
            string errorType = errJsonData.Property("type") != null ? errJsonData.Property("type").Value.ToString() : "Unknown error type";
            switch (errorType)
            {
                // Only OAuthException gets its own code. Every other type string becomes
                // FBREQ_NOTDEFINED_EXCEPTION, and both branches return true.
                case "OAuthException": statusCode = StatusCodeDef.FBREQ_OAUTH_EXCEPTION; return true;
                default: statusCode = StatusCodeDef.FBREQ_NOTDEFINED_EXCEPTION; return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Parses the raw text into a JObject. On any exception the result is NOT_JSON_DATA with a null
    /// jsonData, and the dialog is optional. The incoming statusCode is overwritten either way, and
    /// the return value is true exactly when it ends as OK.
    /// </summary>
    private static bool ConvertJsonData(string jsonString, out JObject jsonData, ref StatusCodeDef statusCode, bool needShowErrorDialog)
    {
        JObject resultJsonObject = null;
        StatusCodeDef resultCode = StatusCodeDef.OK;

        Tablet.Logger.Info("\n[FACEBOOK]: ConvertFBResponce: {0}", jsonString);
        try
        {
            resultJsonObject = JObject.Parse(jsonString);
        }
        catch (System.Exception ex)
        {
            resultCode = StatusCodeDef.NOT_JSON_DATA;
            resultJsonObject = null;

            Debug.LogError("JSONERROR 'NOT_JSON_DATA', Exception: " + ex.Message + "\nJSON STACK_TRACE: " + ex.StackTrace + "\n");
            if (needShowErrorDialog)
            {
                ShowErrorMessageDialog(resultCode);
            }
        }
        jsonData = resultJsonObject;
        statusCode = resultCode;
        return (resultCode != StatusCodeDef.NOT_JSON_DATA);
    }
}
