/*
 * Keeps one saved time per owner id in a small list searched linearly. An owner must be registered
 * with addNewOwner before setSavedTime can store anything. A stored time is the given time scaled
 * by the PvE or PvP coefficient chosen by the constructor's flag. An unknown owner is logged, and
 * a read for one returns float.Epsilon, the same value a newly registered owner starts with.
 */
using System.Collections.Generic;

using Protocol;
using Common;
using Common.Logger;
using BattleLogic1;

namespace Battle1
{
    public class SavedTimer
    {
        private class Pair
        {
            public ObjectId objectId = ObjectId.invalidId;
            public float    time     = float.Epsilon; // Защита от дурака, если сохранилось это, то значит что-то не так.

            public Pair(ObjectId objectId, float time)
            {
                this.objectId = objectId;
                this.time     = time;
            }
        };

        private static readonly Logger _log = Logger.get(typeof(SavedTimer));

        /// <summary>
        /// Chooses which coefficient setSavedTime applies; fixed for the object's lifetime.
        /// </summary>
        private bool _isPve;                      // Pve бой или Pvp

        private List<Pair> _times = new List<Pair>();

        public SavedTimer(bool isPve)
        {
            _isPve = isPve;
        }

        public bool addNewOwner(ObjectId objectId)
        {
            // A duplicate id returns false and keeps the time already stored.
            Pair pair = _findTimeByOwner(objectId);
            if (pair != null)
            {
                _log.ErrorA("Key '{0}' already present.", objectId.value);
                return false;
            }
            _times.Add(new Pair(objectId, float.Epsilon));

            return true;
        }

        public float getSavedTimeByOwner(ObjectId objectId)
        {
            Pair pair = _findTimeByOwner(objectId);
            if (pair == null)
            {
                _log.ErrorA("Key = '{0}' not found.", objectId.value);
                return float.Epsilon;
            }
            return pair.time;
        }

        public void setSavedTime(ObjectId objectId, float time)
        {
            Pair pair = _findTimeByOwner(objectId);
            if (pair != null)
            {
                // Both coefficients are read on every call, so changes to the base coefficients
                // apply to later saves. Example: time 10 with coefficient 0.5 stores 5.
                float rate = BattleLogic.getBaseCoefficients().basePVPSavedTimeCoeff;

                if (_isPve)
                    rate = BattleLogic.getBaseCoefficients().basePVESavedTimeCoeff;

                pair.time = time * rate;
            }
            else
                _log.ErrorA("Key = '{0}' not found.", objectId.value);
        }

        public void removeOwner(ObjectId objectId)
        {
            Pair pair = _findTimeByOwner(objectId);
            if (pair == null)
            {
                _log.ErrorA("Key '{0}' not found.", objectId.value);
                return;
            }
            _times.Remove(pair);
        }

        private Pair _findTimeByOwner(ObjectId objectId)
        {
            // Compares ids with ==; ids are unique because addNewOwner rejects duplicates.
            return _times.Find((Pair p) => { return p.objectId == objectId; });
        }
    }
}
