/*
 * Lets adventure-scene tasks run only when the base LogicTask check passes and the session is in
 * Adventure mode, in the Normal scene state, and initialised.
 */
using UnityEngine;
using Common.Logger;

namespace Logic
{    
    abstract class AdventureTask : LogicTask {
        public bool isAdventureAndCastleTask = true;
        protected AdventureTask() {}
        /// <summary>
        /// Reads the session from GameCore on every call; any other mode or state returns false.
        /// </summary>
        public new static bool canHandle_AdventureTask() {
            var session = GameCore.getSession();
            SceneState sceneState = session.sceneState;
            SceneMode sceneMode = session.sceneMode;
            
            if (sceneMode != SceneMode.Adventure)
                return false;
            
            if (sceneState == SceneState.Normal && session.bInited)
                return true;   
            
            return false;
        }

        public override bool canHandle() {
            if( !base.canHandle())
                return false;
            
            return canHandle_AdventureTask();
        }
    }
}
