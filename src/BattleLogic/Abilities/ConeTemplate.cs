using System.Collections.Generic;
using Battle1;

namespace RPG
{
    // The shape of a cone ability (AbilityBase.areaTemplate names it): besides the target cell it hits the two
    // cells beside the target, at one step (Cone1_1) or two steps (Cone3_1) of turn from the direction of the hit.
    public class ConeTemplate
    {
        public enum ConeType
        {
            Cone1_1,
            Cone3_1
        }

        public string   name        { get; private set; }
        public ConeType coneType    { get; private set; }

        public ConeTemplate(string name, ConeType coneType)
        {
            this.name = name;
            this.coneType = coneType;
        }

        // "cone1_1" / "cone3_1"; null for a name that is no cone.
        public static ConeTemplate parse(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string n = name.ToLowerInvariant();
            if (n.Contains("3_1"))
            {
                return new ConeTemplate(name, ConeType.Cone3_1);
            }
            if (n.Contains("1_1"))
            {
                return new ConeTemplate(name, ConeType.Cone1_1);
            }
            return null;
        }

        // The cells besides the target that the cone hits, for a hit in direction dir (from attacker to target).
        public List<CellBase> getSideCells(CellBase target, Neighbors dir)
        {
            List<CellBase> res = new List<CellBase>(2);
            if (target == null || dir >= Neighbors.MAX_VAL)
            {
                return res;
            }
            int step = (coneType == ConeType.Cone1_1) ? 1 : 2;
            CellBase a = target.neighbors[(int)NeighborsMath.inc(dir, -step)];
            CellBase b = target.neighbors[(int)NeighborsMath.inc(dir, step)];
            if (a != null)
            {
                res.Add(a);
            }
            if (b != null)
            {
                res.Add(b);
            }
            return res;
        }
    }
}
