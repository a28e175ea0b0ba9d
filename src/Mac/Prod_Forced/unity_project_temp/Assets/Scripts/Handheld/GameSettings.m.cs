/*
 * Keeps a fixed set of boolean and integer options in memory, loads them from Unity PlayerPrefs on
 * first use and writes changes back. The static constructor builds vOptions from vOptionsList,
 * placing each entry at the index of its Options value and taking its stored or default value. The
 * typed getters and setters check the requested type with CheckOption before reading or writing
 * that slot. The setters persist only real changes and then call every subscriber of the
 * option-change event. Render quality presets sit on top of this: each preset is one saved integer
 * that sets four render options through the same setters.
 */
using System;

using UnityEngine;

public class GameSettings
{
    private struct OptionDesc
    {
        public Options name;
        public Type type;
        public object defValue;
        public OptionDesc(Options name, Type type, object defValue)
        {
            this.name = name;
            this.type = type;
            this.defValue = defValue;
        }
    }
    /// <summary>
    /// Default mirror resolution: 8 when VideoChip.getType reports this one chip type, 9 on any
    /// other; the FAST preset uses one less than this value.
    /// </summary>
    private static int nWaterMirrorQuality = VideoChip.getType == VideoChipTypes.NVIDIA_TEGRA_2 ? 8 : 9;
    /// <summary>
    /// Declares each option's type and default. Order here does not matter, because each entry is
    /// placed by its enum value. Every Options member needs exactly one entry whose enum integer is
    /// below this array's length. A missing member leaves a slot with a null type, and CheckOption
    /// then rejects every access to it.
    /// </summary>
    private static OptionDesc[] vOptionsList = new OptionDesc[]
    {
                        new OptionDesc( Options.SOUND_MUTE, typeof(bool), false),
                        new OptionDesc( Options.MUSIC_MUTE, typeof(bool), false),
                        new OptionDesc( Options.CAMERA_FLY, typeof(bool), true),
                        new OptionDesc( Options.FULL_SCREEN, typeof(bool), false),
                        new OptionDesc( Options.HD_MODE, typeof(bool), true),
                        new OptionDesc( Options.FRIEND_REQUEST, typeof(bool), true),
                        new OptionDesc( Options.RENDER_WATER_MIRROR_RESOLUTION, typeof(int), nWaterMirrorQuality),
                        new OptionDesc( Options.RENDER_IMAGE_POSTPROCESS, typeof(bool), true),
                        new OptionDesc( Options.RENDER_FOG, typeof(bool), true),
                        new OptionDesc( Options.RENDER_BEAUTIFUL_CLOUDS, typeof(bool), true),
                        new OptionDesc( Options.SESSIONS_COUNT, typeof(Int32), 0),
                        new OptionDesc( Options.TEXT_EVENT_LAST_TIME, typeof(Int32), 0),
                        new OptionDesc( Options.PARSE_PUSH_UPDATE_LAST_TIME, typeof(Int32), 0),
                        new OptionDesc( Options.PARSE_PUSH_UPDATE_LAST_LANGUAGE, typeof(Int32), -1)  
    };

    static readonly string sRQPresetParamName = "GameSettings_RenderQualityPreset";

    static int renderQualityPreset = -1; // it uses just to make puch in player prefs once

    /// <summary>
    /// Runtime table indexed by (int)Options. It holds the declared type, the default and the
    /// current value, boxed as object.
    /// </summary>
    private static OptionInfo[] vOptions;

