/*
 * Holds the shop information for location nodes until the task is handled, then passes it to the
 * session and finishes at once.
 */
using Common;
using UnityEngine;

namespace Logic
{
    class SetLocationNodeShopsInfoTask : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(SetLocationNodeShopsInfoTask));
        private SharedTypes.LocationNodesShopInfo _locationNodeShopsInfo;

        public SetLocationNodeShopsInfoTask(SharedTypes.LocationNodesShopInfo locationNodeShopsInfo)
        {
            _locationNodeShopsInfo = locationNodeShopsInfo;
        }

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

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            GameCore.getSession().setLocationNodeShopsInfo(_locationNodeShopsInfo);
            
            return true;
        }
    }
}
