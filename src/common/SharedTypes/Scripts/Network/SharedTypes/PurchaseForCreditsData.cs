/*
 * Carries a purchase paid with credits: its item, count, context and status. It can produce a
 * TryPurchaseItem holding the same item, count and context.
 */
using System;
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{
    public class PurchaseForCreditsData : IDataStruct
    {
        public enum PurchaseStatusType
        {
            Completed = 0,
            Initiated,
            Failed,
        }

        public uint itemId;
        public uint count;
        public string context;
        public PurchaseStatusType status;

        public PurchaseForCreditsData()
        {
        }

        /// <summary>
        /// count is set to 1 here; the parameterless constructor leaves it at 0.
        /// </summary>
        public PurchaseForCreditsData(uint itemId)
        {
            this.itemId = itemId;
            this.count = 1;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
            saver.Add(ref context);
            // status is an enum, so it goes through a temporary Int32. On reading, the value from
            // the stream is cast back into status; on writing, the same value is assigned back
            // unchanged.
            Int32 tempStatus = (int)status;
            saver.Add(ref tempStatus);
            status = (PurchaseStatusType)tempStatus;
        }

        internal TryPurchaseItem getPurchaseItem()
        {
            // Other TryPurchaseItem fields keep their defaults, such as the money type's -1
            // backing value.
            return new TryPurchaseItem()
            {
                itemId = this.itemId,
                count = this.count,
                context = this.context
            };
        }
    }
}
