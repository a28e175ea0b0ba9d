/*
 * String constants naming the location client and battle client classes.
 */
namespace Protocol
{
	internal struct CSNetClasses
	{
		public const string LOCATION_CLIENT_CLS_NAME		= "LocationClient";			// Юнити клиент
		public const string BATTLE_CLIENT_CLS_NAME			= "BattleClient";			// Юнити клиент
	}
}
