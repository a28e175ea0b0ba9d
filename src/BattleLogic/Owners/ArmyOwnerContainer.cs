/*
 * Keeps the battle's participants sorted into three lists by their concrete class (players, mobs
 * and pawn owners), so callers can reach one kind directly or look one up by object id. Lookup and
 * enumeration both walk the lists in the fixed order players, mobs, pawns.
 */
using System;
using System.Collections.Generic;
using Protocol;

namespace BattleLogic1
{
    public class ArmyOwnerContainer
    {
        public List<ArmyOwnerPlayer>    players { get; private set; }
        public List<ArmyOwnerMob>       mobs    { get; private set; }
        public List<ArmyOwnerPawn>      pawns   { get; private set; }

        public ArmyOwnerContainer()
        {
            players = new List<ArmyOwnerPlayer>();
            mobs = new List<ArmyOwnerMob>();
            pawns = new List<ArmyOwnerPawn>();
        }

        /// <summary>
        /// An owner of any other class, or null, matches no branch and is dropped without notice; a
        /// repeated id is not checked, so the owner is stored twice and lookups return the first
        /// match.
        /// </summary>
        public void add(ArmyOwnerBase owner)
        {
            if (owner is ArmyOwnerPlayer)
            {
                players.Add((ArmyOwnerPlayer)owner);
            }
            else if (owner is ArmyOwnerMob)
            {
                mobs.Add((ArmyOwnerMob)owner);
            }
            else if (owner is ArmyOwnerPawn)
            {
                pawns.Add((ArmyOwnerPawn)owner);
            }
        }

        public void enumAll(Action<ArmyOwnerBase> action)
        {
            players.ForEach(action);
            mobs.ForEach(action);
            pawns.ForEach(action);
        }

        /// <summary>
        /// Returns null when no list holds the id; since players are searched first, an id present
        /// in two lists resolves to the player.
        /// </summary>
        public ArmyOwnerBase get(ObjectId objectId)
        {
            ArmyOwnerBase res = players.Find(p => p.objectId == objectId);
            if (res == null)
            {
                res = mobs.Find(m => m.objectId == objectId);
            }
            if (res == null)
            {
                res = pawns.Find(p => p.objectId == objectId);
            }
            return res;
        }

        public ArmyOwnerPlayer getPlayer(ObjectId objectId)
        {
            return players.Find(p => p.objectId == objectId);
        }

        // The mob of a pve battle (the first one when no id is given).
        public ArmyOwnerMob getMob()
        {
            return (mobs.Count > 0) ? mobs[0] : null;
        }

        public ArmyOwnerMob getMob(ObjectId objectId)
        {
            return mobs.Find(m => m.objectId == objectId);
        }
    }
}
