/*
 * CellInfo reads one board cell from a storage folder: its id, six neighbour ids, a four-float
 * centre and a packed property word. Property unpacks that word into passability, obstacle
 * modifier and obstacle direction.
 */
using System;

using Battle1;
using Storage;

namespace Battle
{
    public class CellInfo
    {
        public readonly int                cellId;
        public readonly UnityEngine.Vector4 pos;
        public readonly Property           property;

        public readonly int[]       neighborIds = new int[6];
        public Cell[]               neighbors   = new Cell[6];

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (CellInfo));

        public CellInfo(CStorageFolder data)
        {
            cellId = data.GetItemAsInt("id");

            // "ids" holds six '|'-separated neighbour ids, with an empty entry meaning no
            // neighbour (-1). Any other count logs an error and returns early, leaving pos at zero
            // and property null.
            string[] strIds = data.GetItemAsString("ids").Split('|');
            if (strIds.Length != 6)
            {
                _log.ErrorA("Incorrect item count for item 'ids' cellId={0}", cellId);
                return;
            }
            else
            {
                for (int j = 0; j < strIds.Length; j ++)
                {
                    if (strIds[j].Length > 0)
                        neighborIds[j] = int.Parse(strIds[j]);
                    else
                        neighborIds[j] = -1;
                }
            }

            // "cent" must be a binary item or the cast throws. It holds four consecutive floats.
            CStorageBinary item = (CStorageBinary)data.GetItem("cent");
            System.IO.BinaryReader raw = item.GetRawReader();

            pos.x = raw.ReadSingle();
            pos.y = raw.ReadSingle();
            pos.z = raw.ReadSingle();
            pos.w = raw.ReadSingle();

            property = new Property(data.GetItemAsUInt("prop"));
        }
    }

    public class Property
    {
        public readonly float obstacleMod;
        public readonly bool  canBeObstacle;
        public readonly Neighbors dirToObstacleNeighbor = Neighbors.MAX_VAL;

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (Property));

        public Passability passability { get; private set; }

        public Property(uint data)
        {
            // Bits 30–31 give passability, bits 24–29 times 5 give obstacleMod, bit 18 flags a
            // possible obstacle and bits 0–2 give its direction. Example: 0x4A040002 gives
            // passability 1, obstacleMod 50 (0x0A × 5), canBeObstacle true and direction 2.
            passability = (Passability)(data >> 30);
            obstacleMod = (int)((data & 0x3f000000) >> 24) * 5;
            canBeObstacle = 0 != (data & 0x00040000);       // CELL_OBSTACLE_STATE
            if (canBeObstacle)
            {
                dirToObstacleNeighbor = (Neighbors)(int)(data & 0x07);      // CELL_DIR_TO_OBSTACLE_MASK
                // Three bits allow 0 to 7, so a value at or above MAX_VAL clears canBeObstacle,
                // although the bad direction remains stored.
                if (dirToObstacleNeighbor >= Neighbors.MAX_VAL)
                {
                    _log.Error("Bad direction to obstacle neighbor={0}, property={1}", dirToObstacleNeighbor, data);
                    canBeObstacle = false;
                }
            }

        }
        /// <summary>
        /// The only way to change passability after construction.
        /// </summary>
        public void setPassability(Passability val) { this.passability = val; }
    }
}
