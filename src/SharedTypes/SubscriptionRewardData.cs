/*
 * Holds three kinds of data: serializable reward and promo-code results, and a subscription reward
 * read from a storage config file. Load reads the file into a CStorageFolder, and Deserialize
 * takes the money, experience and item values from its common folder.
 */
using System;
using Network.Core.BinSaver;
using Storage;
using Common.Logger;

namespace SharedTypes
{
    public class SubscriptionComplete : IDataStruct
    {
        public uint itemId;
        public uint money;
        public uint experience;

        public void serialize (ISaver saver)
		{
            saver.Add (ref itemId);
            saver.Add (ref money);
            saver.Add (ref experience);
		}
    }
    
    public class PromoCodeActivationData : IDataStruct
    {
        public enum ActivationResult
        {
            InvalideCode,
            Succses,
            AlreadyUsed,
            WrongPlatform,
            ExpiredCode
        }

        public uint itemId;
        public long count;
        private int _result;

        /// <summary>
        /// The enum is kept in an int backing field so that it serializes as an int. The codes
        /// follow declaration order, from InvalideCode = 0 to ExpiredCode = 4, so reordering the
        /// members changes the values on the wire.
        /// </summary>
        public ActivationResult result 
        { 
            get { return (ActivationResult)_result; }
            set { _result = (int)value; }
        }
        
        /// <summary>
        /// The result code is written first, before itemId and count.
        /// </summary>
        public void serialize (ISaver saver)
        {
            saver.Add (ref _result);
            saver.Add (ref itemId);
            saver.Add (ref count);
        }
    }
    
    public class SubscriptionRewardDescription : IDeserialisable
    {
        private static readonly Logger _log = Logger.get (typeof (SubscriptionRewardDescription));

        static string SR_MONEY = "money";
        static string SR_EXPERIENCE = "exp";
        static string SR_ITEM = "item";
        static string SR_COMMON = "common";

        public uint money;
        public uint experience;
        public uint itemId;

        /// <summary>
        /// Returns false for a null path or a file that fails to load, logging a warning or a fatal
        /// error. Otherwise it returns true, even if Deserialize then finds no common folder and
        /// leaves the fields unchanged.
        /// </summary>
        public bool Load (string fileName)
        {
            var folder = new CStorageFolder ();

            if (fileName == null) 
            {
                _log.Warn ("Subscription reward config path is null.");
                return false;
            }

            if (!CStorageSerializer.loadFromFile (fileName, folder, false, false)) 
            {
                _log.Fatal ("Error loading file - '{0}'", fileName);
                return false;
            }

            Deserialize(folder);

            return true;
        }

        public void Serialize (CStorageFolder to, params object[] parameters)
        {
            throw new NotImplementedException ();
        }

        public void Deserialize (CStorageFolder prms, params object[] parameters)
        {
            var cfgFolder = prms.GetFolder(SR_COMMON);

            if (cfgFolder == null)
            {
                _log.Error ("Invalid description in subscription_reward.xml");
                return;
            }

            // The values are read from the common folder, with 1000, 100 and 0 passed as the
            // fallback values.
            money = cfgFolder.GetItemAsUInt(SR_MONEY, 1000);
            experience = cfgFolder.GetItemAsUInt (SR_EXPERIENCE, 100);
            itemId = cfgFolder.GetItemAsUInt (SR_ITEM, 0);
        }
    }
}
