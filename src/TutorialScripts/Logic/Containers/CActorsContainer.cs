/*
 * Keeps the loaded actors in a dictionary keyed by uid. Deserialize replaces the whole dictionary
 * from a storage folder. getActor returns null for an unknown uid. addDislocation routes a node to
 * its actor and logs an error for an unknown uid.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Logic
{
    /// <summary>The named actors (the "actors" data), by uid.</summary>
    public class CActorsContainer
    {
        private static readonly Logger _Log = Logger.get(typeof(CActorsContainer));

        private Dictionary<uint, CActor> _actors = new Dictionary<uint, CActor>();

        public int Count
        {
            get { return _actors.Count; }
        }

        public IEnumerable<CActor> actors
        {
            get { return _actors.Values; }
        }

        public void Deserialize(CStorageFolder from)
        {
            // Replaces the dictionary, so earlier actors and their dislocations are dropped; load
            // before calling addDislocation.
            _actors = InfoDictionaryLoader<CActor>.Load(from);
        }

        public CActor getActor(uint actorUid)
        {
            CActor res = null;
            // On a miss, TryGetValue leaves res null, and that null is returned.
            _actors.TryGetValue(actorUid, out res);
            return res;
        }

        /// <summary>Marks node of locationName as a place where the actor stands.</summary>
        public void addDislocation(string locationName, uint actorUid, NodeDescription node)
        {
            CActor actor = getActor(actorUid);
            if (actor == null)
            {
                // A null node is logged with uint.MaxValue in place of its uid.
                _Log.Error("addDislocation(): unknown actor {0} at node {1} of '{2}'", actorUid, node == null ? uint.MaxValue : node.uid, locationName);
                return;
            }
            actor.addDislocation(locationName, node);
        }
    }
}
