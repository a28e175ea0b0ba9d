/*
 * Keeps the full-screen flag and the display in step. A ScreenMode manager event stores the new
 * full-screen flag in game settings. A settings change applies either a render quality preset or a
 * new screen resolution.
 */
using Gui;
using UnityEngine;

namespace Common
{
    public static class DisplayModeChangeManager
    {
        public static void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
        {
            // For this event theParam0 is cast straight to bool, so it must carry the full-screen
            // flag.
            if (theEvent == ManagerEvent.ScreenMode)
            {
                GameSettings.SetBoolOption(GameSettings.Options.FULL_SCREEN, (bool)theParam0);
            }
        }

        public static void onChangeSetting(GameSettings.Options option, object newValue)
        {
            if (option == GameSettings.Options.HD_MODE)
            {
                bool isHighDPI = (bool)newValue;
                // HD mode on selects the GOOD preset; HD mode off selects FAST.
                GameSettings.RenderQualityPreset screenQuality = isHighDPI ? GameSettings.RenderQualityPreset.GOOD : GameSettings.RenderQualityPreset.FAST;
                GameSettings.SetRenderQuality(screenQuality);
            }
            else if (option == GameSettings.Options.FULL_SCREEN)
            {
                // Windowed mode always uses 1024x768. Full screen replaces this with the last
                // entry of Screen.resolutions, so a list ending in 1920x1080 gives 1920x1080.
                int screenWidth = 1024;
                int screenHeight = 768;
                bool isFullScreen = (bool)newValue;
                if (isFullScreen)
                {
                    UnityEngine.Resolution resolution = Screen.resolutions[Screen.resolutions.Length - 1];
                    screenWidth = resolution.width;
                    screenHeight = resolution.height;
                }
                Screen.SetResolution(screenWidth, screenHeight, isFullScreen);
            }
        }

    }
}
