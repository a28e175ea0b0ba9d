/*
 * Operation codes carried by a sent message, numbered 0 to 3 in order.
 */
namespace Protocol
{
    public enum SendMessageOperation
    {
        ActorChat,
        StartBattleWithActiveArmy,
        StartBattleWithDungeonArmy,
        BuyItemInNodeShop,
    }
}
