using Common.Logger;

namespace Battle
{
    // Loads the effects that abilities play on the arena.
    public static class AbilityUsingHelper
    {
        public const string EffectsPath = "prefabs/effects/";

        private static readonly Logger _log = Logger.get(typeof(AbilityUsingHelper));

        // The effect prefab by its name (logs a missing one when logError).
        public static UnityEngine.Object getEffectPrefab(string effectName, bool logError)
        {
            if (string.IsNullOrEmpty(effectName))
            {
                return null;
            }
            UnityEngine.Object res = ResourcesEx.Load<UnityEngine.Object>(EffectsPath + effectName);
            if (res == null && logError)
            {
                _log.Error("AbilityUsingHelper.getEffectPrefab(): can't load '{0}'", EffectsPath + effectName);
            }
            return res;
        }
    }
}
