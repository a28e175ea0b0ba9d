/*
 * Loads the achievement descriptions from a storage folder, one AchievementInfo per child folder,
 * writes them back the same way, and looks one up by matching its number and type, where a
 * description of type 0 matches any type.
 */
using System;
using System.Collections.Generic;
using Common.Logger;

namespace SharedTypes
{
    /// <summary>Описания достижений из data/achievements.xml (LogicSession.achievements).</summary>
    public class AchievementsData : Storage.IDeserialisable
    {
        private static readonly Logger _log = Logger.get(typeof(AchievementsData));

        public readonly List<AchievementInfo> achievements = new List<AchievementInfo>();

        /// <summary>
        /// Описание достижения; если его нет в данных - пустое описание с тем же номером
        /// (без публикации в Facebook и без вида).
        /// </summary>
        public AchievementInfo GetAchievementInfoByID(AchievementId achievementId)
        {
            // Find returns the first match, so a type-0 entry listed before a typed entry with the
            // same number shadows it.
            AchievementInfo info = achievements.Find(a => a.matches(achievementId));
            if (info == null)
            {
                // Logs 0 when the id is null; the fallback is not added to the list, so every miss
                // makes a new object.
                _log.Warn("No description of achievement {0}", achievementId != null ? achievementId.id : (short)0);
                info = new AchievementInfo();
                if (achievementId != null)
                {
                    info.id = (uint)achievementId.idByType;
                    info.type = (uint)achievementId.achievementType;
                }
            }
            return info;
        }

        public void Deserialize(Storage.CStorageFolder from, params object[] parameters)
        {
            // Clearing first makes a repeated load replace the list rather than append to it.
            achievements.Clear();
            foreach (Storage.CStorageItem item in from.Items)
            {
                Storage.CStorageFolder node = item as Storage.CStorageFolder;
                // Plain items between the child folders are skipped.
                if (node == null)
                {
                    continue;
                }
                AchievementInfo info = new AchievementInfo();
                info.Deserialize(node);
                achievements.Add(info);
            }
        }

        public void Serialize(Storage.CStorageFolder to, params object[] parameters)
        {
            foreach (AchievementInfo info in achievements)
            {
                Storage.CStorageFolder node = to.AddFolder(string.Empty);
                node.AddItem("id", info.id);
                node.AddItem("type", info.type);
                node.AddItem("facebookId", info.facebookId);
                node.AddItem("st2", info.st2);
            }
        }
    }
}
