// Stand-in for the game's servers: the static data of the army part (creatures, their upgrades, abilities and spells,
// runes, the balance table rpg_params.xml), loaded by the program's own loaders as the client loads them.
using DataStructs;
using Logic;
using RPG;
using Runes;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The balance table (data/rpg_params.xml): start army, tiers of the stacks, morale, upgrade costs...</summary>
        public BaseCoefficients coefficients { get; private set; }

        partial void _loadArmy()
        {
            ArmyUnit.init(ResourceLoader.getArmyUnitData());
            coefficients = new BaseCoefficients();
            coefficients.loadFromStorageFolder(ResourceLoader.loadData(LogicSession.BASECOEFF_TABLE_FILE_NAME));
            BattleLogic1.BattleLogic.setBaseCoefficients(coefficients);
            AbilityBase.loadData();
            RuneManager.instance.loadRunesDataForClient();
        }
    }
}
