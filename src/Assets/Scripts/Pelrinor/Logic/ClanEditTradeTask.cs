/*
 * Buys the creation or renaming of a clan through the Item Mall flow. The static addTask factory
 * fills in the names, picks the create or rename item from the base coefficients and queues the
 * task. Execution screens both names with the word filter, then asks the server for a create or
 * rename context and either sends the buy request or shows an error dialog and fails.
 */
using System;

namespace Logic
{
    using Gui;
    using Loot;
    using SharedTypes;
    using UnityEngine;
    using Common;
    using ZENRAVIAClient.UnityClient;
    using Common.Logger;
    
    /// <summary>
    /// Трейн для покупки создания или переименования клана.
    /// </summary>
    public sealed class ClanEditTradeTask : ItemMallTradeTask
    {
        private string fullName;
        private string smallName;
        /// <summary>
        /// True selects renaming and false selects creation; it decides both the shop item in
        /// addTask and the server call in _execute.
        /// </summary>
        private bool bIsEdit;
        private static readonly Logger _log = Logger.get(typeof(ClanEditTradeTask));

        /// <summary>
        /// Private, so tasks are built only through addTask; each task buys one clan edit.
        /// </summary>
        private ClanEditTradeTask()
        {
            this.isSilent = true;
            this.count = 1;
        }

        public static void addTask(string fullName, string smallName, bool bIsEdit, System.Action<TradeTask.State> action)
        {
            var session = GameCore.getSession();

            var task = new ClanEditTradeTask();
            task.stateChanged += action;
            task.fullName = fullName;
            task.smallName = smallName;
            task.bIsEdit = bIsEdit;

            // Picks the Item Mall lot for the rename or create item; the next line repeats the
            // same id choice for the item description, so both stay consistent.
            task.shopItem = session.playerData.itemsForCredits.getLotDataByItemId(bIsEdit ? session.baseCoefficients.clan_renameItemId : session.baseCoefficients.clan_createItemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
            task.itemDesc = GameCore.getSession().itemsConstructor.getBaseItemDesc(bIsEdit ? session.baseCoefficients.clan_renameItemId : session.baseCoefficients.clan_createItemId);

            // The stateChanged handler is attached before the task is queued, so the caller also
            // sees the Started state.
            session.addTask(task);
        }

        
        protected override void _execute(Action<bool> callback)
        {
            // A name flagged by the word filter stops the purchase before any server call: the
            // matching error dialog is queued and the callback reports failure, so the trade ends
            // as Failed.
            if (FoulFilter.Instance.checkString(this.fullName))
            {
                _checkError(ClanActionErrorCode.FullNameAlreadyExist, 0);
                callback(false);
            }
            else if (FoulFilter.Instance.checkString(this.smallName))
            {
                _checkError(ClanActionErrorCode.ShortNameAlreadyExist, 0);
                callback(false);
            }
            else if (this.bIsEdit)
            {
                _log.Info("begin edit clan {0}", (object)fullName);

                // Only an Ok error code lets the context reach the buy request; any other code
                // shows its dialog and fails the trade.
                GameCore.getSession().serverLocation.getRenameClanTradeContext(this.fullName, this.smallName, (context, status) =>
                {
                    _log.Info("result edit clan = {0}", (object)context.errorCode);

                    if (context.errorCode == ClanActionErrorCode.Ok)
                    {
                        this._sendBuyRequest(context.tradeContext, status, callback);
                    }
                    else
                    {
                        this._checkError(context.errorCode, status);
                        callback(false);
                    }
                });
            }
            else
            {
                _log.Info("begin create clan {0}", (object)fullName);

                GameCore.getSession().serverLocation.getCreateClanTradeContext(this.fullName, this.smallName, (context, status) =>
                {
                    _log.Info("result create clan = {0}", (object)context.errorCode);

                    if (context.errorCode == ClanActionErrorCode.Ok)
                    {

                        this._sendBuyRequest(context.tradeContext, status, callback);
                    }
                    else
                    {
                        this._checkError(context.errorCode, status);
                        callback(false);
                    }
                });
            }
        }

        /// <summary>
        /// Maps the error code to a localization key, with every unlisted code falling back to the
        /// unknown-error key, and queues an OK-only dialog with the shared clan error title.
        /// </summary>
        protected void _checkError(ClanActionErrorCode errorCode, int status)
        {
            string txt = string.Empty;
            switch (errorCode)
            {
                case ClanActionErrorCode.FullNameAlreadyExist:
                    txt = "CEFT_ErrorMessageFullNameAlreadyExist";
                    break;
                case ClanActionErrorCode.ShortNameAlreadyExist:
                    txt = "CEFT_ErrorMessageShortNameAlreadyExist";
                    break;
                case ClanActionErrorCode.PlayerAlreadyHaveClan:
                    txt = "CEFT_ErrorMessagePlayerAlreadyHaveClan";
                    break;
                default:
                    txt = "CEFT_ErrorMessageUnknownError";
                    break;
            }

            InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
            task.setTitle("CEFT_ErrorMessageTitle");
            task.setText(txt);

            GameCore.getSession().addTask(task);
        }
    }
}
