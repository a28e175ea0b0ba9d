/*
 * Reads and writes the static description of one adventure-map node held in a storage folder.
 * Deserialize fills every property from named items and subfolders, using a default for each
 * missing item; it loads the army lists through _loadArmies and accepts each link either as a bare
 * node id or as a folder with a node and a length. Serialize writes the same keys back and always
 * writes links as folders. WorldGraph deserializes each node folder this way and adds every link
 * of the node in both directions.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>
    /// Static description of an adventure-map node (folder "kmpnt" of a location's "kbamap"): its uid, tag,
    /// label text, shop background, the actors and armies it can hold, its valor medal, and its links to
    /// other nodes (read by WorldGraph).
    /// </summary>
    public class NodeDescription : IUid, IDeserialisable
    {
        /// <summary>
        /// Item and folder names shared by Deserialize and Serialize, so a written node reads back
        /// under the same keys.
        /// </summary>
        public const string ND_UID = "uid";
        public const string ND_TAG = "tag";
        public const string ND_LABEL = "label";
        public const string ND_BACKGROUND = "background";
        public const string ND_NAMED = "named";
        public const string ND_ACTORS = "actors";
        public const string ND_ARMIES = "armies";
        public const string ND_DUNGEON_ARMIES = "dungeon_armies";
        public const string ND_PVE_CHALLENGE_ARMIES = "pve_challenge_armies";
        public const string ND_ACTIVITY = "activity";
        public const string ND_VALOR_MEDAL = "valor_medal";
        public const string ND_LINKS = "links";
        public const string ND_X = "x";
        public const string ND_Y = "y";

        /// <summary>A path from this node to a neighbour and its length.</summary>
        public class Link
        {
            /// <summary>
            /// uint.MaxValue when a link folder has no "node" item; WorldGraph.addLink skips such a
            /// link.
            /// </summary>
            public uint nodeId;
            public float length;
        }

        private string _label = string.Empty;

        public uint uid { get; protected set; }
        public string tag { get; protected set; }
        public string background { get; protected set; }
        /// <summary>The node belongs to named actors (see actors).</summary>
        public bool isNamed { get; protected set; }
        public List<uint> actors { get; protected set; }
        public List<NodeArmyInfo> armyInfo { get; protected set; }
        public List<NodeDungeonArmyInfo> dungeonArmyInfo { get; protected set; }
        /// <summary>Armies of PvE challenges that can stand on the node.</summary>
        public List<NodeArmyInfo> pveChallengeArmies { get; protected set; }
        public NodeValorMedalInfo valorMedalInfo { get; protected set; }
        /// <summary>What keeps the node closed, or null for an open node.</summary>
        public ActivityInfo activityInfo { get; protected set; }
        public List<Link> links { get; protected set; }
        public float x { get; protected set; }
        public float y { get; protected set; }

        /// <summary>Text id of the node name.</summary>
        public virtual string label
        {
            get { return _label; }
            protected set { _label = value; }
        }

        /// <summary>
        /// armyInfo and dungeonArmyInfo are left null here and stay null after Deserialize when
        /// their folders are absent, so readers must check them.
        /// </summary>
        public NodeDescription()
        {
            uid = uint.MaxValue;
            tag = string.Empty;
            background = string.Empty;
            actors = new List<uint>();
            links = new List<Link>();
            pveChallengeArmies = new List<NodeArmyInfo>();
        }

        public uint getUid()
        {
            return uid;
        }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            uid = from.GetItemAsUInt(ND_UID, uint.MaxValue);
            tag = from.GetItemAsString(ND_TAG, string.Empty);
            // A missing or empty label keeps the current label instead of clearing it, since label
            // is virtual and a subclass may supply its own.
            string lbl = from.GetItemAsString(ND_LABEL, string.Empty);
            if (!string.IsNullOrEmpty(lbl))
            {
                label = lbl;
            }
            background = from.GetItemAsString(ND_BACKGROUND, string.Empty);
            x = from.GetItemAsFloat(ND_X, 0f);
            y = from.GetItemAsFloat(ND_Y, 0f);

            // Only plain items count as actors; subfolders inside "actors" are skipped.
            actors = new List<uint>();
            CStorageFolder actorsFld = from.GetFolder(ND_ACTORS);
            if (actorsFld != null)
            {
                foreach (CStorageItem item in actorsFld.Items)
                {
                    if (!item.IsFolder)
                    {
                        actors.Add(item.asUInt());
                    }
                }
            }
            // Without an explicit "named" item, the node counts as named exactly when it has
            // actors: two actors and no "named" give true, and no actors give false.
            isNamed = from.GetItemAsBool(ND_NAMED, actors.Count > 0);

            // _loadArmies returns null for a missing folder, so a node without "armies" keeps
            // armyInfo null rather than an empty list.
            armyInfo = _loadArmies<NodeArmyInfo>(from.GetFolder(ND_ARMIES));
            dungeonArmyInfo = _loadArmies<NodeDungeonArmyInfo>(from.GetFolder(ND_DUNGEON_ARMIES));
            // Unlike the other two lists, the challenge armies fall back to an empty list, so this
            // property is never null after Deserialize.
            pveChallengeArmies = _loadArmies<NodeArmyInfo>(from.GetFolder(ND_PVE_CHALLENGE_ARMIES)) ?? new List<NodeArmyInfo>();

            // activityInfo and valorMedalInfo are only assigned when their folders exist;
            // otherwise they keep whatever value they already had.
            CStorageFolder activity = from.GetFolder(ND_ACTIVITY);
            if (activity != null)
            {
                activityInfo = new ActivityInfo();
                activityInfo.Deserialize(activity);
            }

            CStorageFolder valor = from.GetFolder(ND_VALOR_MEDAL);
            if (valor != null)
            {
                valorMedalInfo = new NodeValorMedalInfo();
                valorMedalInfo.Deserialize(valor);
            }

            links = new List<Link>();
            CStorageFolder linksFld = from.GetFolder(ND_LINKS);
            if (linksFld != null)
            {
                foreach (CStorageItem item in linksFld.Items)
                {
                    // A link folder gives the neighbour and the path length, for example node 12
                    // with length 2.5 gives Link(12, 2.5); a missing length becomes 1.
                    CStorageFolder l = item as CStorageFolder;
                    if (l != null)
                    {
                        links.Add(new Link { nodeId = l.GetItemAsUInt("node", uint.MaxValue), length = l.GetItemAsFloat("length", 1f) });
                    }
                    else
                    {
                        // A bare item holds only the neighbour id, so the link gets the default
                        // length of 1.
                        links.Add(new Link { nodeId = item.asUInt(), length = 1f });
                    }
                }
            }
        }

        /// <summary>
        /// Builds one T per subfolder, skipping plain items, so a dungeon army list gets its
        /// dungeon_id read through the override.
        /// </summary>
        private static List<T> _loadArmies<T>(CStorageFolder from) where T : NodeArmyInfo, new()
        {
            if (from == null)
            {
                return null;
            }
            var res = new List<T>();
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                T info = new T();
                info.Deserialize(fld);
                res.Add(info);
            }
            return res;
        }

        /// <summary>
        /// Links are always written as "link" folders with node and length, so reading them back
        /// takes the folder branch and keeps lengths exactly.
        /// </summary>
        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(ND_UID, uid);
            to.AddItem(ND_TAG, tag);
            to.AddItem(ND_LABEL, label);
            to.AddItem(ND_BACKGROUND, background);
            to.AddItem(ND_NAMED, isNamed);
            to.AddItem(ND_X, x);
            to.AddItem(ND_Y, y);
            // The actors folder is written even when empty; on reading, an empty folder yields no
            // actors, the same as a missing one.
            CStorageFolder actorsFld = to.AddFolder(ND_ACTORS);
            foreach (uint a in actors)
            {
                actorsFld.AddItem("actor", a);
            }
            // Null army lists write no folder, so reading back gives null again for armyInfo and
            // dungeonArmyInfo.
            if (armyInfo != null)
            {
                CStorageFolder fld = to.AddFolder(ND_ARMIES);
                armyInfo.ForEach(a => a.Serialize(fld.AddFolder("army")));
            }
            if (dungeonArmyInfo != null)
            {
                CStorageFolder fld = to.AddFolder(ND_DUNGEON_ARMIES);
                dungeonArmyInfo.ForEach(a => a.Serialize(fld.AddFolder("army")));
            }
            if (pveChallengeArmies != null)
            {
                CStorageFolder fld = to.AddFolder(ND_PVE_CHALLENGE_ARMIES);
                pveChallengeArmies.ForEach(a => a.Serialize(fld.AddFolder("army")));
            }
            CStorageFolder linksFld = to.AddFolder(ND_LINKS);
            foreach (Link l in links)
            {
                CStorageFolder lf = linksFld.AddFolder("link");
                lf.AddItem("node", l.nodeId);
                lf.AddItem("length", l.length);
            }
        }
    }
}
