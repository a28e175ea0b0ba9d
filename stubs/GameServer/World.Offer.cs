// Stand-in for the game's servers: the data of the offers part: the goods of the game-money minishop
// (data/rpg_params.xml gameMoneyMiniShop), sent with the mall's price list.
namespace GameServer
{
    public sealed partial class World
    {
        partial void _loadOffer()
        {
            foreach (uint itemId in coefficients.gameMoneyMiniShopList)
            {
                if (!mall.gameMoneyMiniShopList.Contains(itemId))
                {
                    mall.gameMoneyMiniShopList.Add(itemId);
                }
            }
        }
    }
}
