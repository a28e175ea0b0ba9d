/*
 * Records which license item gave a clan its aura and when that aura starts and finishes. It is
 * stored in MongoDB under fixed element names and also sent through the binary saver.
 * auraIsActivated tells whether an aura is live at a given moment.
 */
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Активированная кланом аура (ClanDescription.auraData): предмет-лицензия, давший её, и время её конца (unix time).
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ClanLicenseActivateData : IDataStruct
    {
        [BsonElement("licenseItemId", Order = 1)]
        public uint licenseItemId = uint.MaxValue;

        [BsonElement("timeStartAura", Order = 2)]
        public int timeStartAura;

        [BsonElement("timeFinishAura", Order = 3)]
        public int timeFinishAura;

        public ClanLicenseActivateData()
        {
        }

        public ClanLicenseActivateData(uint licenseItemId, int timeStartAura, int timeFinishAura)
        {
            this.licenseItemId = licenseItemId;
            this.timeStartAura = timeStartAura;
            this.timeFinishAura = timeFinishAura;
        }

        /// <summary>Аура есть и ещё действует в момент currTime.</summary>
        public static bool auraIsActivated(ClanLicenseActivateData data, int currTime)
        {
            // The finish time is exclusive: with timeFinishAura 1000, currTime 999 gives true and
            // currTime 1000 gives false. A licenseItemId of uint.MaxValue means no license, so it
            // gives false whatever the times are.
            return data != null && data.licenseItemId != uint.MaxValue && data.timeFinishAura > currTime;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref licenseItemId);
            saver.Add(ref timeStartAura);
            saver.Add(ref timeFinishAura);
        }
    }
}
