using System;

namespace SharedTypes
{
    /// <summary>
    /// Статическое описание достижения (data/achievements.xml): номер внутри своего типа (id, как idByType),
    /// тип (0 - любой), id достижения в Facebook и вид для публикации (st2: "Location", "Battle"...).
    /// </summary>
    public class AchievementInfo
    {
        private const string AD_ID = "id";
        private const string AD_TYPE = "type";
        private const string AD_FACEBOOK_ID = "facebookId";
        private const string AD_ST2 = "st2";

        public uint id;
        public uint type;
        public string facebookId = string.Empty;
        public string st2 = string.Empty;

        public void Deserialize(Storage.CStorageFolder node)
        {
            id = node.GetItemAsUInt(AD_ID);
            type = node.GetItemAsUInt(AD_TYPE);
            facebookId = node.GetItemAsString(AD_FACEBOOK_ID);
            st2 = node.GetItemAsString(AD_ST2);
        }

        public bool matches(AchievementId achievementId)
        {
            if (achievementId == null)
            {
                return false;
            }
            return id == (uint)achievementId.idByType &&
                   (type == 0 || type == (uint)achievementId.achievementType);
        }
    }
}
