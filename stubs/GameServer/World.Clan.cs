// Stand-in for the game's servers: the data of the clans part: the game's coefficients (data/rpg_params.xml: the clan
// rules and the clan level table), the items (data/items.xml) and the licences (data/GlobalBuffs) read through the
// program's own loaders, and the clans that the server keeps (Clans, clans.xml).
using Logic;
using Shared.GlobalImpacts;
using Shared.GlobalImpacts.GlobalBuffs;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The clan aura's licence (data/GlobalBuffs/LicenseClanAura.xml): its time by level.</summary>
        public GlobalImpactBase clanAura { get; private set; }
        public Clans clans { get; private set; }

        partial void _loadClan()
        {
            clanAura = LicenseClanAura.Instance();
            clanAura.initFromStorageFolder(ResourceLoader.loadData(LogicSession.GLOBAL_BUFFS_FOLDER_NAME, null, true, true), true);
            clans = new Clans(this, Clans.file);
        }
    }
}
