/*
 * Stores impact parameters as strings in two levels, from level name to parameter name to value,
 * and offers typed reads on top of them. Readers return null or false when a level or parameter is
 * absent, while getImpactParamsByLevel creates levels on demand for filling.
 * findNumericLevelsRange scans the level names that are short digit strings to find the lowest and
 * highest numeric level.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Shared.GlobalImpacts
{
  public class ImpactParamsStrings
  {
    private Dictionary<string, Dictionary<string, string>> _impactParams = new Dictionary<string, Dictionary<string, string>>();


    public ImpactParamsStrings()
    {
    }


    public Dictionary<string, string> findImpactParamsByLevel(string strLevel)
    {
      // Read-only lookup: returns null for an unknown level and, unlike getImpactParamsByLevel,
      // adds nothing.
      Dictionary<string, string> retVal = null;
      _impactParams.TryGetValue(strLevel, out retVal);
      return retVal;
    }


    public Dictionary<string, string> getImpactParamsByLevel(string strLevel)
    {
      Dictionary<string, string> retVal = null;
      if (!_impactParams.TryGetValue(strLevel, out retVal))
      {
        retVal = new Dictionary<string, string>();
        // The new empty map is stored before it is returned, so parameters the caller adds to it
        // become visible to later reads.
        _impactParams.Add(strLevel, retVal);
      }
      return retVal;
    }


    public string getImpactParamAsString(string strLevel, string paramName)
    {
      // Returns null when either the level or the parameter name is absent.
      string retVal = null;
      Dictionary<string, string> _paramDict = null;
      if (_impactParams.TryGetValue(strLevel, out _paramDict))
      {
        if (_paramDict.ContainsKey(paramName))
          retVal = _paramDict[paramName];
      }

      return retVal;
    }


    public Boolean getImpactParamAsDouble(string strLevel, string paramName, out double paramValue)
    {
      Boolean bRetVal = false;
      // The output is 0 whenever the method returns false, which is why callers can rely on unread
      // fields being 0.
      paramValue = 0;
      string strReadedDouble = getImpactParamAsString(strLevel, paramName);

      if (!String.IsNullOrEmpty(strReadedDouble))
      {
        // XmlConvert parses invariant XML number text, so "1.5" works but "1,5" throws
        // FormatException instead of returning false.
        paramValue = XmlConvert.ToDouble(strReadedDouble);
        bRetVal = true;
      }
      return bRetVal;
    }


    public Boolean getImpactParamAsInteger(string strLevel, string paramName, out int paramValue)
    {
      Boolean bRetVal = false;
      paramValue = 0;
      string strReadedInt = getImpactParamAsString(strLevel, paramName);

      if (!String.IsNullOrEmpty(strReadedInt))
      {
        // Same rules as the double reader: absent or empty gives false and 0, and malformed text
        // throws.
        paramValue = XmlConvert.ToInt32(strReadedInt);
        bRetVal = true;
      }
      return bRetVal;
    }


    public Boolean findNumericLevelsRange(out UInt32 levelMin, out UInt32 levelMax)
    {
      // Starting min at UInt32.MaxValue and max at 0 lets the final check detect that no numeric
      // level was seen.
      levelMin = UInt32.MaxValue;
      levelMax = 0;

      foreach (string key in _impactParams.Keys)
      {
        if (_checkIsLevelNumber(key))
        {
          // Only keys that passed the digit check reach this call, so a key like "boss" is
          // skipped. For example, keys "1", "5", "10" and "boss" give min 1 and max 10.
          UInt32 levelValue = XmlConvert.ToUInt32(key);
          levelMin = Math.Min(levelMin, levelValue);
          levelMax = Math.Max(levelMax, levelValue);
        }
      }

      // This is false when there are no numeric keys, and also when the only numeric level is 0,
      // since max then stays 0.
      return ((levelMin != UInt32.MaxValue) && (0 != levelMax));
    }


    public Dictionary<string, Dictionary<string, string>>.KeyCollection getLevelsNamesList()
    {
      // This is the live key view, not a copy: it reflects later additions, and adding a level
      // while enumerating it throws InvalidOperationException.
      return _impactParams.Keys;
    }


    private static Boolean _checkIsLevelNumber(string str)
    {
      Boolean bRetVal = false;

      if (!String.IsNullOrEmpty(str))
      {
        // Only one- or two-character names made entirely of digits count as levels, so "7" and
        // "42" qualify but "100" does not.
        if (str.Length < 3)
        {
          bRetVal = true;
          foreach (var c in str)
          {
            if (!Char.IsDigit(c))
              bRetVal = false;
          }
        }
      }

      return bRetVal;
    }
  }
}