    private struct OptionInfo
    {
        public Type type;
        public object defValue;
        public object value;
    }
    static GameSettings()
    {
        int count = GameSettings.vOptionsList.Length;
        GameSettings.vOptions = new OptionInfo[count];
        for (int i = 0; i < count; ++i)
        {
            // The enum's integer value is the slot index, and its ToString name is the PlayerPrefs
            // key.
            int index = (int)GameSettings.vOptionsList[i].name;
            GameSettings.vOptions[index].type = GameSettings.vOptionsList[i].type;
            GameSettings.vOptions[index].defValue = GameSettings.vOptionsList[i].defValue;
            string name = GameSettings.vOptionsList[i].name.ToString();
            if (PlayerPrefs.HasKey(name))
            {
                // typeof(Int32) is the same type as typeof(int), so the Int32 entries take the int
                // branches here.
                if (GameSettings.vOptions[index].type == typeof(bool))
                {
                    // Booleans are stored as integers, and any nonzero stored number reads back as
                    // true.
                    bool val = PlayerPrefs.GetInt(name) != 0;
                    GameSettings.vOptions[index].value = val;
				}
				else if (GameSettings.vOptions[index].type == typeof(int))
				{
					int val = PlayerPrefs.GetInt(name);
					GameSettings.vOptions[index].value = val;
				}
				else
				{
					UnityEngine.Debug.LogError("Unsuported option type: " + GameSettings.vOptions[index].type);
				}
            }
            else
            {
                // On first run the default is written to PlayerPrefs without a Save call here. A
                // later SetBoolOption or SetIntOption flushes it with its own Save.
                if (GameSettings.vOptions[index].type == typeof(bool))
                {
                    bool val = (bool)GameSettings.vOptions[index].defValue;
                    PlayerPrefs.SetInt(name, (val ? 1 : 0));
                    GameSettings.vOptions[index].value = val;
                }
                else if (GameSettings.vOptions[index].type == typeof(int))
                {
                    int val = (int)GameSettings.vOptions[index].defValue;
                    PlayerPrefs.SetInt(name, val);
                    GameSettings.vOptions[index].value = val;
                }
                else
                {
                    UnityEngine.Debug.LogError("Unsuported option type: " + GameSettings.vOptions[index].type);
                }
            }
        }
    }

    // Rendering quality presets.
    public static void SetRenderQuality(RenderQualityPreset preset)
    {
        // The preset is cached and saved before any options change, so GetRenderQuality reports
        // the new preset even if a listener reads it during a callback.
        renderQualityPreset = (int)preset;
        PlayerPrefs.SetInt(sRQPresetParamName, renderQualityPreset);
        PlayerPrefs.Save();

        // Each Set call below writes, saves and raises the change event only if its value really
        // changes. An int cast to a preset outside FAST and GOOD is stored but changes no option.
        switch(preset)
        {
            case RenderQualityPreset.FAST:
                {
                    // For example, with nWaterMirrorQuality at 9, FAST sets resolution 8 and GOOD
                    // sets 9.
                    GameSettings.SetIntOption(GameSettings.Options.RENDER_WATER_MIRROR_RESOLUTION, nWaterMirrorQuality - 1);
                    GameSettings.SetBoolOption(GameSettings.Options.RENDER_IMAGE_POSTPROCESS, false);
                    GameSettings.SetBoolOption(GameSettings.Options.RENDER_FOG, true);
                    GameSettings.SetBoolOption(GameSettings.Options.RENDER_BEAUTIFUL_CLOUDS, false);
				};
				break;
            case RenderQualityPreset.GOOD:
                {
                    GameSettings.SetIntOption(GameSettings.Options.RENDER_WATER_MIRROR_RESOLUTION, nWaterMirrorQuality);
                    GameSettings.SetBoolOption(GameSettings.Options.RENDER_IMAGE_POSTPROCESS, true);
                    GameSettings.SetBoolOption(GameSettings.Options.RENDER_FOG, true);
                    GameSettings.SetBoolOption(GameSettings.Options.RENDER_BEAUTIFUL_CLOUDS, true);
                };
                break;
        }
    }

    /// <summary>
    /// Reads PlayerPrefs only while the cache holds -1; every later call returns the cached number.
    /// It only reports the preset and does not apply any options.
    /// </summary>
    public static RenderQualityPreset GetRenderQuality()
    {
        if(renderQualityPreset == -1)
        {
            if(PlayerPrefs.HasKey(sRQPresetParamName))
            {
                renderQualityPreset = PlayerPrefs.GetInt(sRQPresetParamName);
            }
            else
            {
                // Set default value.
                renderQualityPreset = (int)RenderQualityPreset.GOOD;

                // The default GOOD is recorded but the render options are not changed here, so
                // they keep the values read by the static constructor.
                PlayerPrefs.SetInt(sRQPresetParamName, renderQualityPreset);
            }
        }

        return (RenderQualityPreset)renderQualityPreset;
    }
	
