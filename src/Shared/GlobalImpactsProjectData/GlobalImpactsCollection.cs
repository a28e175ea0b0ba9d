/*
 * Holds the global impact objects, keyed by their 16-bit impact id. The constructor fills a list
 * of fifteen creator delegates. Either loadAllData overload then creates, initializes and stores
 * each one, from a path or from a storage folder. Callers work with 32-bit uids whose high 16 bits
 * pick the impact and whose low 16 bits give the level; createImpact and prolongateImpact both
 * route through getGlobalImpact. The most recently constructed collection becomes the static
 * instance returned by the, so construct it and then load it before other code asks for impacts.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Shared.GlobalImpacts.GlobalBuffs;
using SharedTypes.GlobalImpacts;
using Storage;

namespace Shared.GlobalImpacts
{
  public class GlobalImpactsCollection
  {
    /// <summary>
    /// Keyed by globalImpactId, so no two loaded impacts may share an id.
    /// </summary>
    private Dictionary<short, GlobalImpactBase> _dictOfGlobalImpacts = new Dictionary<short, GlobalImpactBase>(1024);
    private static readonly Logger _log = Logger.get(typeof(GlobalImpactsCollection));
    private static GlobalImpactsCollection _singleton = null;
    private List<GlobalImpactInstance> _factory = new List<GlobalImpactInstance>();


    public GlobalImpactsCollection()
    {
      // Each new collection replaces the static instance; until one is constructed, the returns
      // null.
      _singleton = this;
      _factory.Add(() => GlobalBuffMobilization.Instance());
      _factory.Add(() => LicenseMegafone.Instance());
      _factory.Add(() => LicenseArmyInspector.Instance());
      _factory.Add(() => LicenseViewHealthInBattle.Instance());
      _factory.Add(() => LicenseAuraCommander.Instance());
      _factory.Add(() => LicenseTradingStamp.Instance());
      _factory.Add(() => LicenseFriendlyNeighbour.Instance());
      _factory.Add(() => LicensePathfinder.Instance());
      _factory.Add(() => LicenseStrategist.Instance());
      _factory.Add(() => LicenseTutorialBattle.Instance());
      _factory.Add(() => LicenseNullExperience.Instance());
      _factory.Add(() => LicenseTesterWanderer.Instance());
      _factory.Add(() => LicensePremiumAccount.Instance());
      _factory.Add(() => LicenseAutoBattle.Instance());
      _factory.Add(() => LicenseClanAura.Instance());
    }


    public static GlobalImpactsCollection the
    {
      get { return _singleton; }
    }


    internal Boolean loadAllData(CStorageFolder _buffsData)
    {
      // Creators run in list order, and the first failure stops the loop with false; impacts
      // loaded before it stay in the dictionary.
      foreach (var instant in _factory)
      {
        // Each call creates a fresh object, so the stored instance is the one that was actually
        // initialized.
        var obj = instant();
        if (!_loadGlobalImpactData(_buffsData, obj, true))
        {
          _log.Error("Failed to load global impact data");
          return false;
        }
      }

      return true;
    }


    public Boolean loadAllData(String dataPath)
    {
      foreach (var instant in _factory)
      {
        var obj = instant();
        if (!_loadGlobalImpactData(dataPath, obj, true))
        {
          _log.Error("Failed to load global impact data");
          return false;
        }
      }

      return true;
    }


    private Boolean _addImpact(GlobalImpactBase objImpact)
    {
      // Dictionary.Add throws on an id that is already present, so loading twice into the same
      // collection throws on the first repeated impact.
      _dictOfGlobalImpacts.Add(objImpact.globalImpactId, objImpact);
      return true;
    }


    private Boolean _loadGlobalImpactData(String dataPath, GlobalImpactBase objImpact, bool isFolder)
    {
      // The object is stored only when its own initialization reports success; otherwise it is
      // logged and dropped.
      var ret = objImpact.initFromFile(dataPath, isFolder);
      if (ret)
        _addImpact(objImpact);
      else
        _log.ErrorA("Failed to load global impact data for object: {0}", objImpact);

      return ret;
    }


    private Boolean _loadGlobalImpactData(CStorageFolder data, GlobalImpactBase objImpact,  bool isFolder)
    {
      var ret = objImpact.initFromStorageFolder(data, isFolder);
      if (ret)
        _addImpact(objImpact);
      else
        _log.ErrorA("Failed to load global impact data for object: {0}", objImpact);

      return ret;
    }


    public GlobalImpactBase getGlobalImpact(uint impactId)
    {
      GlobalImpactBase retVal = null;
      // The high 16 bits of the uid select the impact: 0x00030002 gives id 3, whatever the level.
      short     _id = (short) (impactId >> 16);
      _dictOfGlobalImpacts.TryGetValue(_id, out retVal);
      return retVal;
    }


    public GlobalImpactDescription createImpact(uint uid)
    {
      GlobalImpactBase _temp = getGlobalImpact(uid);

      if (_temp != null)
        return _temp.createImpact(uid);

      // An unknown impact id yields null after the warning, so callers must check the result.
      _log.Warn("Cant create license {0}", uid);
      return null;
    }


    public Boolean prolongateImpact(GlobalImpactDescription impact, int extraTime, bool forceReduce)
    {
      // The impact description must not be null, since its impactId is read here; an unknown id
      // returns false.
      GlobalImpactBase _impModif = getGlobalImpact(impact.impactId);

      if (_impModif != null)
        return _impModif.prolongateImpact(impact, extraTime, forceReduce);

      _log.Warn("Cant create impact {0}", impact.impactId);

      return false;
    }


    public static uint getImpactUidByIdAndLvl(Int16 id, Int16 lvl)
    {
      // Packs the id into the high half and adds the level: id 3 and level 2 give 3 × 65536 + 2 =
      // 196610, which is 0x00030002.
      return (uint) ((id << 16) + (lvl));
    }


    public static uint getImpactUidByIdAndLvl(GlobalImpactsIds impactId, Int16 lvl)
    {
      return getImpactUidByIdAndLvl((Int16) impactId, lvl);
    }
  }
}
