using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Предметы, которые герой жертвует клану (RAILocation.donateItems): какой предмет и сколько.
    /// Клан получает за них очки (calcItemPointsCost).
    /// </summary>
    public class DonateItemData : IDataStruct
    {
        public uint itemId = uint.MaxValue;
        public uint count;

        public DonateItemData()
        {
        }

        public DonateItemData(uint itemId, uint count)
        {
            this.itemId = itemId;
            this.count = count;
        }

        /// <summary>
        /// Очки клана за пожертвованные предметы: за один предмет ценой price (Loot.ItemDesc.itemPrice)
        /// clan_coeff1CalcPointsPerItemForDonate * price + clan_coeff2CalcPointsPerItemForDonate * price^2 (с округлением
        /// вверх), но не больше clan_pointsLimitPerItemForDonate; всего - это на count.
        /// false, если предмета нет или он ничего не стоит.
        /// </summary>
        public static bool calcItemPointsCost(DonateItemData data, out int points)
        {
            points = 0;
            if (data == null || data.count == 0)
            {
                return false;
            }
            Loot.ItemConstuctor constructor = BattleLogic1.BattleLogic.getItemConstructor();
            Loot.ItemDesc desc = constructor != null ? constructor.getBaseItemDesc(data.itemId) : null;
            if (desc == null || desc.itemPrice == 0)
            {
                return false;
            }
            Logic.BaseCoefficients coeffs = BattleLogic1.BattleLogic.getBaseCoefficients();
            double price = desc.itemPrice;
            double perItem = Math.Ceiling(coeffs.clan_coeff1CalcPointsPerItemForDonate * price
                + coeffs.clan_coeff2CalcPointsPerItemForDonate * price * price);
            perItem = Math.Min(perItem, coeffs.clan_pointsLimitPerItemForDonate);
            double total = perItem * data.count;
            points = total >= int.MaxValue ? int.MaxValue : (int)total;
            return points > 0;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
        }
    }
}
