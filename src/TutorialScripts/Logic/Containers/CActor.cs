/*
 * Holds one actor record read from and written to a storage folder, plus a list of (location,
 * node) pairs where the actor stands. Deserialize fills every stored field with a fallback when
 * its key is missing. Dislocations are not part of the stored keys: they are added afterwards
 * through addDislocation, which CActorsContainer calls. getDislocation reads that list back.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>A named actor (quest giver) of the adventure maps: its texts, portrait, and the nodes where it stands.</summary>
    public class CActor : IUid, IDeserialisable
    {
        /// <summary>A node where the actor can be met.</summary>
        public class Dislocation
        {
            public string locationName;
            /// <summary>
            /// Together with locationName, this node's uid identifies an entry when addDislocation
            /// checks for duplicates.
            /// </summary>
            public NodeDescription node;
        }

        public uint uid { get; private set; }
        public string tag { get; private set; }
        public string nameLabel { get; private set; }
        public string descLabel { get; private set; }
        /// <summary>Portrait for the actors panel; its frames are laid out in imageCols columns.</summary>
        public string image { get; private set; }
        public uint imageCols { get; private set; }
        /// <summary>Small portrait.</summary>
        public string smallImage { get; private set; }
        public List<Dislocation> dislocations { get; private set; }

        public CActor()
        {
            // uint.MaxValue marks "no uid", the same value Deserialize uses when the key is
            // missing.
            uid = uint.MaxValue;
            tag = nameLabel = descLabel = image = smallImage = string.Empty;
            // Starts at 1 so getActorImage reports one column even before Deserialize runs.
            imageCols = 1;
            dislocations = new List<Dislocation>();
        }

        public uint getUid()
        {
            return uid;
        }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            uid = from.GetItemAsUInt("uid", uint.MaxValue);
            tag = from.GetItemAsString("tag", string.Empty);
            // The uid is read first so the default label can be built from it; for example, uid 7
            // gives "actor_7_name".
            nameLabel = from.GetItemAsString("name", "actor_" + uid + "_name");
            descLabel = from.GetItemAsString("desc", "actor_" + uid + "_desc");
            image = from.GetItemAsString("image", string.Empty);
            // Falls back to the big image read on the line above, so that line must come first.
            smallImage = from.GetItemAsString("small_image", image);
            // Math.Max turns a stored 0 into 1, so there is always at least one frame column.
            imageCols = Math.Max(1u, from.GetItemAsUInt("image_cols", 1));
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem("uid", uid);
            to.AddItem("tag", tag);
            to.AddItem("name", nameLabel);
            to.AddItem("desc", descLabel);
            to.AddItem("image", image);
            to.AddItem("small_image", smallImage);
            to.AddItem("image_cols", imageCols);
        }

        /// <summary>The portrait (big or small) and the number of its frame columns.</summary>
        public string getActorImage(bool big, out uint cols)
        {
            cols = imageCols;
            return big ? image : smallImage;
        }

        public void addDislocation(string locationName, NodeDescription node)
        {
            // Null nodes are ignored. The same node uid under two location names makes two
            // entries. Because null nodes never get in, d.node is never null here.
            if (node == null || dislocations.Exists(d => d.locationName == locationName && d.node.uid == node.uid))
            {
                return;
            }
            dislocations.Add(new Dislocation { locationName = locationName, node = node });
        }

        public NodeDescription getDislocation(string locationName)
        {
            // Returns the first node added for that location, or null when there is none.
            Dislocation d = dislocations.Find(x => x.locationName == locationName);
            return d == null ? null : d.node;
        }
    }
}
