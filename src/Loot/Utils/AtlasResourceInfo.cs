/*
 * Reads bracketed tags such as "[PC-QUALITY]" out of an atlas path and reduces them to the
 * settings for one platform slot, index 2 of vPlatformFlag ("PC"). The constructor collects a
 * compression type and a special label for each platform, with "ALL" tags filling only slots that
 * no specific tag has set. It then copies the current platform's slot into the fields that the
 * three getters return. A path with no usable tags counts as valid, with maximum compression and
 * the label "ALL".
 */
using System;
using System.Linq;
using UnityEngine;
public class AtlasResourceInfo
{
    /// <summary>
    /// Index into vPlatformFlag; 2 selects "PC".
    /// </summary>
    private const int          nCurrentPlatform    = 2;
    private bool               bValidForCurrentPlatform = false; 
    private string             sSpecialForCurrentPlatform;
    private CompessionType     cType;

	public AtlasResourceInfo(string sPath)
	{
        CompessionType[] vCompType      = new CompessionType[vPlatformFlag.Length];
        string[]        vSpecialForPlatform = new string[vPlatformFlag.Length];
        // Example: "atlas[PC-QUALITY][ALL-COMPRESSED]" splits into "atlas[PC-QUALITY",
        // "[ALL-COMPRESSED" and "". The text after each last '[' gives "PC-QUALITY" and
        // "ALL-COMPRESSED", and pieces without '[' are skipped.
        string[] vFileParams = sPath.Split(']');
        for (int i = 0; i < vFileParams.Length; i++)
        {
            int nBracketPos = vFileParams[i].LastIndexOf('[');
            if (nBracketPos < 0)
                continue;
            string filepartInBracket = vFileParams[i].Substring(nBracketPos+1);
            int nPlatformId    = 0;
            string sSpecial    = "ALL";
            CompessionType ct   = CompessionType.CT_MAXIMUM;            
            if (filepartInBracket.Contains("-"))
            {
                // A tag that contains '-' but fails to parse is dropped without a log entry.
                if (TryToParseMetaInfo(filepartInBracket, ref nPlatformId, ref sSpecial, ref ct))
                {
                    // An ALL tag writes only slots still at CT_UNDEFINED (0), so a
                    // platform-specific tag wins whichever order the two appear in, and between
                    // two ALL tags the first one wins. The slot's label is set to "ALL" even if
                    // the tag named a special.
                    if (nPlatformId == -1) // for ALL platform
                    {
                        for (int j = 0; j < vCompType.Length; j++)
                        {
                            if (vCompType[j] == 0)
                            {
                                vCompType[j] = ct;
                                vSpecialForPlatform[j] = "ALL";
                            }
                        }
                    }
                    else
                    {
                        // A repeated tag for the same platform overwrites the earlier one.
                        vCompType[nPlatformId] = ct;
                        vSpecialForPlatform[nPlatformId] = sSpecial;
                    }
                }
            }
            else
            {
                Debug.LogError("Can't process meta info of atlas " + sPath + " : " + filepartInBracket);
            }
        
        }
        if (vCompType[nCurrentPlatform] != 0)
        {
            bValidForCurrentPlatform = true;
            sSpecialForCurrentPlatform = vSpecialForPlatform[nCurrentPlatform];
            cType = vCompType[nCurrentPlatform];
        }
        else
        {
            // The current platform got no tag, so it stays valid only when no platform got one
            // either. A path tagged just for "IOS", for example, is invalid here.
            bValidForCurrentPlatform = true;
            for (int i = 0; i < vCompType.Length; i++)
            {
                if (vCompType[i] != 0)
                {
                    bValidForCurrentPlatform = false;
                    break;
                }
            }
            sSpecialForCurrentPlatform = "ALL";
            cType = CompessionType.CT_MAXIMUM;
        }
    }

    private static readonly string[] vPlatformFlag  = new string[]{"IOS", "ANDROID", "PC", "WP8", "METRO_TABLET"};
    /// <summary>
    /// Accepts exactly "PLATFORM-KIND" or "PLATFORM,SPECIAL-KIND", where PLATFORM is an entry of
    /// vPlatformFlag or "ALL" and KIND is COMPRESSED, QUALITY or UNCOMPRESSED, all matched
    /// case-sensitively; anything else returns false. "ALL" leaves nPlatformId at -1.
    /// </summary>
    private bool TryToParseMetaInfo(string sMeta, ref int nPlatformId, ref string sSpecial, ref CompessionType compression)
    {
        string[] vSplitted = sMeta.Split('-');
        if (vSplitted.Length != 2)
            return false;

        string[] vPlatformSpecial = vSplitted[0].Split(',');
        nPlatformId = -1;
        for (int i = 0; i < vPlatformFlag.Length; i++)
        {
            if (vPlatformFlag[i] == vPlatformSpecial[0])
            {
                nPlatformId = i;
                break;
            }
        }
        if (nPlatformId == -1 && vPlatformSpecial[0] != "ALL")
            return false;

        if (vPlatformSpecial.Length == 2)
            sSpecial = vPlatformSpecial[1];
        else
            sSpecial = "ALL";

        if (vSplitted[1] == "COMPRESSED")
            compression = CompessionType.CT_MAXIMUM;
        else if (vSplitted[1] == "QUALITY")
            compression = CompessionType.CT_GOODQUALITY;
        else if (vSplitted[1] == "UNCOMPRESSED")
            compression = CompessionType.CT_NONE;
        else
            return false;
        return true;
    }

    public enum CompessionType
    {
        CT_UNDEFINED    = 0,
        CT_MAXIMUM      = 1,
        CT_GOODQUALITY  = 2,
        CT_NONE         = 3
    }


    public bool IsValidForCurrentPlatform()
    {
        return bValidForCurrentPlatform;
    }
    public string GetSpecialForCurrentPlatform()
    {
        return sSpecialForCurrentPlatform;
    }
    public CompessionType CompressionType()
    {
        return cType;
    }
}
