using Protocol;

namespace RPG
{
	/// <summary>
	/// Holds only constants; const members are static, so no instance is needed.
	/// </summary>
	public struct RPG_Consts
	{
		public const uint DEFAULT_ABILITY_ID				= 0;	// ID умения, которое будет использовано юнитом, если не выбрали никакое

		public const int COUNT_AFFECTED_PARAMS_PER_BUFF		= 4;	// Количество параметров, на которые может повлиять один бафф
		public const int MAX_COUNTERATTACK_CHANCE			= 100;	// Максимальный шанс контратаки

		public const string ICON_PATH						= "textures/abilities";
		public const string SPELLBOOK_ICON_PATH				= "spells";
		/// <summary>
		/// A separate literal under ICON_PATH; changing ICON_PATH does not update it.
		/// </summary>
		public const string INVALID_ICON_PATH				= "textures/abilities/invalidicon";

		public const int MaxPostabilityCount				= 5;

		public const string CURSOR_PATH						= "textures/cursors";
		public const int KING_REWARD_DAYS 					= 5;
	}
}
