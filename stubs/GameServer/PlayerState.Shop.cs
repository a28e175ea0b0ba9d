// Stand-in for the game's servers: what the shops, the bag and the workshop keep of a player: the equipment he wears
// (items of the bag marked wearing), his licences, the workshop's collections he completed and the components he asked
// his friends for.
using System;
using System.Collections.Generic;
using Loot;
using SharedTypes;
using SharedTypes.GlobalImpacts;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        public readonly List<GlobalImpactDescription> licenses = new List<GlobalImpactDescription>();

        /// <summary>Whether the licences hold one of that type that has not expired at now (unix time).</summary>
        public static bool hasLicence(List<GlobalImpactDescription> licences, Shared.GlobalImpacts.GlobalImpactsIds id, int now)
        {
            GlobalImpactDescription licence;
            return GlobalImpactDescription.licenseIsPresent(licences, id, out licence) && (licence.expDateTime == 0 || licence.expDateTime > now);
        }
        /// <summary>The workshop's collections whose parts the hero gathered (HeroCollection.collectedItems).</summary>
        public readonly List<int> collectedTemplates = new List<int>();
        public readonly List<uint> craftedItems = new List<uint>();
        /// <summary>The components the hero asked his friends for, until the request may be made again.</summary>
        public readonly ListAskCollectionItems askedComponents = new ListAskCollectionItems();
        /// <summary>The hero's asks for a component (by their link id), each with the friends who may still answer it.</summary>
        public readonly List<ComponentAsk> componentAsks = new List<ComponentAsk>();

        public sealed class ComponentAsk
        {
            public string id;
            public uint itemId;
            public int templateId;
            public List<PlayerState> friends;
        }

        /// <summary>The worn item of this equipment type, or null.</summary>
        public InventoryItemDescription wornOfType(ItemsCollection items, ItemDecl.ItemTypes type)
        {
            return inventory.items.Find(i => i.wearing && items.dictItemDefaults.ContainsKey(i.itemId) && items.dictItemDefaults[i.itemId].type == type);
        }

        partial void _describeShop(HeroDescription d, World world)
        {
            double percent = 0, absolute = 0;
            d.equipment = new HeroEquipment();
            foreach (InventoryItemDescription worn in inventory.items.FindAll(i => i.wearing))
            {
                d.equipment.items.Add(new InventoryItemDescription(worn.itemId, 1) { wearing = true });
                ItemDesc item;
                if (!world.items.dictItemDefaults.TryGetValue(worn.itemId, out item))
                {
                    continue;
                }
                foreach (ItemDesc.EquipmentParamDecs p in item.equipmentParams)
                {
                    if (p.getHeroParam() == ItemDecl.EquipmentHeroParam.Leadership)
                    {
                        if (p.isPercent)
                        {
                            percent += p.value;
                        }
                        else
                        {
                            absolute += p.value;
                        }
                    }
                }
            }
            d.leadership = (uint)Math.Max(0, Math.Round(d.leadership * (1 + percent / 100) + absolute));
            int now = (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
            licenses.RemoveAll(l => l.expDateTime <= now);
            d.licenses = new List<GlobalImpactDescription>(licenses);
            d.craftedItems = new List<uint>(craftedItems);
            askedComponents.cleanup(DateTime.UtcNow);
            d.listAskCollectionItems = new ListAskCollectionItems();
            d.listAskCollectionItems._requestsList.AddRange(askedComponents._requestsList);
        }
    }
}
