/*
 * Describes one variant of a description: a file name plus the platform, social network,
 * resolution and device it applies to. Each of these starts at a wildcard: Platform.Any,
 * SocialNetworksNumber, RES_ANY, or an empty device. The attribute overrides map XML attribute
 * names to these fields by index and convert strings through Enums. IsDefaultAttribute reports a
 * field that is still at its wildcard. Compare orders items by platform, then network, then
 * resolution, then device, which is the order that Description.GetFileName searches.
 */
using Common;

namespace Gui
{
    public class DescriptionItem : IAttributes
    {
        protected Platform mPlatform = Platform.Any;
        /// <summary>
        /// SocialNetworksNumber stands for "any network". GetFileName treats it as matching every
        /// network, and Enums maps unknown network names to it.
        /// </summary>
        protected SocialNetworkApi.SocialNetworkId mSocialNetwork = SocialNetworkApi.SocialNetworkId.SocialNetworksNumber;
        protected Resolution mResolution = Resolution.RES_ANY;
        /// <summary>
        /// Positions 0 to 4 are the attribute indices. GetAttributeName's bound and
        /// GetAttrubuteCount both use 5, so they must change with this array.
        /// </summary>
        protected static readonly string[] sAttrNames = new string[] { "platform", "socialnetwork", "resolution", "file", "device" };

        protected string mFileName = string.Empty;
        protected string mDevice = string.Empty;

        public string FileName
        {
            get { return mFileName; }
        }

        public Platform Platform
        {
            get { return mPlatform; }
        }

        public SocialNetworkApi.SocialNetworkId SocialNetwork
        {
            get { return mSocialNetwork; }
        }

        public Resolution Resolution
        {
            get { return mResolution; }
        }

        public string Device
        {
            get { return mDevice; }
        }

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < sAttrNames.Length; i++)
            {
                if (theName == sAttrNames[i])
                    return i;
            }
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= 0 && theIndex < 5)
                return sAttrNames[theIndex];
            else
                return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return 5;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            var attribute = (DescriptionItemAttributes)theIndex;
            switch (attribute)
            {
                case DescriptionItemAttributes.file:
                    mFileName = theValue;
                    return true;
                case DescriptionItemAttributes.begin:
                    // The begin member is handled as the platform. Text with no recognised
                    // platform name yields Platform.Any.
                    mPlatform = Enums.ToPlatform(theValue);
                    return true;
                case DescriptionItemAttributes.socialnetwork:
                    mSocialNetwork = Enums.ToSocialNetwork(theValue);
                    return true;
                case DescriptionItemAttributes.resolution:
                    // Unrecognised resolution text becomes RES_ANY.
                    mResolution = Enums.ToResolution(theValue);
                    return true;
                case DescriptionItemAttributes.device:
                    // The device is lowercased here because GetFileName compares it with a
                    // case-sensitive Equals.
                    mDevice = theValue.ToLower();
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            var attribute = (DescriptionItemAttributes)theIndex;
            switch (attribute)
            {
                case DescriptionItemAttributes.file:
                    theValue = mFileName;
                    return true;
                case DescriptionItemAttributes.begin:
                    theValue = Enums.ToString(mPlatform);
                    return true;
                case DescriptionItemAttributes.socialnetwork:
                    theValue = Enums.ToString(mSocialNetwork);
                    return true;
                case DescriptionItemAttributes.resolution:
                    theValue = Enums.ToString(mResolution);
                    return true;
                case DescriptionItemAttributes.device:
                    theValue = mDevice.ToLower();
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            var attribute = (DescriptionItemAttributes)theIndex;
            switch (attribute)
            {
                case DescriptionItemAttributes.file:
                    return string.IsNullOrEmpty(mFileName);
                case DescriptionItemAttributes.begin:
                    return mPlatform == Platform.Any;
                case DescriptionItemAttributes.socialnetwork:
                    return mSocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber;
                case DescriptionItemAttributes.resolution:
                    return mResolution == Resolution.RES_ANY;
                case DescriptionItemAttributes.device:
                    return string.IsNullOrEmpty(mDevice);
            }
            return base.IsDefaultAttribute(theIndex);
        }

        /// <summary>
        /// Null sorts before any item, and two nulls are equal. Items are equal only when platform,
        /// network, resolution and device all match; otherwise the first key that differs decides.
        /// Enum keys compare by numeric value and the device by string CompareTo. Example: same
        /// platform and network, resolution values 2 and 1, gives 1. FileName is not a key, so
        /// items that differ only in file compare equal, and List.Sort may leave them in either
        /// order.
        /// </summary>
        public static int Compare(DescriptionItem theFirst, DescriptionItem theSecond)
        {
            if (theFirst == null)
            {
                if (theSecond == null) return 0;
                else return -1;
            }
            else if (theSecond == null) return 1;

            if (theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork == theSecond.mSocialNetwork && theFirst.mResolution == theSecond.mResolution &&
                theFirst.mDevice.CompareTo(theSecond.mDevice) == 0) return 0;
            if (theFirst.mPlatform > theSecond.mPlatform ||
                (theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork > theSecond.mSocialNetwork) ||
                (theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork == theSecond.mSocialNetwork && theFirst.mResolution > theSecond.mResolution) ||
                (theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork == theSecond.mSocialNetwork && theFirst.mResolution == theSecond.mResolution && theFirst.mDevice.CompareTo(theSecond.mDevice) > 0)) 
                return 1;
            return -1;
        }
    }
}
