/*
 * Asks the player to accept an invitation from another hero and reports the answer through a
 * callback keyed by request id. handleTask raises the scene-load block flag and asks the neighbour
 * manager for the inviter's description. _getInfoCallbackFunc checks the reply, loads the avatar
 * when a social network API exists, and _showMessage then opens the request form. Whether an
 * invitation is allowed is checked both before the task starts and again just before the form
 * opens, because the avatar load takes time. The request ends in _msgBoxClosed or removeTask, and
 * removeTask clears the flags so the block is lifted.
 */
using System.Collections.Generic;
using Common;
using Gui;
using Logic;
using ZENRAVIA.Server.Location.Neighbours;

namespace Logic
{
    class InviteRequestTask : AdventureTask
    {
        /// <summary>
        /// Receives the request id and the answer cast to int. With RequestResultId's default
        /// numbering, YES is 0 and NO is 1.
        /// </summary>
        public delegate void responseDelegate ( int requestId, int result );
        private responseDelegate _callback;

        private static Common.Logger.Logger _log = Common.Logger.Logger.@get ( typeof ( InviteRequestTask ) );

        public enum Mode {
            Unknown = -1,
            InviteToBattle,
            InviteToNeighbour,
            NeighbourState,
        }
        private Mode _mode = Mode.Unknown;

        public enum RequestResultId
        {
            YES,
            NO,
        }

        /// <summary>
        /// Static, so every InviteRequestTask instance reads and writes this one executing flag
        /// through isExecuting.
        /// </summary>
        protected static bool _executing
        {
            get;
            set;
        }

        public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }
        /// <summary>
        /// When valid, the lookup is by hero id, and the reply's first entry must carry this same
        /// id.
        /// </summary>
        private Protocol.ObjectId _heroId = Protocol.ObjectId.invalidId;
        public Protocol.ObjectId heroId {
            get { return _heroId; }
        }
        private int _playerId = -1;
        private int _requestId = -1;
        private Protocol.SimpleHeroDescription _shd;
        private Graphics.Image _texture;

        public InviteRequestTask ( Mode mode, int requestId, responseDelegate callback )
        {
            _mode = mode;
            _requestId = requestId;
            _callback = callback;
        }

        public InviteRequestTask ( Mode mode, Protocol.ObjectId heroId, int requestId, responseDelegate callback )
            : this(mode, requestId, callback)
        {
            _heroId = heroId;
        }

