using UnityEngine;

using Battle1;

namespace Battle
{
    /// <summary>
    /// The arena's hex directions in the scene: the arena lies in the XZ plane with Z up the screen, RIGHT along +X
    /// and the other neighbours every 60 degrees (see Cell.getDirToPointInPlane and CellMeshGenerator).
    /// </summary>
    public static class Geometry
    {
        /// <summary>The opposite direction (from the neighbour back to the cell).</summary>
        public static Neighbors invertDir(Neighbors dir)
        {
            if (dir >= Neighbors.MAX_VAL || dir < Neighbors.RIGHT_UP)
            {
                return Neighbors.MAX_VAL;
            }
            return NeighborsMath.inc(dir, NeighborsMath.DIR_COUNT / 2);
        }

        /// <summary>
        /// The angle in degrees of a direction, counterclockwise from +X seen from above
        /// (RIGHT 0, RIGHT_UP 60, LEFT_UP 120, LEFT 180, LEFT_DOWN 240, RIGHT_DOWN 300).
        /// An object turned by Quaternion.AngleAxis(360 - angle, Vector3.up) has its +X along the direction.
        /// </summary>
        public static float dir2angle(Neighbors dir)
        {
            switch (dir)
            {
                case Neighbors.RIGHT:      return 0.0f;
                case Neighbors.RIGHT_UP:   return 60.0f;
                case Neighbors.LEFT_UP:    return 120.0f;
                case Neighbors.LEFT:       return 180.0f;
                case Neighbors.LEFT_DOWN:  return 240.0f;
                case Neighbors.RIGHT_DOWN: return 300.0f;
                default:                   return 0.0f;
            }
        }

        /// <summary>The rotation that turns an object placed on the arena to face a direction.</summary>
        public static Quaternion dir2rotation(Neighbors dir)
        {
            return Quaternion.AngleAxis(360.0f - dir2angle(dir), Vector3.up);
        }
    }
}
