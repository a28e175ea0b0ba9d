using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// What the client tells the location server when it connects (ILocationClient.getExtraConnectionParameters):
    /// the game language, the currency and the social network or platform of its item mall, the device.
    /// </summary>
    public class ExtraConnectionParams : IDataStruct
    {
        public string lng = string.Empty;
        public MoneyType moneyType = MoneyType.Crystal;
        public SocialNetworkOrPlatformIDs socNetOrPlatform;
        /// <summary>Push notifications token of the device (null - none).</summary>
        public string deviceToken;
        public DEVICE_TYPE deviceType = DEVICE_TYPE.UNKNOWN;

        public void serialize(ISaver saver)
        {
            saver.Add(ref lng);
            int money = (int)moneyType;
            saver.Add(ref money);
            moneyType = (MoneyType)money;
            int platform = (int)socNetOrPlatform;
            saver.Add(ref platform);
            socNetOrPlatform = (SocialNetworkOrPlatformIDs)platform;
            saver.Add(ref deviceToken);
            int device = (int)deviceType;
            saver.Add(ref device);
            deviceType = (DEVICE_TYPE)device;
        }
    }
}
