/*
 * Queues incoming clan invitations and shows them to the player one dialog at a time. It also
 * sends outgoing invitations after local permission, rate and size checks. Incoming invites enter
 * through clanInviteEvent, are deferred onto the session task queue, and are stored with their
 * arrival time. _inviteNext and _invite then show them while canInvite is true, and closing a
 * dialog lifts the lock and pulls the next one. Server replies for both directions go through
 * _checkError, which turns error codes into message dialogs. One shared instance holds the queue,
 * the open-dialog flag and the recent-send timestamps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Logic;
using Gui;
using Common;

namespace Clans
{
    public class ClanInviteManager
    {
        //log attributes
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanInviteManager));

        /// <summary>
        /// False while an incoming invite dialog is open. _invite clears it and the dialog callback
        /// sets it again, so this class shows at most one invite dialog at a time.
        /// </summary>
        public bool canInvite { get; protected set; }

        /// <summary>
        /// Set only for the length of the _checkError call in the answer callback, so the ClanFull
        /// case can name the clan. It is null at all other times.
        /// </summary>
        private SharedTypes.InviteClanData _currentInviteClanData = null;
        /// <summary>
        /// Pending incoming invites, keyed by their data and valued by the local time each was
        /// received. That time drives both the expiry pruning and the check made when Yes is
        /// pressed.
        /// </summary>
        protected Dictionary<SharedTypes.InviteClanData, DateTime> _inviteCollection = new Dictionary<SharedTypes.InviteClanData,DateTime>();
        /// <summary>
        /// Times of recent outgoing invites. sendInvite prunes entries older than
        /// clan_inviteRequestTimeout seconds and refuses to send when the remaining count reaches
        /// clan_inviteCountPerTimeout.
        /// </summary>
        private List<DateTime> _lastInvates = new List<DateTime>();

        private static ClanInviteManager _clanInviteManager = null;
        /// <summary>
        /// Creates the single instance lazily on the first call. The constructor is private, so
        /// every caller shares the same queue and flags.
        /// </summary>
        public static ClanInviteManager instance()
        {
            if(_clanInviteManager == null)
            {
                _clanInviteManager = new ClanInviteManager();
            }
            return _clanInviteManager;
        }
     
        private ClanInviteManager()
        {
            canInvite = true;
        }

        internal void clanInviteEvent(SharedTypes.InviteClanData inviteClanData)
        {
            _log.Debug("clanInviteEvent({0})", inviteClanData.clanId);
            // The invite is not added here. It is wrapped in a task on the session queue, so the
            // queue and dialogs change only when that task runs.
            GameCore.getSession().addTask(new UpdateCallbackTask(() => 
            {
                ClanInviteManager.instance()._addClanInvite( inviteClanData);
            }));
        }

        protected void _addClanInvite(SharedTypes.InviteClanData inviteClanData)
        {
            _log.Debug("_addClanInvite");

            // Dictionary.Add throws if an equal key is already queued. The invite is stored even
            // while a dialog is open, and it waits until that dialog closes and _inviteNext runs.
            _inviteCollection.Add(inviteClanData, DateTime.Now);
            if(canInvite)
            {
                _inviteNext();
            }
        }

        protected void _inviteNext()
        {
            _log.Debug("_inviteNext");

            int inviteTimeLimit = GameCore.getSession().baseCoefficients.clan_inviteAnswerTimeout;

            if (_inviteCollection.Count > 0)
            {
                // Walks the pending invites, dropping those older than clan_inviteAnswerTimeout
                // seconds and showing the first one still in time. For example, with a limit of
                // 60, an invite stored 75 seconds ago is removed, while one from 20 seconds ago is
                // shown. Removing an entry invalidates the enumerator, so a fresh one is taken and
                // the walk restarts from the beginning.
                IDictionaryEnumerator enumerator = _inviteCollection.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<SharedTypes.InviteClanData, DateTime> pair = (KeyValuePair<SharedTypes.InviteClanData, DateTime>)enumerator.Current;
                    TimeSpan ts = DateTime.Now - pair.Value;
                    if (ts.TotalSeconds > inviteTimeLimit)
                    {
                        _inviteCollection.Remove(pair.Key);
                        enumerator = _inviteCollection.GetEnumerator();
                        continue;
                    }

                    _invite(pair.Key);
                    break;
                }
            }
        }

        protected void _invite( SharedTypes.InviteClanData inviteClanData)
        {
            _log.Debug("_invite");

            int inviteTimeLimit = GameCore.getSession().baseCoefficients.clan_inviteAnswerTimeout;

            if (canInvite)
            {
                LogicSession logicSession = GameCore.getSession();

                // Cleared before the dialog opens, so an invite arriving through _addClanInvite
                // meanwhile is only queued.
                canInvite = false;

                InfoMessageForm infoMessageForm = InfoMessageForm.show();
                infoMessageForm.setTitle(new string[] { "CIM_InviteTitle" });
                // The clan tag is the prefix, the transliterated short name capped at
                // clan_shortNameSymbolsMaxCount, and the suffix, joined with no separator.
                infoMessageForm.setText(new string[] { "CIM_InviteContent",
                    string.Join("", new string[] {  logicSession.baseCoefficients.clan_shortNamePrefix,
                                                    Translit.translit(inviteClanData.shortClanName, logicSession.baseCoefficients.clan_shortNameSymbolsMaxCount),
                                                    logicSession.baseCoefficients.clan_shortNameSuffix } ),
                    Translit.translit(inviteClanData.heroName), 
                    Translit.translit(inviteClanData.fullClanName)
                });
                infoMessageForm.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton btn) =>
                {
                    if (btn == InfoMessageForm.InfoButton.Yes)
                    {
                        // Age is measured from receipt, not from when the dialog opened. An invite
                        // left on screen past the limit therefore shows a timeout message instead
                        // of being answered.
                        if ((DateTime.Now - _inviteCollection[inviteClanData]).TotalSeconds > inviteTimeLimit)
                        {
                            _showError(new string[] { "CIM_InviteContentTimeout" });
                        }
                        else
                        {
                            GameCore.getSession().serverLocation.inviteClanAnswer(inviteClanData.clanId, inviteClanData.heroId,
                                (int result, int status) =>
                                {
                                    _log.Info("inviteClanAnswer({0}, {1})", result, status);
                                    // Cleared right after _checkError, so checks coming from
                                    // sendInvite never see this clan's data.
                                    _currentInviteClanData = inviteClanData;
                                    _checkError(result, status);
                                    _currentInviteClanData = null;

                                    SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
                                    if (socialNetworkApi != null)
                                    {
                                        socialNetworkApi.SendCustomEventStatisticsJS("InvitationAccepted", "Clan", null, null, null, null);
                                        socialNetworkApi.SendCustomEventStatisticsJS("MembersCountChange", "Clan", null, null, null, null);
                                    }
                                }
                            );
                        }
                    }

                    // Runs for Yes and No alike and does not depend on the server reply. The
                    // invite leaves the queue, the lock lifts, and the next pending invite, if
                    // any, is shown.
                    _inviteCollection.Remove(inviteClanData);
                    canInvite = true;
                    _inviteNext();

                }, null);
            }
        }

        protected void _showError(params object[] error)
        {
            InfoMessageForm infoMessageForm = InfoMessageForm.show();
            infoMessageForm.setTitle(new string[] { "CIM_InviteTitle" });
            infoMessageForm.setText(error);
            infoMessageForm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null);
        }

        protected void _checkError(int result, int status)
        {
            // Only a status of 0 leads to a message. Any other status, and any result code not
            // listed below, shows nothing.
            if (status == 0)
            {
                switch ((SharedTypes.ClanActionErrorCode)result)
                {
                    case SharedTypes.ClanActionErrorCode.LimitClanRequestInvite:
                        _showError(new string[] { "CIM_LimitClanRequestInvite" });
                        break;

                    case SharedTypes.ClanActionErrorCode.MinPlayerLevelLimit:
                        _showError(new string[] { "CIM_MinPlayerLevelLimit" });
                        break;

                    case SharedTypes.ClanActionErrorCode.ClanFull:
                        // Without stored invite data, as when the reply comes from sendInvite,
                        // ClanFull shows no dialog.
                        if (_currentInviteClanData != null)
                        {
                            _showError(new string[] { "CIM_ClanFull", _currentInviteClanData.fullClanName });
                        }
                        break;

                    case SharedTypes.ClanActionErrorCode.InviteRequestNotFound:
                        _showError(new string[] { "CIM_InviteRequestNotFound" });
                        break;

                    case SharedTypes.ClanActionErrorCode.InviteRequestTimeout:
                        _showError(new string[] { "CIM_InviteRequestTimeout" });
                        break;

                    case SharedTypes.ClanActionErrorCode.PlayerAlreadyHaveClan:
                        _showError(new string[] { "CIM_PlayerAlreadyHaveClan" });
                        break;
                }
            }
        }

        public void sendInvite(UInt64 heroId, String heroName)
        {
            LogicSession logicSession = GameCore.getSession();

            SharedTypes.ClanDescription player_cd = logicSession.playerData.clanDescription;
            // With no clan description the permission check is skipped and the send continues.
            if (player_cd != null && !player_cd.checkPermission(SharedTypes.ClanDescription.ClanAction.InviteInClan, logicSession.playerData.description.heroId))
            {
                _log.Error("send invite permission denied!");
                return;
            }

            // Uses the same restart-after-remove pattern as _inviteNext, because List.Remove
            // invalidates the enumerator.
            List<DateTime>.Enumerator enumerator = _lastInvates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                TimeSpan ts = DateTime.Now - enumerator.Current;
                if(ts.TotalSeconds > logicSession.baseCoefficients.clan_inviteRequestTimeout)
                {
                    _lastInvates.Remove(enumerator.Current);
                    enumerator = _lastInvates.GetEnumerator();
                }
            }

            // For example, with 5 allowed per 3600 seconds and five timestamps younger than an
            // hour, the player gets a limit message naming both numbers, and nothing is sent.
            if (_lastInvates.Count >= logicSession.baseCoefficients.clan_inviteCountPerTimeout)
            {
                InfoMessageTask infoMessageTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                infoMessageTask.setTitle(new string[] { "CIM_InviteTitle" });
                infoMessageTask.setText(new object[] { "CIM_TimeCountLimit", logicSession.baseCoefficients.clan_inviteCountPerTimeout, logicSession.baseCoefficients.clan_inviteRequestTimeout });
                logicSession.addTask(infoMessageTask);
                return;
            }
                
            // Refuses when the member count already reaches the maximum plus one. With a maximum
            // of 30, that means 31 members.
            if(player_cd != null && player_cd.members != null && player_cd.members.Count >= logicSession.baseCoefficients.clan_maxMembersCount + 1 )
            {
                InfoMessageTask infoMessageTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                infoMessageTask.setTitle(new string[] { "CIM_InviteTitle" });
                infoMessageTask.setText(new string[] { "CIM_ClanFull",player_cd.name});
                logicSession.addTask(infoMessageTask);
                return ;
            }

            // The server request is sent only if the player confirms with Yes. Its reply goes
            // through _checkError and then a statistics event.
            InfoMessageTask clanInviteConfirmation = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton button) =>
            {
                if (button == InfoMessageForm.InfoButton.Yes)
                {
                    GameCore.getSession().serverLocation.inviteClanRequest(heroId, (int result, int status) =>
                    {
                        _log.Info("inviteClanRequest({0}, {1})", result, status);
                        _checkError(result, status);

                        SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
                        if (socialNetworkApi != null)
                        {
                            socialNetworkApi.SendCustomEventStatisticsJS("InvitationSended", "Clan", null, null, null, null);
                        }
                    });
                }
            });
            clanInviteConfirmation.setTitle(new String[] { "CIM_InviteTitle" });
            clanInviteConfirmation.setText(new String[] { "CIM_Confidence", heroName });
            logicSession.addTask(clanInviteConfirmation);
        }

        /// <summary>
        /// Tells the player through a queued OK dialog, passing the event's data string into the
        /// message.
        /// </summary>
        public void onClanMemberKick(SharedTypes.StringDataStruct stringDataStruct)
        {
            InfoMessageTask infoMessageTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
            infoMessageTask.setTitle(new string[] { "CIM_InfoTitle" });
            infoMessageTask.setText(new string[] { "CIM_InfoClanMemberKick", stringDataStruct.data });
            GameCore.getSession().addTask(infoMessageTask);
        }

        public void onClanDissolve(SharedTypes.StringDataStruct stringDataStruct)
        {
            InfoMessageTask infoMessageTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
            infoMessageTask.setTitle(new string[] { "CIM_InfoTitle" });
            infoMessageTask.setText(new string[] { "CIM_InfoClanDissolve", stringDataStruct.data });
            GameCore.getSession().addTask(infoMessageTask);
        }

        /// <summary>
        /// True only when the player has a clan and is its leader.
        /// </summary>
        public bool isLeader()
        {
            SharedTypes.ClanDescription cd = GameCore.getSession().playerData.clanDescription;
            UInt64 playerHeroId = GameCore.getSession().playerData.description.heroId;
            if (cd != null && cd.leaderHeroId == playerHeroId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves the role test to the clan description, and returns false when there is no clan.
        /// </summary>
        public bool isLeaderOrOfficer()
        {
            SharedTypes.ClanDescription cd = GameCore.getSession().playerData.clanDescription;
            if (cd != null)
            {
                return cd.isLeaderOrOfficer(GameCore.getSession().playerData.description.heroId);
            }
            return false;
        }
    }
}
