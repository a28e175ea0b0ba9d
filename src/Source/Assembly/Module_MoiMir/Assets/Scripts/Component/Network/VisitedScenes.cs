using System;
using System.Collections.Generic;
using UnityEngine;

namespace Logic
{
    /// <summary>
    /// Сцены арен, которые игрок уже видел (в настройках игрока, PlayerPrefs): при повторном входе на арену
    /// вступительный облёт камеры пропускается.
    /// </summary>
    public static class VisitedScenes
    {
        private const string PREFS_KEY_PREFIX = "VisitedScene.";

        /// <summary>
        /// Отмечает посещение сцены. visitedBefore - сцену уже видели раньше; visitsCount - сколько раз её
        /// видели, включая это посещение.
        /// </summary>
        public static void onVisitedScene(string sceneName, out bool visitedBefore, out int visitsCount)
        {
            visitedBefore = false;
            visitsCount = 0;
            if (string.IsNullOrEmpty(sceneName))
            {
                return;
            }
            string key = PREFS_KEY_PREFIX + sceneName;
            int count = PlayerPrefs.GetInt(key, 0);
            visitedBefore = count > 0;
            visitsCount = count + 1;
            PlayerPrefs.SetInt(key, visitsCount);
            PlayerPrefs.Save();
        }

        /// <summary>Сколько раз игрок видел сцену.</summary>
        public static int getVisitsCount(string sceneName)
        {
            return string.IsNullOrEmpty(sceneName) ? 0 : PlayerPrefs.GetInt(PREFS_KEY_PREFIX + sceneName, 0);
        }
    }
}
