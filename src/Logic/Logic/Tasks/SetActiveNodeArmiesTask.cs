/*
 * Hands the active and dungeon army lists for one location node to the session when the task is
 * handled, then finishes at once.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
using Gui;
using SharedTypes;

namespace Logic
{
    class SetActiveNodeArmiesTask : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(SetActiveNodeArmiesTask));

        /// <summary>
        /// Static, so all instances of this task type share one executing flag.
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

        private uint _nodeUid;
        private List<SharedTypes.NodeArmyDescription> _activeArmies;
        private List<SharedTypes.NodeArmyDescription> _dungeonArmies;
        public SetActiveNodeArmiesTask ( uint nodeUid, List<SharedTypes.NodeArmyDescription> activeArmies, List<SharedTypes.NodeArmyDescription> dungeonArmies )
        {
            _nodeUid = nodeUid;
            // The lists are kept by reference, so changes the caller makes before the task runs
            // reach the session.
            _activeArmies = activeArmies;
            _dungeonArmies = dungeonArmies;
            isAdventureAndCastleTask = false;
        }
        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            _log.Assert(GameCore.getSession().location != null, "FATAL");
            GameCore.getSession().setNodeArmies(_nodeUid, _activeArmies, _dungeonArmies);
            return true;
        }
    }
}
