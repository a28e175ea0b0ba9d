// Stand-in for the game's servers: the army part of the location object (AI.RAILocation): creature upgrades,
// resurrection, spells and runes, and the army cheats of test_ExecuteCheatCommand.
using System;
using System.Collections.Generic;
using System.Globalization;
using DataStructs;
using SharedTypes;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callArmy(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            switch (methodId)
            {
                case 30:
                    done = _armyCheat(text(pars, 1));
                    break;
            }
        }

        /// <summary>
        /// "creature UID N": N more creatures in the reserve; "kill UID N": N creatures of the army (or else the reserve)
        /// fall, into the graveyard, as in a lost battle. False for the other cheats.
        /// </summary>
        private bool _armyCheat(string command)
        {
            string[] w = (command ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            uint uid, count;
            if (w.Length != 3 || (w[0] != "creature" && w[0] != "kill")
                || !uint.TryParse(w[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out uid)
                || !uint.TryParse(w[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
            {
                return false;
            }
            string outcome;
            lock (players.sync)
            {
                if (ArmyUnit.getDescByCreatureId(uid) == null)
                {
                    outcome = "no creature " + uid;
                }
                else if (w[0] == "creature")
                {
                    player.reserve.change(uid, count);
                    outcome = count + " of creature " + uid + " put in the reserve";
                }
                else
                {
                    uint fallen = player.kill(uid, count);
                    outcome = fallen + " of creature " + uid + " fell into the graveyard";
                }
            }
            log("test_ExecuteCheatCommand", "\"" + command + "\"", "=> " + outcome);
            connection.sendHeroDescription();
            return true;
        }
    }
}
