using System;
using System.Collections.Generic;
using Common.Logger;
using UnityEngine;

namespace Graphics
{
    /// <summary>
    /// Keeps the GUI geometries (a widget's image sequence, a text, a fill) and draws them in placement order.
    /// A widget requests a geometry id, fills it (SetImageRectList, SetText, SetFillRect), places it after the
    /// previous geometry every frame (PlaceAfter, from Widget.OnDraw) and frees it when hidden or released.
    /// Draw hands every rectangle to the engine: UnityEngine.GUI.DrawTexture for images and fills,
    /// UnityEngine.GUI.Label for texts, in screen pixels (the geometry's transformation, then the matrix).
    /// </summary>
    public class BatchedRender
    {
        [Flags]
        public enum RenderOptions
        {
            NORMAL = 0,
            /// <summary>Frame every rectangle of every geometry.</summary>
            GEOMETRY_BORDER = 1,
            /// <summary>Frame the bounding box of every geometry.</summary>
            BBOX_BORDER = 2,
            /// <summary>Frame the geometries that changed before the last RefreshGeometry.</summary>
            INVALIDATED = 4,
        }

        private static readonly Logger _Log = Logger.get(typeof(BatchedRender));
        private static BatchedRender mInstance;
        private const int MaxFillTextures = 256;

        protected readonly object mLock = new object();
        protected readonly Dictionary<int, BatchedGeometry> mGeometries = new Dictionary<int, BatchedGeometry>();
        protected readonly LinkedList<BatchedGeometry> mOrder = new LinkedList<BatchedGeometry>();
        protected readonly Dictionary<Color32, Texture2D> mFillTextures = new Dictionary<Color32, Texture2D>();
        protected int mNextId = 0;

        public static BatchedRender Instance
        {
            get
            {
                if (null == mInstance)
                    mInstance = new BatchedRender();
                return mInstance;
            }
        }

        public int GeometryCount
        {
            get { lock (mLock) return mGeometries.Count; }
        }

        /// <summary>A new empty geometry, placed last until PlaceAfter moves it. Ids are never -1 and never reused.</summary>
        public int RequestGeometryId(string theName)
        {
            return RequestGeometryId(true, theName);
        }

