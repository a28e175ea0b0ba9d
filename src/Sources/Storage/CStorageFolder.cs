/*
 * Keeps an ordered list of child items and tracks each child's Parent, so an item sits in at most
 * one folder: AddItem first detaches it from its old folder, and RemoveItem and Clear reset
 * Parent. Lookups by name scan in order and return the first ordinal match. The typed GetItemAs
 * getters go through _getValueItem, which treats folders and binary items as absent, and otherwise
 * convert through the item's own as... methods. SetItem overwrites a value in place or adds one,
 * and Merge moves another folder's items in, combining same-named subfolders recursively.
 */
using System;
using System.Collections.Generic;

namespace Storage
{
    /// <summary>
    /// Папка хранилища: упорядоченный список элементов (значений и вложенных папок).
    /// Имена элементов не обязаны быть уникальными (списки - папки из безымянных или одноимённых элементов);
    /// поиск по имени возвращает первый найденный.
    /// </summary>
    public class CStorageFolder : CStorageItem
    {
        /// <summary>
        /// Insertion order is kept, and it is the order in which the serializer writes the
        /// children.
        /// </summary>
        private readonly List<CStorageItem> _items = new List<CStorageItem>();

        /// <summary>
        /// An empty name counts as unnamed: Merge never matches unnamed items by name, and the
        /// serializer writes no name attribute for them.
        /// </summary>
        public CStorageFolder()
            : this(string.Empty)
        {
        }

        public CStorageFolder(string name)
            : base(name, eStags.eSTAG_FOLDER)
        {
        }

        public List<CStorageItem> Items
        {
            get { return _items; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// A folder has no value of its own, so its string form is its name.
        /// </summary>
        public override string asString()
        {
            return Name;
        }

        #region items access

        public CStorageItem GetItem(int index)
        {
            // An out-of-range index gives null rather than an exception; for example, index 3 in a
            // folder of 3 items returns null.
            if (index < 0 || index >= _items.Count)
            {
                return null;
            }
            return _items[index];
        }

        public CStorageItem GetItem(string name)
        {
            // The scan is linear and case-sensitive, and with duplicates only the first match
            // counts. Item names are never null, so a null name finds nothing, while an empty name
            // finds the first unnamed item.
            for (int i = 0; i < _items.Count; ++i)
            {
                if (string.Equals(_items[i].Name, name, StringComparison.Ordinal))
                {
                    return _items[i];
                }
            }
            return null;
        }

        public bool HasItem(string name)
        {
            return GetItem(name) != null;
        }

        public CStorageFolder GetFolder(string name)
        {
            for (int i = 0; i < _items.Count; ++i)
            {
                // Unlike GetItem, this skips non-folder items with the same name, so a value "a"
                // listed before a folder "a" doesn't hide the folder.
                CStorageFolder fld = _items[i] as CStorageFolder;
                if (fld != null && string.Equals(fld.Name, name, StringComparison.Ordinal))
                {
                    return fld;
                }
            }
            return null;
        }

        /// <summary>Папка, которая обязана быть: её отсутствие - ошибка данных.</summary>
        public CStorageFolder GetFolderMustPresent(string name)
        {
            CStorageFolder fld = GetFolder(name);
            if (fld == null)
            {
                // The message names both the folder searched and the missing folder.
                throw new KeyNotFoundException(string.Format("Storage folder '{0}' has no folder '{1}'", Name, name));
            }
            return fld;
        }

        /// <summary>Папка по пути вида "a/b/c".</summary>
        public CStorageFolder GetFolderByPath(string path)
        {
            CStorageFolder fld = this;
            // Both '/' and '\' separate parts, and empty parts are dropped: "a//b/" walks a, then
            // b, and an empty path returns this folder itself. A null path throws from Split.
            foreach (string part in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                fld = fld.GetFolder(part);
                if (fld == null)
                {
                    return null;
                }
            }
            return fld;
        }

        private CStorageItem _getValueItem(string name)
        {
            CStorageItem item = GetItem(name);
            // Folders and binary items count as absent here, so the typed getters return the
            // caller's default instead of converting a folder's name or base64 text.
            if (item == null || item is CStorageFolder || item is CStorageBinary)
            {
                return null;
            }
            return item;
        }

        public string GetItemAsString(string name, string defaultValue = "")
        {
            CStorageItem item = _getValueItem(name);
            // A missing item gives the default: GetItemAsInt("n", 5) returns 5 when "n" is absent
            // or is a folder. A malformed string value, though, throws from the conversion, and
            // that exception is not caught here.
            return item == null ? defaultValue : item.asString();
        }

        public int GetItemAsInt(string name, int defaultValue = 0)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asInt();
        }

        public uint GetItemAsUInt(string name, uint defaultValue = 0U)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asUInt();
        }

        public long GetItemAsInt64(string name, long defaultValue = 0L)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asInt64();
        }

