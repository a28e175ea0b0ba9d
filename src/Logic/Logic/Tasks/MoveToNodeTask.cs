/*
 * Starts the player's move between two location nodes, or resumes an interrupted path, using
 * values given at construction. A fresh move sends a statistics event first; a restored path only
 * logs. The node ids and times are then handed to the location, and the task finishes at once.
 */
using Common;
using UnityEngine;

namespace Logic
{
    class MoveToNodeTask : AdventureTask
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(MoveToNodeTask));

        /// <summary>
        /// Static, so all MoveToNodeTask instances share one executing flag.
        /// </summary>
        protected static bool _executing { get; set; }
        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        private readonly uint _startNodeId;
        private readonly uint _destNodeId;
        /// <summary>
        /// Both times are narrowed to float when they are passed to movePlayer.
        /// </summary>
        private readonly double _consumedMoveTime;
        private readonly double _totalMoveTime;
        private readonly bool _isPathRestore;
        
        public bool isPathRestore { get { return _isPathRestore; } }

        public MoveToNodeTask(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime, bool isPathRestore)
        {
            _startNodeId = startNodeId;
            _destNodeId = destNodeId;
            _consumedMoveTime = consumedMoveTime;
            _totalMoveTime = totalMoveTime;
            _isPathRestore = isPathRestore;
            isAdventureAndCastleTask = false;
        }
        
        public override bool handleTask()
        {
            if (base.handleTask())
                return true;

            _log.Assert(GameCore.getSession().location != null, "FATAL");
			if(_isPathRestore)
			{
				_log.Debug("Player's path is about to be restored");
			}
			else
			{
				// Only freshly started moves are reported, with the start and destination ids sent
				// as strings.
				GameCore.getSocialNetworkApi().SendCustomEventStatisticsJS(_startNodeId.ToString(), "MoveNode", _destNodeId.ToString(), null, null);
			}
            GameCore.getSession().location.movePlayer(_startNodeId, _destNodeId, (float)_consumedMoveTime, _isPathRestore, (float)_totalMoveTime);
            // The move itself is not awaited; the task ends as soon as the move is started.
            return true;
        }
    }
}
