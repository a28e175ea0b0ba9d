/*
 * Converts platform, resolution and social-network values to and from the strings used in
 * description attributes. Parsing ignores case and maps unknown text to each kind's wildcard:
 * Platform.Any, RES_ANY or SocialNetworksNumber. Resolutions and networks outside the listed ones
 * format as "Any". PlatformHelper treats Platform as a set of bit flags joined by '|'. It also
 * supplies ValidPlatform, the test GetFileName uses to match an item's platforms against the
 * requested one.
 */
using System;
using System.Collections.Generic;

namespace Gui
{
    public static class Enums
    {
        public static string ToString(Platform thePlatform)
        {
            return PlatformHelper.toString(thePlatform);
        }

        public static Platform ToPlatform(string theStr)
        {
            return PlatformHelper.fromString(theStr);
        }

        public static string ToString(Resolution theResolution)
        {
            switch (theResolution)
            {
                case Resolution.RES_1280x800: return "1280x800";
                case Resolution.RES_1024x600: return "1024x600";
                case Resolution.RES_800x480: return "800x480";
                default: return "Any";
            }
        }

        public static Resolution ToResolution(string theStr)
        {
            // theStr must not be null, because ToLower is called on it directly.
            switch (theStr.ToLower())
            {
                case "1280x800": return Resolution.RES_1280x800;
                case "1024x600": return Resolution.RES_1024x600;
                case "800x480": return Resolution.RES_800x480;
                default: return Resolution.RES_ANY;
            }
        }

        public static string ToString(SocialNetworkApi.SocialNetworkId theSocialNetwork)
        {
            switch (theSocialNetwork)
            {
                case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook: return "Facebook";
                case SocialNetworkApi.SocialNetworkId.SocialNetworkVKontakte: return "Vkontakte";
                case SocialNetworkApi.SocialNetworkId.SocialNetworkOdnoklassniki: return "Odnoklassniki";
                case SocialNetworkApi.SocialNetworkId.SocialNetworkKongregate: return "Kongregate";
                case SocialNetworkApi.SocialNetworkId.SocialNetworkMoiMir: return "MoiMir";
                case SocialNetworkApi.SocialNetworkId.SocialNetworkSteam: return "Steam";
            }
            return "Any";
        }

        public static SocialNetworkApi.SocialNetworkId ToSocialNetwork(string theStr)
        {
            // Also requires non-null text. Names not listed here return the SocialNetworksNumber
            // wildcard.
            switch (theStr.ToLower())
            {
                case "facebook": return SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook; 
                case "vkontakte": return SocialNetworkApi.SocialNetworkId.SocialNetworkVKontakte; 
                case "odnoklassniki": return SocialNetworkApi.SocialNetworkId.SocialNetworkOdnoklassniki; 
                case "kongregate": return SocialNetworkApi.SocialNetworkId.SocialNetworkKongregate; 
                case "moimir": return SocialNetworkApi.SocialNetworkId.SocialNetworkMoiMir;
                case "steam": return SocialNetworkApi.SocialNetworkId.SocialNetworkSteam;
            }
            return SocialNetworkApi.SocialNetworkId.SocialNetworksNumber;
        }

        public class PlatformHelper
        {
            public PlatformHelper()
            {
            }
            
            private static List<Platform> _platformCollection = null;
            /// <summary>
            /// Built lazily on first use from every Platform value, sorted in descending numeric
            /// order. toString relies on that order to consume larger values before the smaller
            /// ones they may contain.
            /// </summary>
            public static List<Platform> platformCollection
            {
                get 
                {
                    if (_platformCollection == null)
                    {
                        _platformCollection = new List<Platform>();
                        foreach (Platform platform in Enum.GetValues(typeof(Platform)))
                        {
                            _platformCollection.Add(platform);
                        }
                        _platformCollection.Sort(delegate(Platform x, Platform y)
                        {
                            int compareResult = y.CompareTo(x);
                            return compareResult;
                        });
                    }
                    return _platformCollection;                
                }
            }
            
            /// <summary>
            /// Walks the values from high to low. A value whose bits are all still present in the
            /// remaining input is appended, and its bits are cleared, so each bit is named once.
            /// Example with flags 1, 2 and 4 and input 5: 4 is taken, leaving 1; 2 is skipped; 1 is
            /// taken, leaving 0; the result is two names joined by '|'. An empty result falls back
            /// to the name of Platform.Any.
            /// </summary>
            public static string toString(Platform value)
            {
                string result = string.Empty;
                foreach (Platform platform in platformCollection)
                {
                    Platform and = value & platform;
                    if (value > 0 && and == platform)
                    {
                        if (result != string.Empty) 
                            result += "|";
                        result += platform.ToString();
                        value ^= platform;
                    }
                }
                if (result == string.Empty)
                    result = Platform.Any.ToString();
                return result;
            }
            
            /// <summary>
            /// Splits on '|' and ORs in every value whose name matches a piece, ignoring case.
            /// Pieces that match nothing are ignored, and spaces are not trimmed, so " a" will not
            /// match "a". A result of zero becomes Platform.Any. value must not be null.
            /// </summary>
            public static Platform fromString(string value)
            {
                Platform result = (Platform)0;
                var strArray = value.Split('|');
                foreach (var val in strArray)
                {
                    foreach (Platform platform in platformCollection)
                    {
                        if (val.ToLower() == platform.ToString().ToLower())
                        {
                            result |= platform;
                        }
                    }
                }
                if (result == 0)
                    result = Platform.Any;
                return result;
            }
            
            /// <summary>
            /// True when the item has at least one bit set and contains every bit of checkPlatform.
            /// Example: item 3 and check 1 give 3&amp;1 = 1, a match; check 4 gives 0, which is not
            /// 4, so no match. A checkPlatform of zero matches any nonzero item.
            /// </summary>
            public static bool ValidPlatform(Platform itemPlatform, Platform checkPlatform)
            {
                Platform and = itemPlatform & checkPlatform;
                if (itemPlatform > 0 && and == checkPlatform)
                    return true;
                return false;
            }
        }
    }
}