    /// <summary>
    /// Returns true only if the option is a bool and the value actually changed. Setting the same
    /// value returns false and skips the save and the callbacks.
    /// </summary>
    public static bool SetBoolOption(Options optionName, bool bValue)
    {
        // The order is memory, then PlayerPrefs plus Save, then callbacks, so subscribers that
        // call GetBoolOption already see the new value.
        if (CheckOption(optionName, typeof(bool)))
        {
            bool bOldValue = (bool)GameSettings.vOptions[(int)optionName].value;
            if (bOldValue != bValue)
            {
                GameSettings.vOptions[(int)optionName].value = bValue;
                PlayerPrefs.SetInt(optionName.ToString(), bValue ? 1 : 0);
                PlayerPrefs.Save();
                InvokeCallbacks(optionName, bValue);
                return true;
            }
        }
        return false;
    }

    public static bool SetIntOption(Options optionName, int nValue)
    {
        if (CheckOption(optionName, typeof(int)))
        {
            int nOldValue = (int)GameSettings.vOptions[(int)optionName].value;
            if (nOldValue != nValue)
            {
                GameSettings.vOptions[(int)optionName].value = nValue;
                PlayerPrefs.SetInt(optionName.ToString(), nValue);
                PlayerPrefs.Save();
                InvokeCallbacks(optionName, nValue);
                return true;
            }
        }
        return false;
    }
	
    /// <summary>
    /// On a type mismatch it logs an error and returns false, which looks the same as a stored
    /// false. GetIntOption returns 0 in the same way.
    /// </summary>
    public static bool GetBoolOption(Options optionName)
    {
        if (CheckOption(optionName, typeof(bool)))
        {
            return (bool)GameSettings.vOptions[(int)optionName].value;
        }
        return false;
    }
    public static int GetIntOption(Options optionName)
    {
        if (CheckOption(optionName, typeof(int)))
        {
            return (int)GameSettings.vOptions[(int)optionName].value;
        }

        return 0;
    }

    public delegate void OnOptionUpdate(Options option, object newValue);
    /// <summary>
    /// Static event, so it keeps each subscriber referenced until UnsubscribeOnOptionChange removes
    /// it.
    /// </summary>
    private static event OnOptionUpdate vOnUpdateEvents = null;
    public static void SubscribeOnOptionChange(OnOptionUpdate callback)
    {
        GameSettings.vOnUpdateEvents += callback;
    }
    public static void UnsubscribeOnOptionChange(OnOptionUpdate callback)
    {
        GameSettings.vOnUpdateEvents -= callback;
    }

    /// <summary>
    /// Runs the subscribers one after another on the caller's thread. It passes the new value
    /// boxed, so a subscriber must cast it to bool or int according to the option.
    /// </summary>
    private static void InvokeCallbacks(Options option, object newValue)
    {
        if (GameSettings.vOnUpdateEvents != null)
            GameSettings.vOnUpdateEvents(option, newValue);
    }

    /// <summary>
    /// Also catches slots that have no declared type, because their null type never equals the
    /// requested type.
    /// </summary>
    private static bool CheckOption(Options optionName, Type type)
    {
        int index = (int)optionName;
        if (GameSettings.vOptions[index].type != type)
        {
            UnityEngine.Debug.LogError("Can't find option [" + optionName.ToString() +"] of type " + type.ToString());
            return false;
        }
        return true;
    }
    /// <summary>
    /// Each member's integer value is its index in vOptions, and its name is its PlayerPrefs key.
    /// Renaming a member loses its saved value, and reordering members changes the slots, so
    /// vOptionsList must stay in step.
    /// </summary>
    public enum Options
    {
        SOUND_MUTE,
        MUSIC_MUTE,
        CAMERA_FLY,
        FULL_SCREEN,
        HD_MODE,
        FRIEND_REQUEST,
        RENDER_WATER_MIRROR_RESOLUTION,
        RENDER_IMAGE_POSTPROCESS,
        RENDER_FOG,
        RENDER_BEAUTIFUL_CLOUDS,
        SESSIONS_COUNT,
        TEXT_EVENT_LAST_TIME,
        PARSE_PUSH_UPDATE_LAST_TIME,
        PARSE_PUSH_UPDATE_LAST_LANGUAGE
    };

    /// <summary>
    /// Saved in PlayerPrefs by integer value, FAST as 0 and GOOD as 1.
    /// </summary>
    public enum RenderQualityPreset
    {
        FAST,
        GOOD
    };
}
