/*
 * Places the player on a location node, records the node as visited and may show the final
 * tutorial part. When the move was forced off a locked node, it first queues an info message
 * naming that node. The task waits while a fake subnode index is set and finishes in one pass.
 */
using System;
using Common;
using UnityEngine;
using Gui;

namespace Logic
{
    class SetNodeTask : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(SetNodeTask));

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
        private bool _bForceMovedFromLocked;
        public SetNodeTask ( uint nodeUid, bool bForceMovedFromLocked )
        {
            _nodeUid = nodeUid;
            _bForceMovedFromLocked = bForceMovedFromLocked;
            isAdventureAndCastleTask = false;
        }

        public override bool canHandle ()
        {
            if ( !base.canHandle () )
                return false;

            // -1 means no fake subnode; any other index holds the task back.
            if ( GameCore.getSession().fakeSubnodeIndex != -1 )
                return false;

            return true;
        }

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;
            _log.Assert(GameCore.getSession().location != null, "FATAL");
            
            // если держимся за закрытый узел, то отображаем сообщение
            if ( _bForceMovedFromLocked )
            {
                var nodeDesc = GameCore.getSession().location.getNodeDesc(_nodeUid);
                if ( nodeDesc != null )
                {
                    // отображаем
                    var itm = new InfoMessageTask( InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess );
                    GameCore.getSession ().addTask ( itm );
                    // The title and text are set after the message task is queued. This relies on
                    // the queued task not being handled inside addTask.
                    itm.setTitle ( new object[] { "MT_WalkToNodTitle" } );
                    itm.setText ( new object[] { "MT_MoveFromLockedNode", nodeDesc.label } );
                }
            }

            GameCore.getSession().location.setPlayerToNode(_nodeUid, false);            
            
            // This check keeps each node id in the visited list only once.
            if ( !GameCore.visitedNodeIds.Contains ( _nodeUid ) )
            {
                GameCore.visitedNodeIds.Add ( _nodeUid );
            }

            if ( !TutorialManager.Singleton.Started )
            {
                string param = TutorialManager.Singleton.GetParam ( TutorialPart.Map_Node, 0 );
                // The uid is compared as text with the Map_Node tutorial parameter. For example,
                // uid 42 matches the parameter "42" and shows the final part.
                if ( _nodeUid.ToString () == param )
                {
                    TutorialManager.Singleton.Show ( TutorialPart.FinalPart );
                }
            }
            
            return true;
        }
    }
}
