/*
 * Draws rich text rotated by Angle degrees around the center of its world rectangle, using this
 * widget's geometry in the batched renderer. UpdateGeometry rebuilds the image rectangles and then
 * reapplies the rotation and the gray tint. The Angle setter reapplies only the rotation, and only
 * once geometry exists.
 */
using Geom2d;
using UnityEngine;
using Common;

using Graphics;

namespace Gui
{
    public class RotatedRichTextWidget : RichTextWidget
    {
        public const string TypeName = "rotatedrichtext";

        public RotatedRichTextWidget()
        {
		        
        }
		
        public override string GetTypeName()
        {
            return TypeName;
        }
		
		private float  fAngle;
		[BindAttribute("angle")]
		public float Angle
		{
			set
			{
				// Setting an equal value does nothing; before CreateGeometry has run, the angle is
				// only stored and UpdateGeometry applies it later.
				if ( fAngle != value )
				{
					fAngle = value;

					if ( BasicGeometryId != -1 )
					{
						Geom2d.Vector centerOfText = this.WorldRect.Center;
						// The transformation is cleared first so that only the current angle is
						// applied, as a rotation about the Z axis through the text's center.
						Graphics.BatchedRender.Instance.ClearTransformation(BasicGeometryId);
						Graphics.BatchedRender.Instance.RotateAround(BasicGeometryId,Quaternion.AngleAxis(fAngle,new UnityEngine.Vector3(0.0f,0.0f,1.0f)) , new UnityEngine.Vector3((float)centerOfText.x,(float)centerOfText.y,0 ) );
					}
				}
			}
			get
			{
				return fAngle;
			}
		}
		public override void CreateGeometry()
		{
			if ( BasicGeometryId == -1 )
			{
				// The id is requested only once, keyed by type name, widget name and hash code.
				BasicGeometryId = Graphics.BatchedRender.Instance.RequestGeometryId(false,GetTypeName()+":"+Name+"-"+GetHashCode());
			}

		}
		public override void UpdateGeometry()
		{
			if ( BasicGeometryId != -1 )
			{
                BatchedRender.Instance.SetImageRectList(BasicGeometryId, mSequence, WorldRect);
	
				Geom2d.Vector centerOfText = this.WorldRect.Center;
				Graphics.BatchedRender.Instance.ClearTransformation(BasicGeometryId);
				Graphics.BatchedRender.Instance.RotateAround(BasicGeometryId,Quaternion.AngleAxis(fAngle,new UnityEngine.Vector3(0.0f,0.0f,1.0f)) , new UnityEngine.Vector3((float)centerOfText.x,(float)centerOfText.y,0 ) );

    	        // Grayed text is tinted with a half-intensity color after the rotation is applied.
    	        if (Grayed)
	    			Graphics.BatchedRender.Instance.AdjustColor(this.BasicGeometryId, new Color(0.5f, 0.5f, 0.5f));

			}
			

			
		}
    }
}
