/*
 * Checks two rules of shared types: chat ids and crystal pack mappings.
 */
using System.Collections.Generic;
using Loot;
using Xunit;

// Rules of the shared data types that the game's jobs rest on.
public class SharedRulesTests
{
    [Fact]
    public void PrivateChatIdIsTheSameForBothParticipants()
    {
        long id = SharedTypes.PrivateChatIdMaker.makeRequestId(7, 3);
        Assert.Equal(id, SharedTypes.PrivateChatIdMaker.makeRequestId(3, 7));
        // The smaller id fills the high 32 bits and the larger the low ones, so either order gives
        // one id.
        Assert.Equal((3L << 32) | 7L, id);
        Assert.NotEqual(id, SharedTypes.PrivateChatIdMaker.makeRequestId(3, 8));
    }

    [Fact]
    public void CrystalPackProductsAndItemsMapBothWays()
    {
        Assert.NotEmpty(CrystalPacks.ProductId2ItemId);
        foreach (KeyValuePair<string, uint> pack in CrystalPacks.ProductId2ItemId)
        {
            Assert.Equal(pack.Key, CrystalPacks.ItemId2ProductId[pack.Value]);
        }
    }
}
