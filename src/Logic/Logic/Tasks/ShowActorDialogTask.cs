/*
 * Shows or closes the actor chat dialog. A chat session id of -1 means close; otherwise the
 * content is shown for that session. In every case the task ends at once.
 */
using Common;
using Gui;
using UnityEngine;

namespace Logic
{
    class ShowActorDialogTask : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get ( typeof ( ShowActorDialogTask ) );

        private SharedTypes.ChatDataDescription _content;
        private int _chatSessionId;

        protected static bool _executing
        {
            get;
            set;
        }

        public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowActorDialogTask(SharedTypes.ChatDataDescription content, int chatSessionId)
        {
            _content = content;
            _chatSessionId = chatSessionId;
        }

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            // The close check comes first, so the content may be null when closing.
            if ( _chatSessionId == -1 )
            {
                ActorDialogForm.Close ();
                return true;
            }

            if ( _content == null )
            {
                // Missing content is logged, and the task ends without showing anything.
                _log.ErrorA ( "Empty chat content" );
                return true;
            }

            ActorDialogForm.Show ( _content, _chatSessionId );
            
            return true;

        }
    }
}
