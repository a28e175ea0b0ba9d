/*
 * Passes a tutorial friend's names, avatar URL and sex to the server location. The task waits
 * until the scene is in its normal state in adventure mode and a server location exists. It then
 * forwards the data once and finishes.
 */
using Common;
using UnityEngine;

namespace Logic
{
    class SendTutorialFriendDataTask : AdventureTask
    {
        private string _name1st  = string.Empty;
        private string _name2st  = string.Empty;
        private string _avatarUrl = string.Empty;
        /// <summary>
        /// -1 is only the field default; the constructor always replaces it.
        /// </summary>
        private int    _sex = -1;

        public SendTutorialFriendDataTask(string name1st, string name2st, string avatarUrl, int sex)
        {
            _name1st  = name1st;
            _name2st  = name2st;
            _avatarUrl = avatarUrl;
            _sex = sex;
        }


        protected static bool _executing { get; set; }
        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        public override bool canHandle ()
        {
            if ( !base.canHandle () )
                return false;

            var logic = GameCore.getSession ();
            var sstate = logic.sceneState;
            var smode = logic.sceneMode;
            // Any other scene state or mode holds the task back instead of dropping it.
            if ( sstate != SceneState.Normal || smode != SceneMode.Adventure )
                return false;

            if ( null == logic.serverLocation )
                return false;

            return true;
        }

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            LogicSession logic = GameCore.getSession();
            logic.serverLocation.setTutorialFriendData(_name1st, _name2st, _avatarUrl, _sex);    
            
            return true;
        }
    }
}
