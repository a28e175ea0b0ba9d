using System.Collections.Generic;
using UnityEngine;

namespace Graphics
{
    /// <summary>One geometry of the BatchedRender: image rectangles and a text, drawn together in its place.</summary>
    public class BatchedGeometry
    {
        public readonly int Id;
        public readonly string Name;
        public readonly List<ImageRect> Rects = new List<ImageRect>();
        /// <summary>The bounding box (screen coordinates, before the transformation).</summary>
        public Geom2d.Rect BoundingBox = Geom2d.Rect.Empty;
        public Material Material;
        /// <summary>May be merged with its neighbours (false for a geometry with its own transformation).</summary>
        public bool Batchable = true;

        public string Text;
        public Geom2d.Rect TextRect = Geom2d.Rect.Empty;
        public Font TextFont;
        public Color TextColor = Color.white;

        /// <summary>The transformation set by RotateAround (screen coordinates to screen coordinates).</summary>
        public Matrix4x4 Transform = Matrix4x4.identity;
        public bool HasTransform;

        /// <summary>Changed since the last BatchedRender.RefreshGeometry.</summary>
        public bool Invalidated = true;
        /// <summary>Changed before the last BatchedRender.RefreshGeometry (what RenderOptions.INVALIDATED shows).</summary>
        public bool Refreshed;
        public LinkedListNode<BatchedGeometry> Node;

        public BatchedGeometry(int theId, string theName)
        {
            Id = theId;
            Name = theName ?? string.Empty;
        }

        public bool HasText { get { return !string.IsNullOrEmpty(Text); } }
        public bool IsEmpty { get { return Rects.Count == 0 && !HasText; } }

        public void Clear()
        {
            Rects.Clear();
            BoundingBox = Geom2d.Rect.Empty;
            Material = null;
            ClearText();
        }

        public void ClearText()
        {
            Text = null;
            TextRect = Geom2d.Rect.Empty;
            TextFont = null;
            TextColor = Color.white;
        }

        public override string ToString()
        {
            return string.Format("#{0} {1} [{2}] {3} rect(s){4}", Id, Name, BoundingBox, Rects.Count, HasText ? " text \"" + Text + "\"" : string.Empty);
        }
    }
}
