using System.Collections.Generic;
using UnityEngine;

namespace Graphics
{
    /// <summary>Builds the image sequences (List of ImageRect) that widgets hand to the BatchedRender.</summary>
    public static class Sequencer
    {
        /// <summary>Stretches theSrcRect (texture pixels) of theImage over theDstRect.</summary>
        public static bool PushImage(List<ImageRect> theSequence, Geom2d.Rect theDstRect, Image theImage, Geom2d.Rect theSrcRect)
        {
            return PushImage(theSequence, theDstRect, theImage, theSrcRect, Color.white);
        }

        public static bool PushImage(List<ImageRect> theSequence, Geom2d.Rect theDstRect, Image theImage, Geom2d.Rect theSrcRect, Color theColor)
        {
            // a source of negative width or height (a flipped rect, as ArrowWidget turns its image) draws it mirrored
            if (null == theSequence || null == theImage || !theImage.IsValid || theDstRect.IsEmpty || theSrcRect.Width == 0 || theSrcRect.Height == 0)
                return false;
            ImageRect aRect = new ImageRect(theImage.Texture, theImage.TextureAChannel);
            aRect.Rect = theDstRect;
            aRect.TexRect = theSrcRect;
            aRect.color = theColor;
            aRect.NormalizeTexCoords();
            theSequence.Add(aRect);
            return true;
        }

        /// <summary>
        /// Draws theSrcRect at its own size inside theDstRect, placed by the alignments (left/top, center,
        /// right/bottom); the part outside theDstRect is cut off.
        /// </summary>
        public static bool PushAlignImage(List<ImageRect> theSequence, Geom2d.Rect theDstRect, Image theImage, Geom2d.Rect theSrcRect, HorzAlign theHorzAlign, VertAlign theVertAlign)
        {
            if (null == theImage || !theImage.IsValid || theDstRect.IsEmpty || theSrcRect.IsEmpty)
                return false;
            int aX = theDstRect.X;
            int aY = theDstRect.Y;
            switch (theHorzAlign)
            {
                case HorzAlign.center: aX += (theDstRect.Width - theSrcRect.Width) / 2; break;
                case HorzAlign.right: aX += theDstRect.Width - theSrcRect.Width; break;
            }
            switch (theVertAlign)
            {
                case VertAlign.center: aY += (theDstRect.Height - theSrcRect.Height) / 2; break;
                case VertAlign.bottom: aY += theDstRect.Height - theSrcRect.Height; break;
            }
            int aCount = null == theSequence ? 0 : theSequence.Count;
            if (!PushImage(theSequence, new Geom2d.Rect(aX, aY, theSrcRect.Width, theSrcRect.Height), theImage, theSrcRect))
                return false;
            ClipFrom(theSequence, aCount, theDstRect);
            return theSequence.Count > aCount;
        }

        /// <summary>
        /// A nine-part frame: theBorder (texture pixels) cuts theSrcRect into corners that keep their size,
        /// edges that stretch along one side and a center that stretches both ways to fill theDstRect.
        /// When theDstRect is smaller than the borders, they shrink in proportion.
        /// </summary>
        public static bool PushImageFrame(List<ImageRect> theSequence, Geom2d.Rect theDstRect, Image theImage, Geom2d.Rect theSrcRect, Geom2d.RectIndent theBorder)
        {
            if (null == theSequence || null == theImage || !theImage.IsValid || theDstRect.IsEmpty || theSrcRect.IsEmpty)
                return false;
            if (theBorder.IsEmpty)
                return PushImage(theSequence, theDstRect, theImage, theSrcRect);

            int[] aSrcX = Cuts(theSrcRect.pt00.x, theSrcRect.pt11.x, theBorder.left, theBorder.right);
            int[] aSrcY = Cuts(theSrcRect.pt00.y, theSrcRect.pt11.y, theBorder.top, theBorder.bottom);
            int[] aDstX = Cuts(theDstRect.pt00.x, theDstRect.pt11.x, aSrcX[1] - aSrcX[0], aSrcX[3] - aSrcX[2]);
            int[] aDstY = Cuts(theDstRect.pt00.y, theDstRect.pt11.y, aSrcY[1] - aSrcY[0], aSrcY[3] - aSrcY[2]);

            bool aPushed = false;
            for (int row = 0; row < 3; ++row)
            {
                for (int col = 0; col < 3; ++col)
                {
                    Geom2d.Rect aDst = new Geom2d.Rect(new Geom2d.Vector(aDstX[col], aDstY[row]), new Geom2d.Vector(aDstX[col + 1], aDstY[row + 1]));
                    Geom2d.Rect aSrc = new Geom2d.Rect(new Geom2d.Vector(aSrcX[col], aSrcY[row]), new Geom2d.Vector(aSrcX[col + 1], aSrcY[row + 1]));
                    aPushed |= PushImage(theSequence, aDst, theImage, aSrc);
                }
            }
            return aPushed;
        }

        /// <summary>A rectangle filled with theColor.</summary>
        public static bool PushFill(List<ImageRect> theSequence, Geom2d.Rect theRect, Color theColor)
        {
            if (null == theSequence || theRect.IsEmpty)
                return false;
            theSequence.Add(ImageRect.Fill(theRect, theColor));
            return true;
        }

        /// <summary>Cuts every rectangle of the sequence to theClipRect (texture coordinates in proportion) and drops what is left empty.</summary>
        public static void Clip(List<ImageRect> theSequence, Geom2d.Rect theClipRect)
        {
            ClipFrom(theSequence, 0, theClipRect);
        }

        private static void ClipFrom(List<ImageRect> theSequence, int theStart, Geom2d.Rect theClipRect)
        {
            if (null == theSequence) return;
            for (int i = theSequence.Count - 1; i >= theStart; --i)
            {
                ImageRect aRect = theSequence[i];
                if (theClipRect.Contains(aRect.Rect))
                    continue;
                aRect = aRect.Intersect(theClipRect);
                if (aRect.IsEmpty)
                    theSequence.RemoveAt(i);
                else
                    theSequence[i] = aRect;
            }
        }

        /// <summary>The four edges [from, from+head, to-tail, to], the head and tail shrunk in proportion when they don't fit.</summary>
        private static int[] Cuts(int theFrom, int theTo, int theHead, int theTail)
        {
            int aLength = theTo - theFrom;
            theHead = Mathf.Max(theHead, 0);
            theTail = Mathf.Max(theTail, 0);
            if (theHead + theTail > aLength)
            {
                int aHead = theHead + theTail > 0 ? aLength * theHead / (theHead + theTail) : 0;
                theTail = aLength - aHead;
                theHead = aHead;
            }
            return new int[] { theFrom, theFrom + theHead, theTo - theTail, theTo };
        }
    }
}