        public override bool canHandle ()
        {
            if ( !base.canHandle () )
                return false;
            // A refusal here is not a retry: the request is answered No through _msgBoxClosed, the
            // task is removed, and then false is returned.
            if ( !_isCanBeInvitedNow () )
            {
                _msgBoxClosed ( InviteRequestForm.Button.No );
                return false;
            }
            // Waits while another task holding BLOCK_LOAD_SCENE is executing. This task raises
            // that flag itself in handleTask, so invite tasks are handled one after another.
            if ( GameCore.getSession().hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE) )
                return false;
            return true;
        }

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            // Set before the asynchronous lookup so the scene is not loaded while the reply or the
            // form is pending; removeTask clears it.
            _flags.Init(BLOCK_LOAD_SCENE, true);

            if ( _heroId != Protocol.ObjectId.invalidId )
            {
                List<ulong> idList = new List<ulong>();
                idList.Add(_heroId.value);
                GameCore.getSession().neighbourManager.getInfoByHeroId(idList, _getInfoCallbackFunc);
            }
            else if (_playerId != -1)
            {
                List<uint> idList = new List<uint>();
                idList.Add((uint)_playerId);
                GameCore.getSession().neighbourManager.getInfoByClientId(idList, _getInfoCallbackFunc);
            }
            else
            {
                // With neither id set, the task ends at once and _callback is never invoked.
                _log.Error("Incorrect player or hero Id");
                return true;
            }


            // False keeps the task alive until the info callback or the form's close handler calls
            // removeTask.
            return false;
        }

        protected bool _isCanBeInvitedNow ()
        {
            var ls = GameCore.getSession ();
            bool ret = true;
            // Invitations are refused while the player is moving or about to move on the location,
            // while waiting for a battle to start, or while a tutorial is started or its final
            // part is enabled.
            if ( (ls.location != null && (ls.location.isMoving || ls.location.startMoving)) ||
                        ls.waitingForStartBattle ||
                        TutorialManager.Singleton.Enabled ( TutorialPart.FinalPart ) ||
                        TutorialManager.Singleton.Started )
                ret = false;
            return ret;
        }

        protected void _getInfoCallbackFunc (List<Protocol.SimpleHeroDescription> result, int status)
        {
            // A nonzero status is handled the same way as an empty reply.
            if (status != 0)
            {
                UnityEngine.Debug.LogError(string.Format("Callback _getInfoCallbackFunc called with error status {0}", status));
                result = null;
            }

            if (result == null || result.Count == 0)
            {
                // The task is dropped without calling _callback, so the requester gets no answer
                // in this case.
                removeTask ();
                return;
            }

            Protocol.SimpleHeroDescription shd = result [0];
            // Only the first entry is checked. It is accepted when the hero id is valid and
            // matches; otherwise it must match _playerId. Example: with _heroId invalid and
            // _playerId 5, an entry with clientId 5 is accepted, while clientId 7 logs an error
            // and removes the task.
            if ( !(_heroId != Protocol.ObjectId.invalidId && shd.heroId == _heroId) )
            {
                if (_playerId == -1 || result[0].clientId != _playerId)
                {
                    _log.Error("Incorrect SimpleHeroDescription");
                    removeTask ();
                    return;
                }
            }

            _shd = shd;

            var api = GameCore.getSocialNetworkApi ();
            if ( api != null )
            {
                // The form opens from _onPlayerFaceImageLoaded once the avatar arrives. Without an
                // API it opens right away with no texture.
                api.LoadAvatar ( _shd.avatar, _shd.sex, _onPlayerFaceImageLoaded, true, null );
            }
            else
            {
                _showMessage ();
            }
        }
        void _onPlayerFaceImageLoaded ( object param, Graphics.Image texture )
        {
            if ( texture == null )
                UnityEngine.Debug.Log ( "Why texture is null ???" );
            _texture = texture;
            _showMessage ();
        }

        void _showMessage ()
        {
            // The task may have been removed while the avatar was loading, and showing the form
            // then would answer a request that no longer exists.
            if ( isRemoving )
                return;
            // Checked again because the state may have changed since canHandle; a refusal answers
            // No.
            if ( !_isCanBeInvitedNow () )
            {
                _msgBoxClosed ( InviteRequestForm.Button.No );
                return;
            }

            string title = string.Empty;
            bool showButtons = true;
            bool scrollable = true;
            // Only InviteToBattle gets a title. The other modes pass an empty string.
            switch ( _mode )
            {
            case Mode.InviteToBattle:
                title = "MT_JoinToBattle";
                break;
                case Mode.InviteToNeighbour:
                    break;
                case Mode.NeighbourState:
                {
                    break;
                }
            }
            // showButtons stays true here, so the form always gets Ok and No buttons.
            Gui.InviteRequestForm.Show ( _shd, title, showButtons ? InviteRequestForm.ButtonsMode.OkNo : InviteRequestForm.ButtonsMode.Ok, scrollable, _msgBoxClosed, _texture );
        }

        protected void _msgBoxClosed( InviteRequestForm.Button btn )
        {
            // Any button other than No counts as YES, Ok included. AbortRequest sends no answer at
            // all, but the task is still removed.
            RequestResultId result = RequestResultId.YES;
            if ( btn == InviteRequestForm.Button.No )
                result = RequestResultId.NO;
            if ( btn != InviteRequestForm.Button.AbortRequest )
            {
                if ( _callback != null)
                    _callback ( _requestId, (int) result );
            }
            removeTask ();
        }

        public override void removeTask ()
        {
            // Clearing the flags first releases BLOCK_LOAD_SCENE before the base class removes the
            // task.
            _flags.Clear();
            base.removeTask ();
        }
    }
}
