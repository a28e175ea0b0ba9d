using System;
using Common.Logger;
using Storage;
using UnityEngine;

/// <summary>
/// Загрузка статических игровых таблиц: XML-текстовые ресурсы в Resources/data/ (формат - CStorageSerializer)
/// читаются в деревья CStorageFolder.
/// </summary>
public static class ResourceLoader
{
    private static readonly Logger _log = Logger.get(typeof(ResourceLoader));

    /// <summary>Папка игровых данных внутри Resources.</summary>
    public const string DATA_PATH = "data/";

    public const string ARMY_UNITS_FILE_NAME = "army_units";
    public const string GROUP_UNITS_FILE_NAME = "group_units";
    public const string CAMERA_ANIM_OF_DEATH_FILE_NAME = "camera_anim_of_death";
    public const string ITEM_COLLECTION_TEMPLATES_FILE_NAME = "item_collection_templates";
    public const string ITEM_COLLECTIONS_GROUPS_FILE_NAME = "item_collections_groups";
    /// <summary>Папка карт приключений: по файлу на мир, в каждом game_location_map_c/kbamap.</summary>
    public const string ADVENTURE_LOCATIONS_FOLDER_NAME = "locations";

    /// <summary>Таблица data/name; null, если её нет или она испорчена.</summary>
    public static CStorageFolder loadData(string name)
    {
        return loadData(name, null, false, false);
    }

    /// <summary>
    /// Загружает data/name в folder (новую папку с именем name, если folder == null) и возвращает её;
    /// null, если ничего не загружено.
    /// isFolder: name - папка ресурсов, грузятся все её текстовые ресурсы;
    /// asSubFolders: каждый файл папки становится вложенной папкой с именем файла
    /// (иначе содержимое файлов сливается в одну папку).
    /// </summary>
    public static CStorageFolder loadData(string name, CStorageFolder folder, bool isFolder, bool asSubFolders)
    {
        if (string.IsNullOrEmpty(name))
        {
            _log.Error("ResourceLoader.loadData(): empty data name");
            return null;
        }
        if (folder == null)
        {
            folder = new CStorageFolder(name);
        }
        string path = DATA_PATH + name;

        if (!isFolder)
        {
            TextAsset asset = ResourcesEx.LoadResources<TextAsset>(path);
            if (asset == null)
            {
                _log.Error("ResourceLoader.loadData(): can't find data '{0}'", path);
                return null;
            }
            return LoadFromXML(folder, asset, false, false) ? folder : null;
        }

        TextAsset[] assets = ResourcesEx.LoadAllResources<TextAsset>(path);
        if (assets == null || assets.Length == 0)
        {
            _log.Error("ResourceLoader.loadData(): data folder '{0}' is empty or absent", path);
            return null;
        }
        Array.Sort(assets, (a, b) => string.CompareOrdinal(a.name, b.name));
        int loaded = 0;
        foreach (TextAsset asset in assets)
        {
            if (asset != null && LoadFromXML(folder, asset, asSubFolders, !asSubFolders))
            {
                ++loaded;
            }
        }
        return loaded > 0 ? folder : null;
    }

    /// <summary>
    /// Разбирает XML текстового ресурса в folder.
    /// asSubFolder: содержимое кладётся во вложенную папку с именем ресурса;
    /// merge: одноимённые папки сливаются с имеющимися, одноимённые значения заменяются.
    /// </summary>
    public static bool LoadFromXML(CStorageFolder folder, TextAsset asset, bool asSubFolder, bool merge)
    {
        if (folder == null || asset == null)
        {
            _log.Error("ResourceLoader.LoadFromXML(): no folder or no text asset");
            return false;
        }
        return CStorageSerializer.loadFromXml(asset.text, asset.name, folder, asSubFolder, merge);
    }

    /// <summary>Описания типов существ (ArmyUnit.init).</summary>
    public static CStorageFolder getArmyUnitData()
    {
        return loadData(ARMY_UNITS_FILE_NAME);
    }

    /// <summary>Групповые отряды (GroupsArmyUnit.loadData).</summary>
    public static CStorageFolder getGroupUnitsData()
    {
        return loadData(GROUP_UNITS_FILE_NAME);
    }

    /// <summary>Список существ (папки с "cheat" - шорткатом существа), у которых выключена камера смерти.</summary>
    public static CStorageFolder getCameraAnimOfDeathInfo()
    {
        return loadData(CAMERA_ANIM_OF_DEATH_FILE_NAME);
    }

    /// <summary>Шаблоны коллекций предметов мастерской (ItemsCollections.Manager).</summary>
    public static CStorageFolder getItemCollectionTemplates()
    {
        return loadData(ITEM_COLLECTION_TEMPLATES_FILE_NAME);
    }

    /// <summary>Вкладки (группы) коллекций мастерской: папки с "name".</summary>
    public static CStorageFolder getItemCollectionsGroups()
    {
        return loadData(ITEM_COLLECTIONS_GROUPS_FILE_NAME);
    }

    /// <summary>Все карты приключений: по вложенной папке на мир (имя папки - имя мира).</summary>
    public static CStorageFolder loadAllAdventureLocations()
    {
        return loadData(ADVENTURE_LOCATIONS_FOLDER_NAME, null, true, true);
    }
}
