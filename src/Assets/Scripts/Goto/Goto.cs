/*
 * Names script kinds after game actions; zero is Unknown, so an unset value reads as unknown.
 */
namespace Goto
{
	public enum ScriptType
	{
		Unknown = 0,
		
		GetItem,
		KilledArmy,
		KilledUnit,
		StoreUnit,
		TalkActor,
		Kraft,
		Equip,
		CreatureBuy,
		Resurrect,
		SpellBuy,
		CreatureUpgrade,
		SpellUpgrade,
		Gift,
		Patrol,
		PvpWins,
		PvpTotalBattles
	};
}