        public ulong GetItemAsUInt64(string name, ulong defaultValue = 0UL)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asUInt64();
        }

        public float GetItemAsFloat(string name, float defaultValue = 0f)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asFloat();
        }

        public double GetItemAsDouble(string name, double defaultValue = 0d)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asDouble();
        }

        public bool GetItemAsBool(string name, bool defaultValue = false)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asBool();
        }

        public T GetItemAsT<T>(string name)
        {
            return GetItemAsT<T>(name, default(T));
        }

        public T GetItemAsT<T>(string name, T defaultValue)
        {
            CStorageItem item = _getValueItem(name);
            return item == null ? defaultValue : item.asT<T>();
        }

        #endregion

        #region items modification

        /// <summary>
        /// Detaching from the previous parent first keeps Parent consistent, so moving an item from
        /// folder A to B leaves it only in B. Adding an item to the folder it is already in moves
        /// it to the end.
        /// </summary>
        public CStorageItem AddItem(CStorageItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (item.Parent != null)
            {
                item.Parent.RemoveItem(item);
            }
            item.Parent = this;
            _items.Add(item);
            return item;
        }

        public CStorageFolder AddFolder(string name)
        {
            // The cast holds because AddItem returns the same object it was given.
            return (CStorageFolder)AddItem(new CStorageFolder(name));
        }

        /// <summary>Вложенная папка с таким именем; создаётся, если её нет.</summary>
        public CStorageFolder GetOrAddFolder(string name)
        {
            // Only folders are matched, so a same-named value doesn't stop the lookup, and a new
            // folder is created only when no folder has that name.
            return GetFolder(name) ?? AddFolder(name);
        }

        public CStorageItem AddItem(string name, string value)
        {
            // A null string is stored as empty.
            return AddItem(new CStorageItem(name, eStags.eSTAG_STR, value ?? string.Empty));
        }

        public CStorageItem AddItem(string name, int value)
        {
            return AddItem(new CStorageItem(name, eStags.eSTAG_INT, value));
        }

        public CStorageItem AddItem(string name, uint value)
        {
            return AddItem(new CStorageItem(name, eStags.eSTAG_UINT, value));
        }

        public CStorageItem AddItem(string name, long value)
        {
            return AddItem(new CStorageItem(name, eStags.eSTAG_INT64, value));
        }

        public CStorageItem AddItem(string name, ulong value)
        {
            return AddItem(new CStorageItem(name, eStags.eSTAG_UINT64, value));
        }

        public CStorageItem AddItem(string name, float value)
        {
            return AddItem(new CStorageItem(name, eStags.eSTAG_FLOAT, value));
        }

        public CStorageItem AddItem(string name, double value)
        {
            return AddItem(new CStorageItem(name, eStags.eSTAG_DOUBLE, value));
        }

        public CStorageItem AddItem(string name, bool value)
        {
            // Bools are stored as int 1 or 0 under eSTAG_INT, because the serializer has no bool
            // element. asBool reads them back through asDouble() != 0.
            return AddItem(new CStorageItem(name, eStags.eSTAG_INT, value ? 1 : 0));
        }

        /// <summary>Записывает значение: заменяет существующий элемент с этим именем или добавляет новый.</summary>
        public void SetItem(string name, eStags tag, object value)
        {
            // Only a value item is overwritten. If the first item with this name is a folder or a
            // binary item, a new value item is added next to it instead.
            CStorageItem item = _getValueItem(name);
            if (item == null)
            {
                AddItem(new CStorageItem(name, tag, value));
            }
            else
            {
                // Changes the tag and value in place, keeping the item's position and Parent.
                item.SetValue(tag, value);
            }
        }

        public bool RemoveItem(CStorageItem item)
        {
            // Returns false for null or for an item that isn't in this folder, and leaves that
            // item's Parent unchanged.
            if (item == null || !_items.Remove(item))
            {
                return false;
            }
            item.Parent = null;
            return true;
        }

        public bool RemoveItem(string name)
        {
            // Removes only the first item with that name.
            return RemoveItem(GetItem(name));
        }

        public void Clear()
        {
            // Each child is detached before the list is emptied, so adding it to another folder
            // later doesn't try to remove it from this one.
            foreach (CStorageItem item in _items)
            {
                item.Parent = null;
            }
            _items.Clear();
        }

        /// <summary>
        /// Переносит сюда элементы другой папки. Одноимённые папки сливаются,
        /// одноимённые значения заменяются при replace, иначе добавляются рядом.
        /// </summary>
        public void Merge(CStorageFolder from, bool replace)
        {
            // The ToArray snapshot is needed because AddItem detaches each item from "from", which
            // changes the list being iterated. Afterwards "from" holds only the subfolders that
            // were merged into existing ones, now emptied.
            foreach (CStorageItem item in from._items.ToArray())
            {
                CStorageFolder srcFld = item as CStorageFolder;
                // Unnamed items never match, so list elements are always appended.
                CStorageItem existing = string.IsNullOrEmpty(item.Name) ? null : GetItem(item.Name);
                // Contents merge only when both items are folders. A folder meeting a same-named
                // value, or a value meeting a folder, is handled like a value collision.
                if (srcFld != null && existing is CStorageFolder)
                {
                    ((CStorageFolder)existing).Merge(srcFld, replace);
                    continue;
                }
                // With replace, the first same-named item is removed and the new one is appended
                // at the end, so its position changes. For example, with an existing int "hp"=10
                // and an incoming "hp"=20, only 20 remains; without replace both remain and
                // GetItem("hp") still returns 10.
                if (replace && existing != null)
                {
                    RemoveItem(existing);
                }
                AddItem(item);
            }
        }

        #endregion
    }
}
