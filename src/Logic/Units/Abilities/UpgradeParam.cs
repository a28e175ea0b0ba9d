using System;
using Storage;

namespace RPG
{
    /// <summary>One changed parameter of an ability upgrade level: which parameter and by how much.</summary>
    public class UpgradeParam
    {
        public UpgradedParams prm;
        public float val;

        public UpgradeParam()
        {
        }

        public UpgradeParam(UpgradedParams prm, float val)
        {
            this.prm = prm;
            this.val = val;
        }

        /// <summary>Reads a folder of items named after UpgradedParams members, each holding the change.</summary>
        public static System.Collections.Generic.List<UpgradeParam> loadList(CStorageFolder from)
        {
            var res = new System.Collections.Generic.List<UpgradeParam>();
            if (from == null)
            {
                return res;
            }
            foreach (CStorageItem item in from.Items)
            {
                UpgradedParams prm;
                if (item.IsFolder || !Enum.TryParse(item.Name, true, out prm))
                {
                    continue;
                }
                res.Add(new UpgradeParam(prm, item.asFloat()));
            }
            return res;
        }
    }
}
