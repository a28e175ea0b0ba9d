using System;
using System.Collections.Generic;

namespace Copy
{
    // Deep copies of lists: each element is copied by its own ICopy.getCopy(), by a given function,
    // or by value (for structs).
    public static class Copy
    {
        public static List<T> getListCopy<T>(List<T> list) where T : class, ICopy
        {
            if (list == null)
            {
                return null;
            }

            List<T> res = new List<T>(list.Count);
            foreach (T it in list)
            {
                res.Add(it == null ? null : (T)it.getCopy());
            }
            return res;
        }

        public static List<T> getListCopy<T>(List<T> list, Func<T, T> copyFunc)
        {
            if (list == null)
            {
                return null;
            }

            List<T> res = new List<T>(list.Count);
            foreach (T it in list)
            {
                res.Add(copyFunc(it));
            }
            return res;
        }

        public static List<T> getListCopyStruct<T>(List<T> list) where T : struct
        {
            return (list == null) ? null : new List<T>(list);
        }
    }
}
