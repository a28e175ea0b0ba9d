/*
 * Keeps two lookup tables between crystal-pack store product id strings and numeric item ids. The
 * static constructor builds both once, before either table is first used. The forward table is
 * written out in full and the reverse table is derived from it, so a new pack needs only a new
 * forward entry.
 */
using System.Collections.Generic;

namespace Loot
{
  public static class CrystalPacks
  {
    public static readonly Dictionary<string, uint> ProductId2ItemId;
    public static readonly Dictionary<uint, string> ItemId2ProductId;


    static CrystalPacks()
    {
      // The collection initializer calls Add, so a repeated product id would throw during type
      // initialization.
      ProductId2ItemId = new Dictionary<string, uint>
      {
        {"com.fenbenix.kingsbounty.10gem", 951222477},
        {"com.fenbenix.kingsbounty.50gem", 122923362},
        {"com.fenbenix.kingsbounty.100gem", 1446752689},
        {"com.fenbenix.kingsbounty.500gem", 934321829},
        {"com.fenbenix.kingsbounty.1000gem", 1939720852},
        {"com.fenbenix.kingsbounty.10and10gem", 858204367},
        {"com.fenbenix.kingsbounty.50and50gem", 940139734},
        {"com.fenbenix.kingsbounty.100and100gem", 1508214044},
        {"com.fenbenix.kingsbounty.500and500gem", 247704958},
        {"com.fenbenix.kingsbounty.1000and1000gem", 315639234},
        {"com.fenbenix.kingsbounty.5000and750gem", 1498173688},
        {"com.fenbenix.kingsbounty.5000and5000gem", 1092207369},
        {"com.fenbenix.kingsbounty.250and20gem", 660207307},
        {"com.fenbenix.kingsbounty.250and250gem", 53385851},

        {"com.fenbenix.kingsbounty.30gem", 448142588},
        {"com.fenbenix.kingsbounty.30and30gem", 490427592},
        {"com.fenbenix.kingsbounty.20gem", 1000113},
        {"com.fenbenix.kingsbounty.20and20gem", 1000114},
      };

      ItemId2ProductId = new Dictionary<uint, string>();
      foreach (var pair in ProductId2ItemId)
      {
        // The indexer is used instead of Add, so a repeated item id would overwrite the earlier
        // entry rather than throw; for example, 1000113 maps back to the 20gem product.
        ItemId2ProductId[pair.Value] = pair.Key;
      }
    }
  }
}