        /// <summary>
        /// theBatchable false marks a geometry that must not be merged with its neighbours (one that gets its own
        /// transformation, as RotatedRichTextWidget's); each geometry is drawn on its own here, so it is only kept.
        /// </summary>
        public int RequestGeometryId(bool theBatchable, string theName)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = new BatchedGeometry(mNextId++, theName);
                aGeometry.Batchable = theBatchable;
                aGeometry.Node = mOrder.AddLast(aGeometry);
                mGeometries.Add(aGeometry.Id, aGeometry);
                return aGeometry.Id;
            }
        }

        /// <summary>Forgets a geometry (also called from widget finalizers, hence the lock).</summary>
        public void FreeGeometryId(int theId)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry;
                if (!mGeometries.TryGetValue(theId, out aGeometry))
                    return;
                mGeometries.Remove(theId);
                mOrder.Remove(aGeometry.Node);
                aGeometry.Node = null;
            }
        }

        public bool HasGeometry(int theId)
        {
            lock (mLock) return mGeometries.ContainsKey(theId);
        }

        /// <summary>Replaces the images of a geometry by a copy of theList; theBoundingBox Empty means their union.</summary>
        public void SetImageRectList(int theId, List<ImageRect> theList, Geom2d.Rect theBoundingBox)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "SetImageRectList");
                if (null == aGeometry) return;
                aGeometry.Rects.Clear();
                aGeometry.Material = null;
                if (null != theList)
                    aGeometry.Rects.AddRange(theList);
                aGeometry.BoundingBox = theBoundingBox.IsEmpty ? UnionOf(aGeometry.Rects) : theBoundingBox;
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>Sets the text of a geometry (drawn after its images); a null or empty text removes it.</summary>
        public void SetText(int theId, string theText, Geom2d.Rect theWorldRect, Font theFont, Color theColor)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "SetText");
                if (null == aGeometry) return;
                if (string.IsNullOrEmpty(theText))
                {
                    aGeometry.ClearText();
                }
                else
                {
                    aGeometry.Text = theText;
                    aGeometry.TextRect = theWorldRect;
                    aGeometry.TextFont = theFont;
                    aGeometry.TextColor = theColor;
                }
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>
        /// Makes a geometry one rectangle theRect cut to theClipRect, filled with theColor, or drawn with
        /// theMaterial's main texture when the material has one.
        /// </summary>
        public void SetFillRect(int theId, Geom2d.Rect theRect, Color theColor, Material theMaterial, Geom2d.Rect theClipRect)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "SetFillRect");
                if (null == aGeometry) return;
                aGeometry.Clear();
                Texture aTexture = null != theMaterial ? theMaterial.mainTexture : null;
                ImageRect aRect = new ImageRect(aTexture);
                aRect.Rect = theRect;
                aRect.color = null != theMaterial && null == aTexture ? theMaterial.color * theColor : theColor;
                if (null != aTexture)
                {
                    aRect.TexRect = new Geom2d.Rect(0, 0, aTexture.width, aTexture.height);
                    aRect.NormalizeTexCoords();
                }
                if (!theClipRect.IsEmpty)
                    aRect = aRect.Intersect(theClipRect);
                if (!aRect.IsEmpty)
                    aGeometry.Rects.Add(aRect);
                aGeometry.Material = theMaterial;
                aGeometry.BoundingBox = aRect.Rect;
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>Removes the images and the text of a geometry; it keeps its id and its place.</summary>
        public void SetEmpty(int theId)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "SetEmpty");
                if (null == aGeometry) return;
                aGeometry.Clear();
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>Multiplies the colors of a geometry's images and text (0.5 grays, 2.0 undoes it).</summary>
        public void AdjustColor(int theId, Color theColor)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "AdjustColor");
                if (null == aGeometry) return;
                for (int i = 0; i < aGeometry.Rects.Count; ++i)
                {
                    ImageRect aRect = aGeometry.Rects[i];
                    aRect.color = aRect.color * theColor;
                    aGeometry.Rects[i] = aRect;
                }
                aGeometry.TextColor = aGeometry.TextColor * theColor;
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>Puts a geometry right after thePreviousId in the drawing order (first when thePreviousId is -1).</summary>
        public void PlaceAfter(int theId, int thePreviousId)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "PlaceAfter");
                if (null == aGeometry || theId == thePreviousId) return;
                BatchedGeometry aPrevious = null;
                if (-1 != thePreviousId && !mGeometries.TryGetValue(thePreviousId, out aPrevious))
                    _Log.Warn("PlaceAfter: no geometry {0} to place {1} after", thePreviousId, aGeometry);
                if (null == aPrevious ? mOrder.First == aGeometry.Node : aPrevious.Node.Next == aGeometry.Node)
                    return;
                mOrder.Remove(aGeometry.Node);
                if (null == aPrevious)
                    mOrder.AddFirst(aGeometry.Node);
                else
                    mOrder.AddAfter(aPrevious.Node, aGeometry.Node);
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>Adds a rotation of the geometry around thePoint (screen coordinates) to its transformation.</summary>
        public void RotateAround(int theId, Quaternion theRotation, Vector3 thePoint)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "RotateAround");
                if (null == aGeometry) return;
                Matrix4x4 aRotation = Matrix4x4.TRS(thePoint, theRotation, Vector3.one) * Matrix4x4.TRS(-thePoint, Quaternion.identity, Vector3.one);
                aGeometry.Transform = aRotation * aGeometry.Transform;
                aGeometry.HasTransform = true;
                aGeometry.Invalidated = true;
            }
        }

        public void ClearTransformation(int theId)
        {
            lock (mLock)
            {
                BatchedGeometry aGeometry = Find(theId, "ClearTransformation");
                if (null == aGeometry) return;
                aGeometry.Transform = Matrix4x4.identity;
                aGeometry.HasTransform = false;
                aGeometry.Invalidated = true;
            }
        }

        /// <summary>Ends the changes of a frame: what changed since the last refresh becomes what INVALIDATED shows.</summary>
        public void RefreshGeometry()
        {
            lock (mLock)
            {
                foreach (BatchedGeometry aGeometry in mOrder)
                {
                    aGeometry.Refreshed = aGeometry.Invalidated;
                    aGeometry.Invalidated = false;
                }
            }
        }

        /// <summary>The geometries in drawing order.</summary>
        public List<BatchedGeometry> GetGeometries()
        {
            lock (mLock) return new List<BatchedGeometry>(mOrder);
        }

        /// <summary>
        /// Draws every non-empty geometry in placement order: its images (GUI.DrawTexture, a fill with a plain
        /// texture of its color) and then its text (GUI.Label), in screen pixels through the geometry's
        /// transformation and theMatrix. Rectangles that are empty, fully transparent or off the camera are skipped.
        /// </summary>
        public void Draw(Camera theCamera, Matrix4x4 theMatrix, RenderOptions theOptions)
        {
            lock (mLock)
            {
                Rect aScreen = null != theCamera
                    ? new Rect(0, 0, theCamera.pixelWidth, theCamera.pixelHeight)
                    : new Rect(0, 0, Screen.width, Screen.height);
                Color aSavedColor = GUI.color;
                try
                {
                    foreach (BatchedGeometry aGeometry in mOrder)
                    {
                        if (aGeometry.IsEmpty) continue;
                        Matrix4x4 aMatrix = aGeometry.HasTransform ? theMatrix * aGeometry.Transform : theMatrix;
                        foreach (ImageRect aRect in aGeometry.Rects)
                        {
                            if (aRect.IsEmpty || aRect.color.a <= 0f) continue;
                            Rect aScreenRect = ToScreen(aMatrix, aRect.Rect);
                            if (!Overlaps(aScreen, aScreenRect)) continue;
                            GUI.color = aRect.color;
                            if (aRect.Text != null)
                                GUI.Label(aScreenRect, aRect.Text);
                            else
                                GUI.DrawTexture(aScreenRect, aRect.IsFill ? GetFillTexture(aRect.color) : aRect.Texture);
                            if ((theOptions & RenderOptions.GEOMETRY_BORDER) != 0)
                                DrawFrame(aScreenRect, Color.green);
                        }
                        if (aGeometry.HasText && aGeometry.TextColor.a > 0f)
                        {
                            Rect aTextRect = ToScreen(aMatrix, aGeometry.TextRect);
                            if (Overlaps(aScreen, aTextRect) || aGeometry.TextRect.IsEmpty)
                            {
                                GUI.color = aGeometry.TextColor;
                                GUI.Label(aTextRect, aGeometry.Text);
                            }
                        }
                        if ((theOptions & RenderOptions.BBOX_BORDER) != 0 && !aGeometry.BoundingBox.IsEmpty)
                            DrawFrame(ToScreen(aMatrix, aGeometry.BoundingBox), Color.red);
                        if ((theOptions & RenderOptions.INVALIDATED) != 0 && aGeometry.Refreshed)
                            DrawFrame(ToScreen(aMatrix, BoundsOf(aGeometry)), Color.yellow);
                    }
                }
                finally
                {
                    GUI.color = aSavedColor;
                }
            }
        }

        protected BatchedGeometry Find(int theId, string theCaller)
        {
            BatchedGeometry aGeometry;
            if (mGeometries.TryGetValue(theId, out aGeometry))
                return aGeometry;
            _Log.Warn("{0}: no geometry {1}", theCaller, theId);
            return null;
        }

        protected static Geom2d.Rect UnionOf(List<ImageRect> theRects)
        {
            Geom2d.Rect aResult = Geom2d.Rect.Empty;
            foreach (ImageRect aRect in theRects)
                aResult.Union(aRect.Rect);
            return aResult;
        }

        protected static Geom2d.Rect BoundsOf(BatchedGeometry theGeometry)
        {
            Geom2d.Rect aResult = theGeometry.BoundingBox;
            aResult.Union(UnionOf(theGeometry.Rects));
            if (theGeometry.HasText)
                aResult.Union(theGeometry.TextRect);
            return aResult;
        }

        /// <summary>The screen rectangle of theRect: the bounding box of its transformed corners (an axis-aligned stand-in for a rotated quad).</summary>
        protected static Rect ToScreen(Matrix4x4 theMatrix, Geom2d.Rect theRect)
        {
            Vector3 a = theMatrix.MultiplyPoint(new Vector3(theRect.pt00.x, theRect.pt00.y, 0));
            Vector3 b = theMatrix.MultiplyPoint(new Vector3(theRect.pt11.x, theRect.pt00.y, 0));
            Vector3 c = theMatrix.MultiplyPoint(new Vector3(theRect.pt00.x, theRect.pt11.y, 0));
            Vector3 d = theMatrix.MultiplyPoint(new Vector3(theRect.pt11.x, theRect.pt11.y, 0));
            float aX0 = Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x));
            float aY0 = Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y));
            float aX1 = Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x));
            float aY1 = Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y));
            return new Rect(Snap(aX0), Snap(aY0), Snap(aX1 - aX0), Snap(aY1 - aY0));
        }

        /// <summary>Drops the float noise of a transformation (a thousandth of a pixel).</summary>
        protected static float Snap(float theValue)
        {
            return (float)Math.Round(theValue * 1000.0) / 1000f;
        }

        protected static bool Overlaps(Rect a, Rect b)
        {
            return b.width > 0 && b.height > 0 && b.xMax > a.xMin && b.xMin < a.xMax && b.yMax > a.yMin && b.yMin < a.yMax;
        }

        protected void DrawFrame(Rect theRect, Color theColor)
        {
            Texture2D aTexture = GetFillTexture(theColor);
            GUI.color = theColor;
            GUI.DrawTexture(new Rect(theRect.x, theRect.y, theRect.width, 1), aTexture);
            GUI.DrawTexture(new Rect(theRect.x, theRect.yMax - 1, theRect.width, 1), aTexture);
            GUI.DrawTexture(new Rect(theRect.x, theRect.y, 1, theRect.height), aTexture);
            GUI.DrawTexture(new Rect(theRect.xMax - 1, theRect.y, 1, theRect.height), aTexture);
        }

        /// <summary>A 1x1 white texture (GUI.color tints it) named after theColor: "fill #RRGGBBAA".</summary>
        protected Texture2D GetFillTexture(Color theColor)
        {
            Color32 aKey = theColor;
            Texture2D aTexture;
            if (mFillTextures.TryGetValue(aKey, out aTexture))
                return aTexture;
            if (mFillTextures.Count >= MaxFillTextures)
                mFillTextures.Clear();
            aTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            aTexture.name = string.Format("fill #{0:X2}{1:X2}{2:X2}{3:X2}", aKey.r, aKey.g, aKey.b, aKey.a);
            aTexture.SetPixel(0, 0, Color.white);
            aTexture.Apply();
            mFillTextures.Add(aKey, aTexture);
            return aTexture;
        }
    }
}
