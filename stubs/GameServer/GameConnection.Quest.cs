// Stand-in for the game's servers: what the quests part sends when the client enters its location: the hero's quests
// (onInitQuestData), the actors' states, the nodes' locks, the valor medals and the text events that run.
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterQuest()
        {
            QuestsInitData quests = new QuestsInitData();
            lock (_server.players.sync)
            {
                quests.questsActive.AddRange(player.quests);
                quests.questsHistory.AddRange(player.questHistory);
            }
            log("-> onInitQuestData({0} active, {1} done)", quests.questsActive.Count, quests.questsHistory.Count);
            client.onInitQuestData(quests);
            _location.sendActorStates();
            _location.sendNodesActivity();
            _location.sendValorMedals();
            List<string> events = world.textEvents.ConvertAll(e => e.eventId + ":" + e.eventType + " until " + e.end.ToString("u"));
            log("-> setCurrentEvents([{0}])", string.Join(", ", events));
            client.setCurrentEvents(world.textEvents);
        }
    }
}
