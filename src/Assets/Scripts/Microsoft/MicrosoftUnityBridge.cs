/*
 * Defines the platform bridge for store purchases, price lookup, Facebook login, a native keyboard
 * and SDK updates, with results delivered through callbacks instead of return values.
 * IWin8UnityBridge adds a getter for the user id.
 */
using System.Collections.Generic;
using System;

namespace MicrosoftBridge
{
    public interface IMicrosoftUnityBridge
    {
        /// <summary>
        /// The success callback receives a string and the failure callback receives the exception.
        /// </summary>
        void Purchase(string productId, Action<string> successCallback, Action<Exception> failureCallback);
        void ConsumePurchase(string productId);
        /// <summary>
        /// The callback receives two separate string lists.
        /// </summary>
        void GetActivePurchasesReceipts(Action<List<string>,List<string>> callback);
        void GetProductsFormattedPrices(Action<Dictionary<string,string>> callback);

        void FacebookLogin(Action<string> onLogonCallback);
        void ShowNativeKeyboardUI(Action<string> onEditingFinished, Action onEditingCancelled);
        void ParseSDKUpdate(string language, string deviceId);
    }

    public interface IWin8UnityBridge : IMicrosoftUnityBridge
    {
        string GetUserId();
    }
}
