/*
 * Holds one named description read from XML: an alias, a type name and a list of variant items,
 * each naming a file for some platform, social network, resolution and device. The IAttributes
 * overrides expose alias and type by index, so a generic attribute reader can fill them by name;
 * other names and indices go to the base class. GetFileName picks one item's file for the current
 * environment, and FindByFileName maps a file name back to its item.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace Gui
{
    public class Description : IAttributes
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Description));

        protected string mAlias = string.Empty;
        protected string mTypeName = string.Empty;

        /// <summary>
        /// The position in this array is the attribute index: 0 is alias, 1 is type. The bound of 2
        /// in GetAttributeName and the count in GetAttrubuteCount must change with it.
        /// </summary>
        private static readonly string[] sAttrNames = new string[] { "alias", "type" };

        protected List<DescriptionItem> mItems = new List<DescriptionItem>();        

        public string Alias
        {
            get { return mAlias; }
        }

        public string TypeName
        {
            get { return mTypeName; }
        }

        public List<DescriptionItem> Items
        {
            get { return mItems; }
        }

        public DescriptionItem this[int theIndex]
        {
            get { return mItems[theIndex]; }
        }

        /// <summary>
        /// Searches the two local names first. A base-class name is reached only if it differs from
        /// alias and type.
        /// </summary>
        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < sAttrNames.Length; ++i)
            {
                if (sAttrNames[i] == theName)
                    return i;
            }
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= 0 && theIndex < 2)
                return sAttrNames[theIndex];
            else
                return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return 2;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            // The begin member is stored as the alias and type as the type name. Any other index
            // goes to the base class.
            var attribute = (DescriptionAttributes)theIndex;
            switch (attribute)
            {
                case DescriptionAttributes.begin:
                    mAlias = theValue;
                    return true;
                case DescriptionAttributes.type:
                    mTypeName = theValue;
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            var attribute = (DescriptionAttributes)theIndex;
            switch (attribute)
            {
                case DescriptionAttributes.begin:
                    theValue = mAlias;
                    return true;
                case DescriptionAttributes.type:
                    theValue = mTypeName;
                    return true;
            }

            return base.GetAttribute(theIndex, ref theValue);
        }

        /// <summary>
        /// For both attributes, a null or empty string counts as default.
        /// </summary>
        public override bool IsDefaultAttribute(int theIndex)
        {
            var attribute = (DescriptionAttributes)theIndex;
            switch (attribute)
            {
                case DescriptionAttributes.begin:
                    return string.IsNullOrEmpty(mAlias);
                case DescriptionAttributes.type:
                    return string.IsNullOrEmpty(mTypeName);
            }

            return base.IsDefaultAttribute(theIndex);
        }

        public void AddItem(DescriptionItem theItem)
        {
            mItems.Add(theItem);
        }

        /// <summary>
        /// Tries three passes and returns the first hit, or an empty string. Every pass needs
        /// ValidPlatform to accept the item, and the item's network must equal the requested one or
        /// be the SocialNetworksNumber wildcard. Pass 1 runs only when a device is given, matches
        /// that device exactly and ignores resolution. Item devices are stored lowercased, so
        /// theDevice must be lowercase to match. Pass 2 takes the first device-less item whose
        /// resolution value is at least the requested one. Pass 3 takes the last device-less item
        /// below it. Items are sorted by DescriptionItem.Compare, so "first" and "last" follow that
        /// order.
        /// </summary>
        public string GetFileName(Platform thePlatform, SocialNetworkApi.SocialNetworkId theSocialNetwork, Resolution theResolution, string theDevice)
        {
            DescriptionItem item = null;
            if (!string.IsNullOrEmpty(theDevice))
            {
                item = mItems.Find((theItem) => { return Enums.PlatformHelper.ValidPlatform(theItem.Platform, thePlatform) &&
                                                         (theSocialNetwork == theItem.SocialNetwork || theItem.SocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber) &&
                                                         theDevice.Equals(theItem.Device); });
            }

            if (item != null)
            {
                return item.FileName;
            }

            // Example: device-less items with resolution values 1 and 3 and a request of 2 give
            // the item with 3 here. If only 1 existed, this pass fails and pass 3 returns 1.
            item = mItems.Find((theItem) => { return Enums.PlatformHelper.ValidPlatform(theItem.Platform, thePlatform) &&
                                                     (theSocialNetwork == theItem.SocialNetwork || theItem.SocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber) && 
                                                     theResolution <= theItem.Resolution && 
                                                     string.IsNullOrEmpty(theItem.Device); });
            if (item != null)
            {
                return item.FileName;
            }

            item = mItems.FindLast((theItem) => { return Enums.PlatformHelper.ValidPlatform(theItem.Platform, thePlatform) && 
                                                     (theSocialNetwork == theItem.SocialNetwork || theItem.SocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber) &&
                                                     theResolution > theItem.Resolution && 
                                                     string.IsNullOrEmpty(theItem.Device); });
            if (item != null)
            {
                return item.FileName;
            }

            return string.Empty;
        }

        public DescriptionItem FindByFileName(string theFileName)
        {
            // The match ignores case and returns the first item in sorted order, or null when none
            // matches.
            return mItems.Find((anItem) => { return anItem.FileName.Equals(theFileName, System.StringComparison.OrdinalIgnoreCase); });
        }
    }
}
