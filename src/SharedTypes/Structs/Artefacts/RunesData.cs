/*
 * Keeps runes in a store of stacks, in two fixed-size active panels (one attack slot and two
 * castle slots) and in an optional power rune id; an id of uint.MaxValue marks an empty slot or no
 * item. returnRunesToStore and shrinkActivePanels move active runes back into the store, and
 * shrinking also restores the fixed panel sizes. addRemoveRuneFromStore changes store counts with
 * clamping, Panels.isValid checks sizes, counts and duplicate ids, and getCopy builds a copy
 * through the copy helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class RunesData : Copy.ICopy, IDataStruct
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get( typeof( RunesData ) );

        public Panels                   activePanels = new Panels();
        public List<Item>               store = new List<Item>();
        public UInt32DataStruct         powerRuneItemId;

        #region PublicMethods
        /// <summary>
        /// Returns false for the empty id or a zero change, and the long change is first clamped
        /// into int range. A missing rune is created only for a positive change; a negative change
        /// on a missing rune is logged and returns false with item null. An existing count is
        /// floored at 0 (logged) and capped at int.MaxValue, and the call still returns true: count
        /// 5 changed by -8 ends at 0. Runes at 0 stay in the store.
        /// </summary>
        public bool addRemoveRuneFromStore(uint itemId, long itemCount, out Item item)
        {
            var retVal = false;
            item = null;

            if (itemId != uint.MaxValue && itemCount != 0)
            {
                var itemCountInt = itemCount > int.MaxValue ? int.MaxValue : itemCount < int.MinValue ? int.MinValue : (int)itemCount;

                item = findRuneInStore(itemId);

                if (item == null)
                {
                    if (itemCount > 0)
                    {
                        item = new Item(itemId, itemCountInt);
                        store.Add(item);
                        retVal = true;
                    }
                    else
                    {
                        _log.Error("RunesData.addRemoveRuneFromStore(): try remove runeId={0} removedCount={1}, rune not found in store", itemId, itemCount);
                    }
                }
                else
                {
                    var newCount = (long)item.count;
                    newCount += itemCountInt;

                    if (newCount < 0)
                    {
                        _log.Error("RunesData.addRemoveRuneFromStore(): try change runes count, id={0} changedCount={1} countInStore={2}", itemId, itemCount, item.count);
                        item.count = 0;
                    }
                    else
                    {
                        if (newCount > int.MaxValue)
                        {
                            item.count = int.MaxValue;
                        }
                        else
                        {
                            item.count = (int)newCount;
                        }
                    }

                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Only active panel slots are searched, not the store.
        /// </summary>
        public Item findActiveRune(uint itemId)
        {
            return activePanels.findRune(itemId);
        }

        /// <summary>
        /// Returns null for a null store or the empty id; otherwise returns the first store entry
        /// with that id.
        /// </summary>
        public Item findRuneInStore(uint itemId)
        {
            Item item = null;

            if (store != null && itemId != uint.MaxValue)
            {
                item = store.Find(it => itemId == it.id);
            }

            return item;
        }

        /// <summary>
        /// Every active rune goes back to the store, and every attack and castle slot is left
        /// empty.
        /// </summary>
        public void returnRunesToStore()
        {
            _returnRunesToStore(activePanels.attackPanel);
            _returnRunesToStore(activePanels.castlePanel);
        }

        /// <summary>
        /// Brings each panel to its fixed size: a short panel gets empty slots, and a longer one
        /// sends its extra runes to the store before those slots are dropped.
        /// </summary>
        public void shrinkActivePanels()
        {
            _shrinkActivePanel(activePanels.attackPanel, Panels.attackPanelItemsCount);
            _shrinkActivePanel(activePanels.castlePanel, Panels.castlePanelItemsCount);
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// A slot with a real id and positive count is merged into the store, as a new copied Item
        /// or by adding to the matching entry's count. Every slot is then reset to empty, so slots
        /// with a real id but a count of 0 or less are cleared without adding anything.
        /// </summary>
        private void _returnRunesToStore(List<Item> list)
        {
            list.ForEach(it => 
                {
                    if (it.id != uint.MaxValue && it.count > 0)
                    {
                        Item inStore = findRuneInStore(it.id);

                        if (inStore == null)
                        {
                            // A copy is stored because the slot object itself is reset just below.
                            store.Add(new Item(it));
                        }
                        else
                        {
                            inStore.count += it.count;
                        }
                    }

                    it.id = uint.MaxValue;
                    it.count = 0;
                }
            );
        }

        private void _shrinkActivePanel(List<Item> panel, int count)
        {
            while (panel.Count < count)
            {
                panel.Add(new Item());
            }

            if (panel.Count > count)
            {
                // ToList makes a new list holding the same Item objects, so the extra runes reach
                // the store before RemoveRange discards them; swapping the two calls would lose
                // them.
                _returnRunesToStore(panel.Skip(count).ToList());
                panel.RemoveRange(count, panel.Count - count);
            }
        }
        #endregion

        #region PublicClasses
        public class Item : Copy.ICopy, IDataStruct
        {
            public uint     id = uint.MaxValue;
            public int      count;

            public Item() { }

            public Item(uint id, int count)
            {
                this.id = id;
                this.count = count;
            }

            public Item(Item item)
            {
                this.id = item.id;
                this.count = item.count;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref count);
            }

            public Copy.ICopy getCopy()
            {
                return new Item(id, count);
            }
        }

        public class Panels : Copy.ICopy, IDataStruct
        {
            public const int                attackPanelItemsCount = 1;
            public const int                castlePanelItemsCount = 2;

            /// <summary>
            /// The sizes here are only initial capacities; the constructor fills the slots.
            /// </summary>
            public List<Item>               attackPanel = new List<Item>(attackPanelItemsCount);
            public List<Item>               castlePanel = new List<Item>(castlePanelItemsCount);
            
            /// <summary>
            /// Filling both panels with empty items gives a new Panels the exact sizes isValid
            /// requires.
            /// </summary>
            public Panels()
            {
                for (int i = 0; i < attackPanelItemsCount; ++i)
                {
                    attackPanel.Add(new Item());
                }

                for (int i = 0; i < castlePanelItemsCount; ++i)
                {
                    castlePanel.Add(new Item());
                }
            }

            /// <summary>
            /// Valid means both lists exist, each has exactly its fixed slot count, and _checkItems
            /// finds no null item, no negative count and no id used twice.
            /// </summary>
            public static bool isValid(Panels panels)
            {
                return panels != null &&
                    panels.attackPanel != null && panels.attackPanel.Count == Panels.attackPanelItemsCount &&
                    panels.castlePanel != null && panels.castlePanel.Count == Panels.castlePanelItemsCount &&
                    panels._checkItems();
            }
            
            /// <summary>
            /// Takes one rune from each filled castle slot, and a slot that drops to 0 keeps its
            /// id; castle slots holding 3 and 1 become 2 and 0 and the call returns true.
            /// </summary>
            public bool removeCastleRuneBeforeBattle()
            {
                bool changed = false;

                castlePanel.ForEach((Item it) =>
                    {
                        if (it.id != uint.MaxValue && it.count > 0)
                        {
                            --it.count;
                            changed = true;
                        }
                    });

                return changed;
            }


            /// <summary>
            /// The empty id returns null at once, so it never matches an empty slot.
            /// </summary>
            public Item findRune(uint itemId)
            {
                Item item = null;

                if (itemId != uint.MaxValue)
                {
                    item = attackPanel.Find(it => itemId == it.id);

                    if (item == null)
                    {
                        item = castlePanel.Find(it => itemId == it.id);
                    }
                }

                return item;
            }

            /// <summary>
            /// A zero count, a missing rune or a rune already at 0 returns false with outItem null.
            /// Otherwise the count is reduced and floored at 0, so removing 5 from 3 leaves 0, the
            /// slot keeps its id, and the changed item is returned.
            /// </summary>
            public bool removeRune(uint itemId, uint count, out Item outItem)
            {
                var retVal = false;

                outItem = null;

                if (count > 0)
                {
                    Item item = findRune(itemId);

                    if (item != null && item.count > 0)
                    {
                        int countInt = (int)count;

                        if (item.count <= countInt)
                        {
                            item.count = 0;
                        }
                        else
                        {
                            item.count -= countInt;
                        }

                        outItem = item;
                        retVal = true;
                    }
                }
                
                return retVal;
            }

            /// <summary>
            /// Pops items from the end of a combined list of references and compares each real rune
            /// with those still left, so any id used twice is caught. Example: attack [A:2] and
            /// castle [A:1, empty] pop the empty slot, then A:1, find A:2 left and fail.
            /// </summary>
            private bool _checkItems()
            {
                var allItems = new List<Item>(attackPanelItemsCount + castlePanelItemsCount);

                attackPanel.ForEach(it => allItems.Add(it));
                castlePanel.ForEach(it => allItems.Add(it));

                Item item = null;
                while (_extractLastItem(allItems, out item)) 
                {
                    if (item == null) { return false; }
                    if (item.count < 0) { return false; }
                    if (item.id == uint.MaxValue) { continue; }

                    Item itemEquals = allItems.Find(it => it != null && it.id == item.id);

                    if (itemEquals != null) { return false; }
                }

                return true;
            }

            /// <summary>
            /// Returns false once the list is empty, which ends the loop in _checkItems.
            /// </summary>
            private bool _extractLastItem(List<Item> list, out Item item)
            {
                item = null;

                if (list == null || list.Count <= 0) { return false; }

                var lastIndex = list.Count - 1;
                item = list[lastIndex];
                list.RemoveAt(lastIndex);
                return  true;
            }

            /// <summary>
            /// The attack panel is written before the castle panel; readers must match that order.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref attackPanel);
                saver.Add(ref castlePanel);
            }

            /// <summary>
            /// The object initializer runs after the constructor, so the empty slots it creates are
            /// replaced by copies of this panel's lists.
            /// </summary>
            public Copy.ICopy getCopy()
            {
                return new Panels
                {
                    attackPanel = Copy.Copy.getListCopy(attackPanel),
                    castlePanel = Copy.Copy.getListCopy(castlePanel),
                };
            }
        }
        #endregion

        /// <summary>
        /// The binary order is panels, then store, then power rune id.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref activePanels);
            saver.Add(ref store);
            saver.Add(ref powerRuneItemId);
        }

        public Copy.ICopy getCopy()
        {
            RunesData retVal = new RunesData()
            {
                activePanels = (Panels)activePanels.getCopy(),
                store = Copy.Copy.getListCopy(store),
                powerRuneItemId = null
            };

            // A null power rune id stays null; otherwise its data goes into a new wrapper, so the
            // copy does not share this object's wrapper.
            if (powerRuneItemId != null)
            {
                retVal.powerRuneItemId = new UInt32DataStruct(powerRuneItemId.data);
            }

            return retVal;
        }
    }
}
