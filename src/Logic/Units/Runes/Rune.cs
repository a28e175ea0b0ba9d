using System;
using System.Collections.Generic;
using Storage;

namespace Runes
{
    /// <summary>Static description of a rune: when it acts in a battle and its effects.</summary>
    public class Rune
    {
        public enum TimeOfActivation
        {
            BeforeBattle,
            AfterKill,
            AfterBattle,
        }

        /// <summary>What one effect does (RuneAction dispatches on it; at most 8 kinds).</summary>
        public enum ActionType
        {
            AttackBuff,
            DefenceBuff,
            HealthBuff,
            InitiativeBuff,
            SpeedBuff,
            ResurrectFirstDeadStack,
            ResurrectAllCreatures,
            WarpointBuffForWin,
        }

        public class Effect
        {
            public ActionType actionType;
            /// <summary>Absolute change.</summary>
            public int absValue;
            /// <summary>Change in percent.</summary>
            public int relValue;
        }

        /// <summary>Item id of the rune (the value of its rune item).</summary>
        public uint uid;
        public string tag = string.Empty;
        public TimeOfActivation timeOfActivation;
        /// <summary>Place of the rune in the rune book.</summary>
        public int posInBook;
        /// <summary>Picture of the rune in the rune book, a file name with extension under textures/.</summary>
        public string runeBookImageName = string.Empty;
        /// <summary>Battle effect played when the rune fires.</summary>
        public string activationVisibleEffectName = string.Empty;
        public List<Effect> effectsList = new List<Effect>();

        public void Deserialize(CStorageFolder from)
        {
            uid = from.GetItemAsUInt("uid", uint.MaxValue);
            tag = from.GetItemAsString("tag", string.Empty);
            TimeOfActivation time;
            timeOfActivation = Enum.TryParse(from.GetItemAsString("activation", string.Empty), true, out time) ? time : TimeOfActivation.BeforeBattle;
            posInBook = from.GetItemAsInt("pos_in_book", 0);
            runeBookImageName = from.GetItemAsString("book_image", string.Empty);
            activationVisibleEffectName = from.GetItemAsString("effect", string.Empty);
            effectsList = new List<Effect>();
            CStorageFolder effects = from.GetFolder("effects");
            if (effects != null)
            {
                foreach (CStorageItem item in effects.Items)
                {
                    CStorageFolder e = item as CStorageFolder;
                    ActionType type;
                    if (e == null || !Enum.TryParse(e.GetItemAsString("action", string.Empty), true, out type))
                    {
                        continue;
                    }
                    effectsList.Add(new Effect { actionType = type, absValue = e.GetItemAsInt("abs", 0), relValue = e.GetItemAsInt("rel", 0) });
                }
            }
        }

        /// <summary>
        /// Tooltip context parameters of the rune item: "rune_<action>_abs" / "rune_<action>_rel" give the
        /// value of that effect.
        /// </summary>
        public void getContextParam(string name, ref string value, ref bool result, bool tooltipColors)
        {
            if (string.IsNullOrEmpty(name) || !name.StartsWith("rune_", StringComparison.Ordinal))
            {
                return;
            }
            foreach (Effect eff in effectsList)
            {
                string key = "rune_" + eff.actionType;
                if (name == key + "_abs" || name == key)
                {
                    value = Common.ItemTooltipHelper.formatValue(tooltipColors, false, eff.absValue);
                    result = true;
                    return;
                }
                if (name == key + "_rel")
                {
                    value = Common.ItemTooltipHelper.formatValue(tooltipColors, true, eff.relValue);
                    result = true;
                    return;
                }
            }
        }
    }
}
